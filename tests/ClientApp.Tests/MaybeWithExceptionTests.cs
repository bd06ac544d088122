/*
 * Checks that firstOkReplica scans a list of node numbers in order. For the values tested it
 * passes over 0, returns 6, stops with an exception at 3 before reaching any later node, and gives
 * None when nothing qualifies.
 */
using Microsoft.FSharp.Collections;
using Xunit;

namespace ClientApp.Tests
{
    public class MaybeWithExceptionTests
    {
        /// <summary>
        /// Turns the array into the F# list type that firstOkReplica takes, keeping the element
        /// order, which the search depends on.
        /// </summary>
        private static List<int> Nodes(params int[] nodes)
        {
            return Seq.to_list(nodes);
        }

        [Fact]
        public void FirstOkReplicaFindsTheFirstOpenNodeStopsAtAnErrorAndOtherwiseGivesNone()
        {
            var found = MaybeWithException.firstOkReplica(Nodes(0, 6, 3));
            Assert.Equal(6, Assert.IsType<MaybeWithException.MaybeWithExc.OptionWithExc<int>._Some>(found)._Some1);

            // Here 3 comes before 6, so the error at node 3 ends the search even though an
            // acceptable node follows it.
            var failed = MaybeWithException.firstOkReplica(Nodes(0, 3, 6));
            Assert.Equal("Generated error on node 3",
                Assert.IsType<MaybeWithException.MaybeWithExc.OptionWithExc<int>.ExceptionCase>(failed)._Exc1.Message);

            Assert.True(MaybeWithException.firstOkReplica(Nodes(0, 0)).IsNone());
        }
    }
}
