/*
 * Picks one of several client runs by name; the default run calls a WCF service from several
 * workers in parallel and reduces their outcomes to one result. RunClient creates the channel
 * factory, runs the asynchronous calls and waits for them, folds the results array into one
 * Choice, then prints either a success string or an error message. All output goes through
 * PrintLine, which wraps F# printfn formatting.
 */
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
        internal static ChannelFactory<IService1> ServiceFactory;
        internal static Choice<string, Exception>[] ParallelResults;
        internal static Choice<string, Exception> FirstChoice;
        internal static Choice<string, Exception> AggregatedChoice;
        internal static string ResultText;
        internal static string EmptyText;
        internal static Choice<string, Exception> BlankChoice;

        /// <summary>
        /// All client work runs here; Main starts it.
        /// </summary>
        public static void RunClient()
        {
            // The string is used as the name of a client endpoint in the configuration file, not
            // as an address.
            ServiceFactory = new ChannelFactory<IService1>(Configuration.ConfigClient.myNetBinding);
            PrintLine("ThreadId main arr: %A", System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
            // Async.Run blocks the calling thread until the whole parallel batch has completed.
            ParallelResults = Async.Run<Choice<string, Exception>[]>(
                Async.Parallel<Choice<string, Exception>>(
                    Client.DefineClientOnArr.allWcfArr<string>(new Client.RunClientOnArr.ChannelTaskFunc())),
                null,
                null);
            PrintLine("rrr array: %A", Client.RunClientOnArr.result);
            FirstChoice = new Choice<string, Exception>._Choice2_1("");
            // Starting from OutcomeChoice, AccumulateFunc is applied left to right to each element
            // of the results array, carrying the combined Choice forward.
            AggregatedChoice = ArrayModule.fold_left<Choice<string, Exception>, Choice<string, Exception>>(
                new Client.RunClientOnArr.AccumulateFunc(),
                Client.RunClientOnArr.OutcomeChoice,
                Client.RunClientOnArr.result);
            PrintLine("Aggregated arr of choices: %A", Client.RunClientOnArr.resAggrCho);

            Choice<string, Exception> resAggrCho = Client.RunClientOnArr.resAggrCho;
            // The _Choice2_2 case carries an Exception; anything else is cast to the _Choice2_1
            // case and its string is taken.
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
            // Keeps the console open until a key is pressed; passing true stops the key from being
            // echoed.
            Console.ReadKey(true);
        }

        /// <summary>
        /// Starts the client named by the first argument; Client when there is none.
        /// </summary>
        internal static int Main(string[] argv)
        {
            // String matching is ordinal and case-sensitive, so "client" falls through to the
            // default branch.
            switch (argv.Length > 0 ? argv[0] : "Client")
            {
                case "Client": RunClient(); break;
                case "ClientWithTwoAcc": ClientState.RunClient(); break;
                case "ArrOfNodesOption": ClientProgram2.RunClient(); break;
                case "DistArrOfWcfClient": ClientStartup.RunClient(); break;
                case "DistrClientWCF": Startup.RunClient(); break;
                case "Program": AppConfig.RunClient(); break;
                case "MaybeWithException":
                    if (argv.Length > 1)
                    {
                        // Each argument after the name is parsed as a node number; a non-numeric
                        // one makes int.Parse throw FormatException before any node is tried.
                        List<int> nodes = Seq.to_list(System.Linq.Enumerable.Select(System.Linq.Enumerable.Skip(argv, 1), int.Parse));
                        MaybeWithException.firstOkReplica(nodes).print_value(nodes);
                    }
                    else
                    {
                        MaybeWithException.firstOkNode.print_value<Unit>(null);
                    }
                    break;
                default:
                    Console.WriteLine("Clients: Client, ClientWithTwoAcc, ArrOfNodesOption, DistArrOfWcfClient, DistrClientWCF, Program, MaybeWithException [node numbers]");
                    // An unknown name prints the valid names and returns exit code 1, while every
                    // run that finishes returns 0.
                    return 1;
            }
            return 0;
        }

        private static void PrintLine<T>(string format, T value)
        {
            // The format string is wrapped in an F# Format object so printfn can parse it at run
            // time and return a function taking one T; %A prints that value with F#'s structured
            // formatting.
            Pervasives.printfn<FastFunc<T, Unit>>(
                new Format<FastFunc<T, Unit>, TextWriter, Unit, Unit, T>(format)).Invoke(value);
        }
    }
}
