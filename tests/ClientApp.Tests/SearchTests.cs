/*
 * Exercises the client's node selection: the key-to-node predicates of five configuration modules,
 * the list and array searches that short-circuit on a match or an exception, running a task on an
 * opened node, and probing a real address over TCP. Fun lets C# lambdas be passed wherever the F#
 * code expects a function value. Several tests record each visited item in a list, so that they
 * can assert both the result and exactly which items were tried.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using WcfServiceLibraryVFP;
using Xunit;
using static MaybeWithException.MaybeWithExc;
using static TryOpenNode.OpenWithExc;

namespace ClientApp.Tests
{
    /// <summary>A function value of the F# stand-in made from a lambda.</summary>
    internal sealed class Fun<T, U> : FastFunc<T, U>
    {
        /// <summary>
        /// The delegate run on each Invoke call.
        /// </summary>
        private readonly Func<T, U> body;

        public Fun(Func<T, U> body)
        {
            this.body = body;
        }

        public override U Invoke(T arg)
        {
            return body(arg);
        }
    }

    public class SearchTests
    {
        [Fact]
        public void ANodeTakesOnlyItsOwnKeys()
        {
            // node10a also starts with "node1", so these keys show that a shared text prefix alone
            // does not select a node.
            string[] keys = { "node1a", "node1b", "node10a", "node2a" };
            var predicates = new Func<string, int, bool>[]
            {
                Program.ConfigClient.predicate<string>, Configuration.ConfigClient.predicate<string>, DistrClientWCF.ConfigClient.predicate<string>,
                DistArrOfWcfClient.ConfigClient.predicate<string>, ArrOfNodesOption.ConfigClient.predicate<string>
            };
            foreach (var predicate in predicates)
            {
                // Each predicate must keep node1a and node1b for node 1 but reject node10a and
                // node2a.
                Assert.Equal(new[] { "node1a", "node1b" }, Array.FindAll(keys, key => predicate(key, 1)));
                Assert.Equal(new[] { "node10a" }, Array.FindAll(keys, key => predicate(key, 10)));
            }
        }

        [Fact]
        public void TheListAndArraySearchesTakeTheFirstOpenItemAndStopAtAnError()
        {
            var tried = new System.Collections.Generic.List<string>();
            // "failing" maps to the exception case, "open" to opened, and every other item to not
            // opened.
            var check = new Fun<string, BoolWithExcept<object>>(item =>
            {
                tried.Add(item);
                return item == "failing" ? BoolWithExcept<object>.Except(new Exception("refused")) : BoolWithExcept<object>.CreateOpened(item == "open");
            });
            // The list and array versions go through the same assertions, so they must behave the
            // same.
            var searches = new Func<string[], OptionWithExc<string>>[] { items => tryfindWithExc(check, Seq.to_list(items)), items => tryfindArrWithExc(check, items) };
            foreach (var search in searches)
            {
                // The log is cleared so that it holds only the calls made by the next search.
                tried.Clear();
                Assert.Equal("open", search(new[] { "closed", "open", "failing" }).Some1);
                // "failing" comes after the match and is never checked, which shows the search
                // stops at the first opened item.
                Assert.Equal(new[] { "closed", "open" }, tried);
                tried.Clear();
                Assert.Equal("refused", search(new[] { "closed", "failing", "open" }).ExceptionValue.Message);
                Assert.Equal(new[] { "closed", "failing" }, tried);
                Assert.True(search(new[] { "closed", "closed" }).IsNone());
                // An empty input gives None without calling the check at all.
                Assert.True(search(new string[0]).IsNone());
            }
        }

        [Fact]
        public void TheOpenedNodeSearchGoesOnPastNoneAndStopsAtSomeOrExc()
        {
            var tried = new System.Collections.Generic.List<string>();
            // Maps each item to one of three outcomes: exception for "failing", Some for "open",
            // None otherwise.
            var open = new Fun<string, OpenedRepNodesWithExc<string>>(item =>
            {
                tried.Add(item);
                return item == "failing" ? OpenedRepNodesWithExc<string>.Exc(new Exception("refused"))
                    : item == "open" ? OpenedRepNodesWithExc<string>.Some(item) : OpenedRepNodesWithExc<string>.None;
            });
            Assert.Equal("open", tryFindInArrWithExc(open, new[] { "closed", "open", "failing" }).Some1);
            Assert.Equal(new[] { "closed", "open" }, tried);
            tried.Clear();
            Assert.Equal("refused", tryFindInArrWithExc(open, new[] { "closed", "failing", "open" }).Exc1.Message);
            Assert.Equal(new[] { "closed", "failing" }, tried);
            Assert.True(tryFindInArrWithExc(open, new[] { "closed" }).IsNone());
        }

        [Fact]
        public void TheTaskRunsOnlyOnAnOpenedNodeAndItsOutcomeBecomesAChoice()
        {
            var task = new Fun<string, string>(node => "reply from " + node);
            // continueWith runs the task only on a Some node, and tryChoiceExc with
            // ExtractTransform turns the result into a two-way choice of value or exception.
            Func<OpenedRepNodesWithExc<string>, Choice<string, Exception>> outcome =
                node => tryChoiceExc(new Client.DefineClientOnArr.ExtractTransform<string>(), continueWith(task, node));
            // None becomes an exception choice whose message is "No node opened " with a trailing
            // space, so the comparison must match it exactly.
            Assert.Equal("No node opened ", ((Choice<string, Exception>._Choice2_2)outcome(OpenedRepNodesWithExc<string>.None))._Choice2_21.Message);
            Assert.Equal("refused", ((Choice<string, Exception>._Choice2_2)outcome(OpenedRepNodesWithExc<string>.Exc(new Exception("refused"))))._Choice2_21.Message);
            Assert.Equal("reply from node1b", ((Choice<string, Exception>._Choice2_1)outcome(OpenedRepNodesWithExc<string>.Some("node1b")))._Choice2_11);
            var failing = new Fun<string, string>(node => throw new InvalidOperationException("call failed"));
            // An exception thrown by the task is not caught by continueWith; it reaches the
            // caller.
            Assert.Throws<InvalidOperationException>(() => continueWith(failing, OpenedRepNodesWithExc<string>.Some("node1b")));
        }

        /// <summary>
        /// Builds the curried task shape the probe expects: node, then channel factory, then unit.
        /// It logs the node and ignores the channel, and returning null yields the F# unit value.
        /// </summary>
        private static FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> ChannelTask(Action<string> call)
        {
            return new Fun<string, FastFunc<FastFunc<string, IService1>, Unit>>(node => new Fun<FastFunc<string, IService1>, Unit>(channel =>
            {
                call(node);
                return null;
            }));
        }

        private static string Address(TcpListener listener)
        {
            return "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/Service1";
        }

        [Fact]
        public void AReplicaIsOpenWhenItsAddressAcceptsAConnection()
        {
            var served = new TcpListener(IPAddress.Loopback, 0);
            // Started only to get a free port and stopped at once, so that nothing is listening at
            // its address.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            served.Start();
            closed.Start();
            closed.Stop();
            try
            {
                var called = new System.Collections.Generic.List<string>();
                var task = ChannelTask(called.Add);
                Assert.False(Program.RunClient.predicateWithExc<object>(Address(closed), task).OpenedValue);
                Assert.Empty(called);
                Assert.True(Program.RunClient.predicateWithExc<object>(Address(served), task).OpenedValue);
                Assert.Equal(new[] { Address(served) }, called);
                var failing = ChannelTask(node => throw new InvalidOperationException("call failed"));
                // Unlike continueWith, the probe catches the task's exception and returns it as
                // the Except case.
                Assert.Equal("call failed", Program.RunClient.predicateWithExc<object>(Address(served), failing).Except1.Message);

                Assert.True(Client.DefineClientOnArr.predicateWithExc(Address(closed)).IsNone());
                // An opened address gives Some of a tuple whose second item is the address itself.
                Assert.Equal(Address(served), Client.DefineClientOnArr.predicateWithExc(Address(served)).Some1.Item2);
                Assert.True(Client.DefineClientOnArr.predicateWithExc("not an address").IsExc());
            }
            finally
            {
                // Only served still needs stopping; closed was stopped during setup.
                served.Stop();
            }
        }
    }
}
