/*
 * Starts ClientApp.exe as a child process while hosts of Service1 run in this test process on a
 * chosen subset of the addresses, captures its standard output, and checks the lines each named
 * client prints. Run opens the hosts, starts the command, feeds and closes standard input, waits
 * for the exit and closes the hosts in a finally block. RunClient runs the exe under mono, and
 * RunProgram runs it under script so that it has a terminal. An address left out of the served
 * list has no host, so the client finds that node down. ExeWithNode1bOnly gives a copy of the
 * client whose config leaves out node1a.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using WcfServiceLibraryVFP;
using Xunit;

namespace ClientApp.Tests
{
    /// <summary>
    /// Each start runs ClientApp.exe under Mono against the service stand-in, served on some of the
    /// shipped config's addresses; node 1a always stays down, so node 1 fails over to 1b.
    /// </summary>
    public class ClientStartTests
    {
        /// <summary>
        /// A test passes whichever of these addresses it wants served; a port with no host refuses
        /// the client's call.
        /// </summary>
        private const string Node1a = "http://localhost:18731/Service1";
        private const string Node1b = "http://localhost:18732/Service1";
        private const string Node2a = "http://localhost:18733/Service1";
        private const string Node2b = "http://localhost:18734/Service1";
        private const string Node3a = "http://localhost:18735/Service1";
        /// <summary>
        /// The exe is looked for beside the test assembly, and ExeWithNode1bOnly copies it and its
        /// config from there.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientApp.exe");

        /// <summary>
        /// Builds the text Service1.MyOperation1 answers with: the address the request was sent to,
        /// then the request itself.
        /// </summary>
        private static string Reply(string node, string request)
        {
            return "Node " + node + " answers: " + request;
        }

        /// <summary>
        /// Runs the command with the nodes served; standard input gets a key once keyWhen holds of
        /// the output, and is closed then (at once without keyWhen).
        /// </summary>
        private static (string Output, int ExitCode) Run(string[] served, string fileName, string arguments, Func<string, bool> keyWhen = null)
        {
            // The hosts open before the client starts, so served nodes answer its first calls; the
            // finally block closes them even when an assertion fails.
            var hosts = served.Select(NodeHost.Open).ToList();
            try
            {
                var start = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
                start.EnvironmentVariables["TERM"] = "xterm";
                var output = new StringBuilder();
                using (var process = Process.Start(start))
                {
                    // Lines arrive on another thread while this thread reads the buffer through
                    // Text, so both sides lock the builder. At the end of the stream e.Data is
                    // null, which adds one empty line.
                    process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    if (keyWhen != null)
                    {
                        // Polls the output every 100 ms for up to 30 seconds; the key is written
                        // even if keyWhen never holds, and the assertions then show what is
                        // missing.
                        var stopwatch = Stopwatch.StartNew();
                        while (!keyWhen(Text(output)) && stopwatch.Elapsed < TimeSpan.FromSeconds(30)) Thread.Sleep(100);
                        process.StandardInput.Write('x');
                    }
                    process.StandardInput.Close();
                    // A client still running after 60 seconds fails the test here, and the process
                    // is then only disposed, not killed.
                    Assert.True(process.WaitForExit(60000), "the client did not end");
                    // The wait without a timeout also waits until the redirected output has been
                    // read to its end, so Text sees every line; the timed wait above does not
                    // promise that.
                    process.WaitForExit();
                    return (Text(output), process.ExitCode);
                }
            }
            finally
            {
                hosts.ForEach(host => host.Close());
            }
        }

        private static string Text(StringBuilder output)
        {
            lock (output) return output.ToString();
        }

        private static string RunClient(string arguments, params string[] served)
        {
            // The exe path is put in quotes so that a path with spaces stays one argument to mono.
            return Run(served, "mono", "\"" + Exe + "\" " + arguments).Output;
        }

        [Fact]
        public void ClientPrintsEachReplyAndJoinsThemIntoTheResult()
        {
            // Node 1a has no host, and 2b is served but is not reached in the joined result. The
            // result holds one reply per group, from 1b, 2a and 3a, each after two spaces, as the
            // Client fold in FoldTests builds it.
            string output = RunClient("", Node1b, Node2a, Node2b, Node3a);
            Func<string, string> reply = node => Reply(node, "From node server:" + node);
            Assert.Contains("Opened results arr and threadId: \"" + reply(Node1b) + "  ", output);
            // No line may name 1a, since nothing answers there.
            Assert.DoesNotContain("Node " + Node1a, output);
            Assert.Contains("Result value: \"  " + reply(Node1b) + "  " + reply(Node2a) + "  " + reply(Node3a) + "\"", output);
        }

        [Fact]
        public void ClientWithTwoAccPrintsEveryError()
        {
            // Node 3a is not served, so group 3 fails; this client then prints the collected
            // errors and the error text, and no result line.
            string output = RunClient("ClientWithTwoAcc", Node1b, Node2a, Node2b);
            Assert.Contains("Aggregated list of choices: Choice2_2 [System.Exception: No node opened", output);
            Assert.Contains("Error: \"No node opened \"", output);
            Assert.DoesNotContain("Result value", output);
        }

        [Fact]
        public void ArrOfNodesOptionPrintsEachReplyAndFoldsTheOpenedNodes()
        {
            string output = RunClient("ArrOfNodesOption", Node1b, Node2a, Node2b, Node3a);
            // Here the request is "Test from " and the node's address plus two spaces, and
            // Service1 echoes it back after the address.
            Assert.Contains("Opened results arr and threadId: \"" + Reply(Node2a, "Test from " + Node2a + "  "), output);
            // rrr shows one Choice2_1 per group, holding the address that answered; Show drops the
            // leading underscore of _Choice2_1.
            Assert.Contains("rrr array: [|Choice2_1 \"" + Node1b + "\"; Choice2_1 \"" + Node2a + "\"; Choice2_1 \"" + Node3a + "\"|]", output);
            // The folded result joins the three addresses with no separator.
            Assert.Contains("Result value: \"" + Node1b + Node2a + Node3a + "\"", output);
        }

        [Fact]
        public void DistArrOfWcfClientFoldsRepliesAndErrorsIntoText()
        {
            string output = RunClient("DistArrOfWcfClient", Node1b, Node2a, Node2b);
            Assert.Contains("Opened results arr and threadId: \"" + Reply(Node1b, "Test from " + Node1b + "  "), output);
            // Group 3 has only 3a, which is not served, so its entry is None, and the folded text
            // ends with the "No node opened " message.
            Assert.Contains("rrrr: [|Some \"" + Node1b + "\"; Some \"" + Node2a + "\"; None|]", output);
            Assert.Contains("rrrr: \"" + Node1b + Node2a + "No node opened \"", output);
        }

        [Fact]
        public void DistrClientWCFPrintsEachGroupsOutcome()
        {
            string output = RunClient("DistrClientWCF", Node1b, Node2a, Node2b);
            Assert.Contains("Opened results arr and threadId: \"" + Reply(Node2a, "Test from " + Node2a + "  "), output);
            Assert.Contains("This node is opened: \"" + Node1b + "\"", output);
            Assert.Contains("This node is opened: \"" + Node2a + "\"", output);
            // Only group 3, whose one address has no host, is reported with all nodes down.
            Assert.Contains("All nodes are down: [|\"" + Node3a + "\"|]", output);
        }

        /// <summary>
        /// Mono's Console.ReadKey waits for a key only on a terminal, so this client runs under
        /// script(1), which gives it one; the key goes in once the delayed replies have printed.
        /// </summary>
        private static string RunProgram(string exe)
        {
            const string replyLine = "Opened results and threadId: \"";
            // script -q -f -e -c runs the command in a pseudo-terminal: quiet, flushing output as
            // it comes, returning the child's exit code, with its typescript written to /dev/null
            // so no file is left.
            string output = Run(new[] { Node1b, Node2a, Node2b, Node3a }, "script", "-qfec \"mono '" + exe + "' Program\" /dev/null",
                text => text.Split(new[] { replyLine }, StringSplitOptions.None).Length > 3).Output;
            foreach (string node in new[] { Node1b, Node2a, Node3a })
                Assert.Contains(replyLine + Reply(node, "Test from " + node + "  "), output);
            return output;
        }

        /// <summary>
        /// Copies the client beside a config whose node 1 has the one address 1b.
        /// </summary>
        private static string ExeWithNode1bOnly()
        {
            // A fixed folder under the temp path is used, and each copy overwrites whatever an
            // earlier run left there.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ClientApp.Node1bOnly")).FullName;
            foreach (string file in new[] { "ClientApp.exe", "FSharp.Core.dll", "WcfServiceLibraryVFP.exe" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file), true);
            // Every config line containing the quoted name node1a is dropped, so node 1 in the
            // copy has only the address 1b.
            File.WriteAllLines(Path.Combine(folder, "ClientApp.exe.config"), File.ReadAllLines(Exe + ".config").Where(line => !line.Contains("\"node1a\"")));
            return Path.Combine(folder, "ClientApp.exe");
        }

        [Fact]
        public void ProgramPrintsTheDelayedRepliesWhileWaitingForTheKey()
        {
            // With 1a in the config the na line shows the address 1b; with the copy that has no 1a
            // it shows null.
            Assert.Contains(" na: \"" + Node1b + "\"", RunProgram(Exe));
            Assert.Contains(" na: null", RunProgram(ExeWithNode1bOnly()));
        }

        [Fact]
        public void MaybeWithExceptionPrintsTheFirstOpenNodeOrTheGeneratedError()
        {
            // No host is served, so these outcomes come from the numbers given as arguments alone.
            Assert.Contains("This node is opened: 6", RunClient("MaybeWithException 0 6 3"));
            Assert.Contains("Exception- no node opened: \"Generated error on node 3\"", RunClient("MaybeWithException 0 3 6"));
        }

        [Fact]
        public void AnUnknownClientListsTheNamesAndFails()
        {
            // An unknown client name needs no host: the client prints the names it knows and exits
            // with code 1.
            var run = Run(new string[0], "mono", "\"" + Exe + "\" Nothing");
            Assert.Contains("Clients: Client, ClientWithTwoAcc", run.Output);
            Assert.Equal(1, run.ExitCode);
        }
    }
}
