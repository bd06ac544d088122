using System;
using System.IO;
using System.ServiceModel;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;
using WcfServiceLibraryVFP;

namespace ClientApp
{
    internal static class ClientProgram
    {
        internal static readonly ChannelFactory<IService1> ServiceFactory;
        internal static readonly Choice<string, Exception>[] ParallelResults;
        internal static readonly Choice<string, Exception> FirstChoice;
        internal static readonly Choice<string, Exception> AggregatedChoice;
        internal static readonly string ResultText;
        internal static readonly string EmptyText;
        internal static readonly Choice<string, Exception> BlankChoice;

        /// <summary>
        /// All client work runs in this static constructor, which fires on first touch of
        /// ClientProgram before Main's body, so Main has nothing left to do.
        /// </summary>
        static ClientProgram()
        {
            ServiceFactory = new ChannelFactory<IService1>(Configuration.ConfigClient.myNetBinding);
            PrintLine("ThreadId main arr: %A", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
            // Runs every per-node call at once and blocks until all finish; each outcome is a
            // Choice, so a failing node yields a failure value rather than ending the run.
            ParallelResults = Async.Run<Choice<string, Exception>[]>(
                Async.Parallel<Choice<string, Exception>>(
                    Client.DefineClientOnArr.allWcfArr<string>(new Client.RunClientOnArr.ChannelTaskFunc())),
                null,
                null);
            PrintLine("rrr array: %A", Client.RunClientOnArr.result);
            FirstChoice = new Choice<string, Exception>._Choice2_1("");
            // Folds the outcomes left to right, starting from OutcomeChoice, into one Choice.
            AggregatedChoice = ArrayModule.fold_left<Choice<string, Exception>, Choice<string, Exception>>(
                new Client.RunClientOnArr.AccumulateFunc(),
                Client.RunClientOnArr.OutcomeChoice,
                Client.RunClientOnArr.result);
            PrintLine("Aggregated arr of choices: %A", Client.RunClientOnArr.resAggrCho);

            Choice<string, Exception> resAggrCho = Client.RunClientOnArr.resAggrCho;
            // A failure outcome is reported by its exception message; any other outcome must be
            // the success case, whose string is taken as the result.
            var failure = resAggrCho as Choice<string, Exception>._Choice2_2;
            if (failure != null)
            {
                ResultText = failure._Choice2_21.Message;
            }
            else
            {
                ResultText = ((Choice<string, Exception>._Choice2_1)resAggrCho)._Choice2_11;
            }

            PrintLine("Result value: %A", Client.RunClientOnArr.fromChoice);
            EmptyText = "";
            BlankChoice = new Choice<string, Exception>._Choice2_1("");
            // Keeps the console open until a key is pressed; the key is not echoed.
            Console.ReadKey(true);
        }

        internal static int Main(string[] argv)
        {
            return 0; // return an integer exit code
        }

        private static void PrintLine<T>(string format, T value)
        {
            Pervasives.printfn<FastFunc<T, Unit>>(
                new Format<FastFunc<T, Unit>, TextWriter, Unit, Unit, T>(format)).Invoke(value);
        }
    }
}
