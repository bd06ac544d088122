/*
 * Runs one client session as a fixed sequence of steps. It reads settings into static fields,
 * builds the node lists and rows from their sequence producers, and opens a ChannelFactory for
 * IService1 over ConfigClient.myNetBinding. It then runs the calls from DefineClientArr.allWcfArr
 * in parallel and folds RunClientArr.result into one string. Progress is printed through F#
 * printfn along the way. All state sits in static fields, which each call to RunClient overwrites.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using static DistArrOfWcfClient;
using static MaybeWithException.MaybeWithExc;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;
using WcfServiceLibraryVFP;

namespace ClientApp
{
    static internal class ClientStartup
    {
        static internal NameValueCollection AppSettings;
        static internal string NetBindingName;
        static internal string FileSerPath;
        static internal string FileName;
        static internal string ConnStr;
        static internal int NodeCount;
        static internal string[] ConfigKeys;
        static internal Microsoft.FSharp.Collections.List<Microsoft.FSharp.Collections.List<string>> NodeLists;
        static internal string[][] ConfigRows;
        static internal System.ServiceModel.ChannelFactory<WcfServiceLibraryVFP.IService1> ServiceChannelFactory;
        static internal MaybeWithException.MaybeWithExc.OptionWithExc<string>[] ClientResults;
        static internal Microsoft.FSharp.Core.Choice<string, System.Exception[]> AggregateResult;
        static internal string EmptyText;
        static internal string AggregatedText;

        /// <summary>
        /// Everything runs here, so any exception here reaches the caller.
        /// </summary>
        public static void RunClient()
        {
            AppSettings = ConfigurationManager.AppSettings;
            NetBindingName = ConfigClient.aps[@"myNetBinding"];
            FileSerPath = ConfigClient.aps[@"fileSerPath"];
            FileName = ConfigClient.aps[@"fileName"];
            ConnStr = ConfigClient.aps[@"connStr"];
            // Convert.ToInt32 returns 0 when the setting is absent (null) and throws
            // FormatException when the value is not a number.
            NodeCount = System.Convert.ToInt32(ConfigClient.aps[@"numberOfNodes"]);
            ConfigKeys = ConfigClient.aps.AllKeys;
            // Seq.delay defers creating the sequence until it is enumerated, and to_list
            // enumerates it at once, so NodeLists is fully built at this point.
            NodeLists = Seq.to_list<Microsoft.FSharp.Collections.List<string>>(Seq.delay<Microsoft.FSharp.Collections.List<string>>(new ConfigClient.NodeListSeqProducer()));
            ConfigRows = Seq.to_array<string[]>(Seq.delay<string[]>(new ConfigClient.NodeArraySeqProducer()));

            // printfn with %A yields a function, and invoking it writes the label, the formatted
            // value and a newline.
            FastFunc<int, Unit> printElement = Pervasives.printfn<FastFunc<int, Unit>>(new Format<FastFunc<int, Unit>, TextWriter, Unit, Unit, int>(@"element: %A"));
            printElement.Invoke(ConfigClient.ArrOfnodeAddress.Length);

            ServiceChannelFactory = new ChannelFactory<WcfServiceLibraryVFP.IService1>(ConfigClient.myNetBinding);

            FastFunc<string, Unit> printThreadId = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>(@"ThreadId main arr: %A"));
            printThreadId.Invoke(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

            // Async.Run blocks this thread until every parallel call has completed, and the
            // results keep the order of the input array. The two nulls pass None for Run's
            // optional parameters.
            ClientResults = Async.Run<OptionWithExc<string>[]>(Async.Parallel<OptionWithExc<string>>(DefineClientArr.allWcfArr(new RunClientArr.ChannelTaskInvoker())), null, null);

            FastFunc<OptionWithExc<string>[], Unit> printResults = Pervasives.printfn<FastFunc<OptionWithExc<string>[], Unit>>(new Format<FastFunc<OptionWithExc<string>[], Unit>, TextWriter, Unit, Unit, OptionWithExc<string>[]>(@"rrrr: %A"));
            printResults.Invoke(RunClientArr.result);

            AggregateResult = RunClientArr.genOpt( new RunClientArr.myOpt._ExcArr( new System.Exception[] {  } ) );
            EmptyText = @"";
            // Folds left to right, starting from "" and combining each element through
            // ProtectedAccumulator. With an empty result array, AggregatedText stays "".
            AggregatedText = ArrayModule.fold_left<string, OptionWithExc<string>>(new RunClientArr.ProtectedAccumulator(), @"", RunClientArr.result);

            FastFunc<string, Unit> printAggregate = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>(@"rrrr: %A"));
            printAggregate.Invoke(RunClientArr.resAggr);

            // Blocks until a key is pressed; the key is not echoed.
            System.Console.ReadKey(true);
        }
    }
}
