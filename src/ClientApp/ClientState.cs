/*
 * Runs the client once: it builds the shared channel factory, queries every entry of
 * ConfigClient.ArrOfnodeAddress in parallel, folds the results into one success string or a list
 * of exceptions, prints that outcome and waits for a key. RunClient stores each stage in a static
 * field. Properties in ClientWithTwoAcc read those fields back, so the assignments must stay in
 * this order.
 */
using System;
using System.IO;
using System.ServiceModel;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Text;
using static Configuration;
using WcfServiceLibraryVFP;

namespace ClientApp
{
    internal static class ClientState
    {
        internal static ChannelFactory<IService1> ClientFactory;
        internal static Choice<string, Exception>[] NodeResults;
        internal static Choice<string, List<Exception>> EmptyAccumulator;
        internal static Choice<string, List<Exception>> AggregatedResult;
        internal static Unit PrintOutcome;

        public static void RunClient()
        {
            // This is assigned first because channel creation in DefineClientOnArr locks on this
            // factory and uses it through SharedChannelFactory; if it is null, that lock throws.
            ClientFactory = new ChannelFactory<IService1>(ConfigClient.myNetBinding);
            // Async.Run blocks until every workflow has finished, and Async.Parallel keeps the
            // order of ConfigClient.ArrOfnodeAddress, one Choice per entry.
            NodeResults = Async.Run<Choice<string, Exception>[]>(
                Async.Parallel<Choice<string, Exception>>(ClientWithTwoAcc.DefineClientOnArr.allWcfArr<string>(new ClientWithTwoAcc.RunAndAccValAndExc.ChannelTaskInvoker())),
                null, null);
            EmptyAccumulator = new Choice<string, List<Exception>>._Choice2_1("");
            // result and InitialAccumulator are properties that read NodeResults and
            // EmptyAccumulator, which is why both are assigned just above.
            AggregatedResult = ArrayModule.fold_left<Choice<string, List<Exception>>, Choice<string, Exception>>(
                new ClientWithTwoAcc.RunAndAccValAndExc.ChoiceAccumulator(),
                ClientWithTwoAcc.RunAndAccValAndExc.InitialAccumulator,
                ClientWithTwoAcc.RunAndAccValAndExc.result);

            Pervasives.printfn<FastFunc<Choice<string, List<Exception>>, Unit>>(
                new Format<FastFunc<Choice<string, List<Exception>>, Unit>, TextWriter, Unit, Unit, Choice<string, List<Exception>>>("Aggregated list of choices: %A"))
                .Invoke(ClientWithTwoAcc.RunAndAccValAndExc.resAccC);

            // printing out all errors if any
            Choice<string, List<Exception>> outcome = ClientWithTwoAcc.RunAndAccValAndExc.resAccC;
            // In the failure branch, each collected exception's message is printed; the success
            // branch below prints the combined string.
            if (outcome is Choice<string, List<Exception>>._Choice2_2 errors)
            {
                List<Exception> excs = errors._Choice2_21;
                ListModule.iter<Exception>(new ClientWithTwoAcc.RunAndAccValAndExc.ExceptionPrinter(), excs);
                PrintOutcome = null;
            }
            else
            {
                string r = ((Choice<string, List<Exception>>._Choice2_1)outcome)._Choice2_11;
                PrintOutcome = Pervasives.printfn<FastFunc<string, Unit>>(
                    new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Result value: %A")).Invoke(r);
            }

            // ReadKey(true) keeps the console open without echoing the pressed key.
            Console.ReadKey(true);
        }
    }
}
