using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading;
using static ArrOfNodesOption;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;
using WcfServiceLibraryVFP;
using ChoiceResult = Microsoft.FSharp.Core.Choice<string, System.Exception>;

namespace ClientApp
{
    internal static class ClientProgram2
    {
        internal static NameValueCollection AppSettings;
        internal static string NetBindingName;
        internal static string FileSerializationPath;
        internal static string FileName;
        internal static string ConnectionString;
        internal static int NodeCount;
        internal static string[] SettingKeys;
        internal static List<List<string>> NodeAddressLists;
        internal static string[][] NodeAddressArrays;
        internal static ChannelFactory<IService1> ServiceChannelFactory;
        internal static ChoiceResult[] ClientResults;
        internal static ChoiceResult EmptyChoice;
        internal static ChoiceResult AggregateOne;
        internal static ChoiceResult AggregateTwo;
        internal static ChoiceResult AggregateThree;
        internal static string ResultMessage;
        internal static string EmptyString;
        internal static ChoiceResult DefaultChoice;

        /// <summary>
        /// All work runs here, and it ends by blocking on a key press.
        /// </summary>
        public static void RunClient()
        {
            AppSettings = ConfigurationManager.AppSettings;
            NetBindingName = ConfigClient.AppSettings["myNetBinding"];
            FileSerializationPath = ConfigClient.AppSettings["fileSerPath"];
            FileName = ConfigClient.AppSettings["fileName"];
            ConnectionString = ConfigClient.AppSettings["connStr"];
            NodeCount = Convert.ToInt32(ConfigClient.AppSettings["numberOfNodes"]);
            SettingKeys = ConfigClient.AppSettings.AllKeys;
            // Seq.delay defers building the source until to_list enumerates it, which happens
            // right here, so any error in ConfigClient.NodeAddressListSource surfaces at this
            // line.
            NodeAddressLists = Seq.to_list<List<string>>(Seq.delay<List<string>>(new ConfigClient.NodeAddressListSource()));
            NodeAddressArrays = Seq.to_array<string[]>(Seq.delay<string[]>(new ConfigClient.NodeAddressArraySource()));

            // %A prints the value with F#'s structural formatter, so the integer length is printed
            // as a plain number.
            PrintFormatted<int>("element: %A", ConfigClient.ArrOfnodeAddress.Length);

            ServiceChannelFactory = new ChannelFactory<IService1>(ConfigClient.myNetBinding);

            // Prints the managed id of the calling thread, so it can be compared with the ids of
            // the parallel calls started below.
            PrintFormatted<string>("ThreadId main arr: %A", Thread.CurrentThread.ManagedThreadId.ToString());

            // Async.Parallel starts every computation returned by allWcfArr together, and
            // Async.Run blocks this thread until all of them finish; the two nulls are the F# None
            // options for timeout and cancellation token. The result array keeps input order, and
            // an exception thrown by any computation propagates out of Run.
            ClientResults = Async.Run<ChoiceResult[]>(
                Async.Parallel<ChoiceResult>(DefineClientArr.allWcfArr(new RunClientArr.ChannelTaskInvoker())),
                null,
                null);

            PrintFormatted<ChoiceResult[]>("rrr array: %A", RunClientArr.result);

            EmptyChoice = new ChoiceResult._Choice2_1("");
            // fold_left feeds the seed and each element left to right into the folder, so for
            // result [a; b] it returns f(f(seed, a), b), and for an empty array it returns the
            // seed unchanged.
            AggregateOne = ArrayModule.fold_left<ChoiceResult, ChoiceResult>(new RunClientArr.AppendChoiceFolder(), RunClientArr.AggregateResult, RunClientArr.result);
            AggregateTwo = ArrayModule.fold_left<ChoiceResult, ChoiceResult>(new RunClientArr.ConcatChoiceFolder(), RunClientArr.AggregateResult, RunClientArr.result);
            AggregateThree = ArrayModule.fold_left<ChoiceResult, ChoiceResult>(new RunClientArr.BindChoiceFolder(), RunClientArr.AggregateResult, RunClientArr.result);

            PrintFormatted<ChoiceResult>("aggregated arr of choices: %A", RunClientArr.resAggrCho);

            ChoiceResult aggregated = RunClientArr.resAggrCho;
            // Choice2_2 is the case that carries an Exception, so a successful type test marks the
            // aggregate as failed.
            ChoiceResult._Choice2_2 failure = aggregated as ChoiceResult._Choice2_2;
            if (failure != null)
            {
                // Only the exception's message text is kept; its type and stack trace are dropped.
                ResultMessage = failure._Choice2_21.Message;
            }
            else
            {
                // Any case other than Choice2_2 is cast to Choice2_1; a value of neither case
                // makes this cast throw.
                ResultMessage = ((ChoiceResult._Choice2_1)aggregated)._Choice2_11;
            }

            // Printed after ResultMessage is set, but the value shown is RunClientArr.fromChoice.
            PrintFormatted<string>("Result value: %A", RunClientArr.fromChoice);

            EmptyString = "";
            DefaultChoice = new ChoiceResult._Choice2_1("");
            // Passing true suppresses echoing the pressed key; the method returns only after a key
            // arrives.
            Console.ReadKey(true);
        }

        /// <summary>
        /// Builds an F# Format from the string, and printfn returns a curried function that takes
        /// the single T argument; invoking it writes the formatted value and a newline to standard
        /// output, so format must hold one placeholder that accepts T.
        /// </summary>
        private static void PrintFormatted<T>(string format, T value)
        {
            FastFunc<T, Unit> print = Pervasives.printfn<FastFunc<T, Unit>>(
                new Format<FastFunc<T, Unit>, TextWriter, Unit, Unit, T>(format));
            print.Invoke(value);
        }
    }
}
