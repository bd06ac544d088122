using System;
using System.IO;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text;
using ClientApp;

public static partial class ClientWithTwoAcc
{
    public static partial class RunAndAccValAndExc
    {
        public static string channelTask(FastFunc<string, WcfServiceLibraryVFP.IService1> _arg2_0, string _arg2_1)
        {
            Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string> pair = new Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string>(_arg2_0, _arg2_1);
            string item3 = pair.Item2;
            FastFunc<string, WcfServiceLibraryVFP.IService1> item2 = pair.Item1;
            // Resolves a proxy for the node address and calls it once, tagging the message with
            // that same address so each reply shows which replica produced it.
            return item2.Invoke(item3).MyOperation1("From node server:" + item3);
        }

        /// <summary>
        /// Read from ClientState; stays null until RunClient has run the parallel calls, so reading
        /// it earlier gives null.
        /// </summary>
        public static Choice<string, Exception>[] result => ClientState.NodeResults;

        public static Choice<string, List<Exception>> InitialAccumulator => ClientState.EmptyAccumulator;

        public static string firstAccFun(Choice<string, List<Exception>> acc, string u)
        {
                // New text goes in front, so with acc holding "b" and u being "a" the result is
                // "ab"; folding left over nodes therefore yields the last node's answer first.
                return u + firstC(acc);
        }

        public static Choice<string, List<Exception>> resAccC => ClientState.AggregatedResult;

        public static Unit fromChoice => ClientState.PrintOutcome;

        [Serializable]
        internal class ExceptionPrinter : FastFunc<Exception, Unit>
        {
            public override Unit Invoke(Exception ex)
            {
                // Prints only the message text of each exception, not its type or stack.
                return Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error: %A")).Invoke(ex.Message);
            }
        }

        [Serializable]
        internal class ChoiceAccumulator : OptimizedClosures.FastFunc2<Choice<string, List<Exception>>, Choice<string, Exception>, Choice<string, List<Exception>>>
        {
            public override Choice<string, List<Exception>> Invoke(Choice<string, List<Exception>> acc, Choice<string, Exception> x)
            {
                // The appender is handed in for the success-on-success case; how failures combine
                // is decided by AccumulateChoices.
                return AccumulateChoices<string>(new FirstChoiceAppender(), x, acc);
            }
        }

        [Serializable]
        internal class FirstChoiceAppender : OptimizedClosures.FastFunc2<Choice<string, List<Exception>>, string, string>
        {
            public override string Invoke(Choice<string, List<Exception>> acc, string u)
            {
                return firstAccFun(acc, u);
            }
        }

        [Serializable]
        internal class ChannelTaskInvoker : FastFunc<Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string>, string>
        {
            public override string Invoke(Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string> node)
            {
                return channelTask(node.Item1, node.Item2);
            }
        }
    }
}
