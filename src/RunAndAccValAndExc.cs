/*
 * Supplies the per-node call and the fold step that merges node outcomes. ChannelTaskInvoker
 * unpacks a pair of a channel-creating function and a uri, then calls MyOperation1 on that node.
 * ChoiceAccumulator, used by RunClient's fold, applies AccumulateChoices with FirstChoiceAppender,
 * so success texts are joined and exceptions are gathered. The result, InitialAccumulator, resAccC
 * and fromChoice properties only read ClientState fields, so they hold nothing until RunClient has
 * assigned them.
 */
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
        public static string channelTask(FastFunc<string, WcfServiceLibraryVFP.IService1> channel, string nodeUri)
        {
            return channel.Invoke(nodeUri).MyOperation1("From node server:" + nodeUri);
        }

        public static Choice<string, Exception>[] result => ClientState.NodeResults;

        public static Choice<string, List<Exception>> InitialAccumulator => ClientState.EmptyAccumulator;

        public static string firstAccFun(Choice<string, List<Exception>> acc, string u)
        {
                // Prepends the new value. Folding successes "x" then "y" from "" gives "x", then
                // "y"+"x" = "yx", so the text lists nodes in reverse order.
                return u + firstC(acc);
        }

        /// <summary>
        /// The success text; "" when there are errors.
        /// </summary>
        public static string firstC(Choice<string, List<Exception>> acc)
            => acc is Choice<string, List<Exception>>._Choice2_1 success ? success._Choice2_11 : "";

        /// <summary>
        /// A success on a success gives f acc value. The first failure starts the error list and later
        /// failures are added after it, in node order; once there are errors, successes leave them.
        /// </summary>
        public static Choice<T, List<Exception>> AccumulateChoices<T>(FastFunc<Choice<T, List<Exception>>, FastFunc<T, T>> f, Choice<T, Exception> x, Choice<T, List<Exception>> acc)
        {
            // This is null while acc is still a success.
            List<Exception> errors = (acc as Choice<T, List<Exception>>._Choice2_2)?._Choice2_21;
            if (x is Choice<T, Exception>._Choice2_2 failure)
                return new Choice<T, List<Exception>>._Choice2_2(Seq.to_list<Exception>(System.Linq.Enumerable.Concat(errors ?? List<Exception>.Empty, new[] { failure._Choice2_21 })));
            if (errors != null)
                return acc;
            // Reached only when both x and acc are successes; f receives the whole acc Choice, not
            // just its text.
            return new Choice<T, List<Exception>>._Choice2_1(f.Invoke(acc).Invoke(((Choice<T, Exception>._Choice2_1)x)._Choice2_11));
        }

        public static Choice<string, List<Exception>> resAccC => ClientState.AggregatedResult;

        public static Unit fromChoice => ClientState.PrintOutcome;

        [Serializable]
        internal class ExceptionPrinter : FastFunc<Exception, Unit>
        {
            public override Unit Invoke(Exception ex)
            {
                // Prints only the message, not the exception type or its stack trace.
                return Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Error: %A")).Invoke(ex.Message);
            }
        }

        [Serializable]
        internal class ChoiceAccumulator : OptimizedClosures.FastFunc2<Choice<string, List<Exception>>, Choice<string, Exception>, Choice<string, List<Exception>>>
        {
            /// <summary>
            /// fold_left passes (acc, x), while AccumulateChoices takes x before acc, so this
            /// adapter swaps them.
            /// </summary>
            public override Choice<string, List<Exception>> Invoke(Choice<string, List<Exception>> acc, Choice<string, Exception> x)
            {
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
                // Item1 opens the channel and Item2 is the uri, which is also placed into the
                // request text.
                return channelTask(node.Item1, node.Item2);
            }
        }
    }
}
