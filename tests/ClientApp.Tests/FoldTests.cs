/*
 * Calls each client's folder types directly through ArrayModule.fold_left over hand-built node
 * outcomes, so the join and error rules are checked without starting any service. Small helpers
 * build a reply or a failed choice and read the text or the error message back out; reading the
 * wrong case throws an invalid cast, which fails the test. One test runs every pairing of two
 * extract functions with three folders and needs all six pairings to agree.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using static MaybeWithException.MaybeWithExc;

namespace ClientApp.Tests
{
    /// <summary>Each client's fold of the node groups' outcomes, with the folder the client itself uses.</summary>
    public class FoldTests
    {
        /// <summary>
        /// Ok and Failed build the two cases the folds take: a reply text, or an exception carrying
        /// the given message.
        /// </summary>
        private static Choice<string, Exception> Ok(string text)
        {
            return new Choice<string, Exception>._Choice2_1(text);
        }

        private static Choice<string, Exception> Failed(string message)
        {
            return new Choice<string, Exception>._Choice2_2(new Exception(message));
        }

        private static string Text<E>(Choice<string, E> choice)
        {
            // The cast to the text case throws on a choice that holds an error, which fails the
            // test.
            return ((Choice<string, E>._Choice2_1)choice)._Choice2_11;
        }

        private static string Message(Choice<string, Exception> choice)
        {
            return ((Choice<string, Exception>._Choice2_2)choice)._Choice2_21.Message;
        }

        [Fact]
        public void ClientJoinsRepliesAndPassesAFailureOnUntilTheNextReply()
        {
            Func<Choice<string, Exception>[], Choice<string, Exception>> fold =
                results => ArrayModule.fold_left(new Client.RunClientOnArr.AccumulateFunc(), Ok(""), results);
            // The fold starts from "", then "  a", then "  b": each reply is appended after two
            // spaces.
            Assert.Equal("  a  b", Text(fold(new[] { Ok("a"), Ok("b") })));
            // A failure after a reply replaces the whole result with that failure.
            Assert.Equal("No node opened ", Message(fold(new[] { Ok("a"), Failed("No node opened ") })));
            // A failure first, then a reply: the failure's message becomes the text and "  b" is
            // appended to it, giving "refused  b".
            Assert.Equal("refused  b", Text(fold(new[] { Failed("refused"), Ok("b") })));
        }

        [Fact]
        public void ArrOfNodesOptionsThreeFoldsJoinTheOpenedNodesAndCarryTheLatestError()
        {
            // There are two ways to turn a node's outcome into a choice: tryletCho with the
            // client's extract type, and trylet with extractResult wrapped in Fun.
            var extracts = new Func<OptionWithExc<string>, Choice<string, Exception>>[]
            {
                x => ArrOfNodesOption.DefineClientArr.tryletCho(new ArrOfNodesOption.DefineClientArr.ExtractResultFunction(), x),
                x => ArrOfNodesOption.RunClientArr.trylet(new Fun<OptionWithExc<string>, string>(ArrOfNodesOption.RunClientArr.extractResult), x)
            };
            // Three folders of the client; together with the two extracts they make six pairings,
            // and each must give the same results below.
            var folders = new OptimizedClosures.FastFunc2<Choice<string, Exception>, Choice<string, Exception>, Choice<string, Exception>>[]
            {
                new ArrOfNodesOption.RunClientArr.AppendChoiceFolder(), new ArrOfNodesOption.RunClientArr.ConcatChoiceFolder(), new ArrOfNodesOption.RunClientArr.BindChoiceFolder()
            };
            foreach (var extract in extracts)
                foreach (var folder in folders)
                {
                    // Each outcome is extracted first, then the choices are folded from Ok("").
                    Func<OptionWithExc<string>[], Choice<string, Exception>> fold = nodes => ArrayModule.fold_left(folder, Ok(""), nodes.Select(extract).ToArray());
                    // Replies join with no separator: "" then "a" then "b".
                    Assert.Equal("ab", Text(fold(new[] { OptionWithExc<string>.Some("a"), OptionWithExc<string>.Some("b") })));
                    // None ends up as an error whose message "No node opened " replaces the joined
                    // "a"; the next reply "b" is appended to that message, giving a text again.
                    Assert.Equal("No node opened b", Text(fold(new[] { OptionWithExc<string>.Some("a"), OptionWithExc<string>.None, OptionWithExc<string>.Some("b") })));
                    // An exception as the last outcome leaves its error as the result.
                    Assert.Equal("refused", Message(fold(new[] { OptionWithExc<string>.Some("a"), OptionWithExc<string>.CreateException(new InvalidOperationException("refused")) })));
                }
        }

        [Fact]
        public void ClientWithTwoAccKeepsEveryErrorInNodeOrder()
        {
            // This accumulator holds either the text so far or the list of exceptions so far,
            // starting from the empty text.
            Func<Choice<string, Exception>[], Choice<string, List<Exception>>> fold = results => ArrayModule.fold_left(
                new ClientWithTwoAcc.RunAndAccValAndExc.ChoiceAccumulator(), new Choice<string, List<Exception>>._Choice2_1(""), results);
            // Each reply goes in front of the text so far, so "a" then "b" gives "ba".
            Assert.Equal("ba", Text(fold(new[] { Ok("a"), Ok("b") })));
            // After the first error the replies no longer show, and both errors are kept in node
            // order, first before second.
            var errors = (Choice<string, List<Exception>>._Choice2_2)fold(new[] { Ok("a"), Failed("first"), Ok("b"), Failed("second") });
            Assert.Equal(new[] { "first", "second" }, errors._Choice2_21.Select(e => e.Message));
        }

        [Fact]
        public void DistArrOfWcfClientFoldsRepliesAndErrorMessagesIntoOneText()
        {
            OptionWithExc<string>[] results = { OptionWithExc<string>.Some("a"), OptionWithExc<string>.None, OptionWithExc<string>.CreateException(new Exception("refused")) };
            // Folds to a plain string from "": the reply "a", then "No node opened " for None,
            // then the exception's message.
            Assert.Equal("aNo node opened refused", ArrayModule.fold_left(new DistArrOfWcfClient.RunClientArr.ProtectedAccumulator(), "", results));

            // genOpt turns Str into the text case with the same string.
            Assert.Equal("a", Text(DistArrOfWcfClient.RunClientArr.genOpt(DistArrOfWcfClient.RunClientArr.myOpt.Str("a"))));
            var errors = new[] { new Exception("refused") };
            // ExcArr becomes the error case holding the very array passed in, which Assert.Same
            // checks by reference.
            Assert.Same(errors, ((Choice<string, Exception[]>._Choice2_2)DistArrOfWcfClient.RunClientArr.genOpt(DistArrOfWcfClient.RunClientArr.myOpt.ExcArr(errors)))._Choice2_21);
        }
    }
}
