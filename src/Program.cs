/*
 * Reads per-node replica addresses from the application settings and reaches every node through a
 * service channel taken from one shared channel factory. ConfigClient groups the setting keys by
 * node number and turns each group into a list of values; RunClient maps those lists, one per
 * node, into checks or async workflows that pass each replica URI to MaybeWithExc.tryfindWithExc.
 * Each check turns a URI into a channel through ChannelResolver, and the factory is locked while
 * the channel is created. channelTask sends one test message from a BackgroundWorker after a
 * five-second pause. The factory and the settings are read through AppConfig on every access, so
 * they must be set before any of these members run.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;
using System.IO;
using System.ServiceModel;
using System.Collections;
using WcfServiceLibraryVFP;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ClientApp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Program
{
    /// <summary>
    /// Returns ArrayModule.tryfind as a curried function: apply it to a predicate, then to an
    /// array. Each call builds a new closure, and nothing is evaluated until both arguments are
    /// supplied.
    /// </summary>
    internal static FastFunc<FastFunc<T, bool>, FastFunc<T[], Option<T>>> MakeTryFind<T>()
    {
        return new TryFindClosure<T>();
    }

    [Serializable]
    internal class TryFindClosure<T> : Microsoft.FSharp.Core.OptimizedClosures.FastFunc2<FastFunc<T, bool>, T[], Option<T>>
    {
        public TryFindClosure()
        {
        }

        /// <summary>
        /// Both arguments arrive at once here because FastFunc2 packs the two curried steps into
        /// one call.
        /// </summary>
        public override Option<T> Invoke(FastFunc<T, bool> d, T[] e)
        {
            return ArrayModule.tryfind<T>(d, e);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class RunClient
    {
        /// <summary>
        /// Every channel in RunClient comes from this factory, and channel() locks on the same
        /// object. The getter returns whatever AppConfig holds at the moment it is read.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static ChannelFactory<IService1> SharedChannelFactory
        {
            get
            {
                return AppConfig.ServiceChannelFactory;
            }
        }

        /// <summary>
        /// Builds one result per node, in the order of ConfigClient.nodeAddress. Each result comes
        /// from MaybeWithExc.tryfindWithExc over that node's replica URIs, with a predicate that
        /// prints the current thread id before it tests a URI. An empty node list gives an empty
        /// result list.
        /// </summary>
        public static List<MaybeWithException.MaybeWithExc.OptionWithExc<string>> allWcf(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            return ListModule.map<List<string>, MaybeWithException.MaybeWithExc.OptionWithExc<string>>(new Program.RunClient.NodeTryFind(channelT), Program.ConfigClient.nodeAddress);
        }

        /// <summary>
        /// Each workflow is built here but does no work until it is started. Seq.to_list forces the
        /// delayed sequence at once, so nodeAddress is read during this call and not when the
        /// workflows run.
        /// </summary>
        public static List<Async<Unit>> allWcfFor(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            return Seq.to_list<Async<Unit>>(Seq.delay<Async<Unit>>(new Program.RunClient.NodeAsyncsFactory(channelT)));
        }

        /// <summary>
        /// Returns as soon as the worker starts, without waiting for the message to be sent; the
        /// send itself runs on a thread-pool thread.
        /// </summary>
        public static void channelTask(string nodeUri, FastFunc<string, IService1> channel)
        {
            System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
            IService1 proxy = channel.Invoke(nodeUri);
            // The handler must be attached before RunWorkerAsync, because DoWork is raised only
            // once, when the worker starts.
            new Program.RunClient.DoWorkEventSource(backgroundWorker).Add(new Program.RunClient.DelayedSendClosure(nodeUri, channel));
            // If the DoWork handler throws, BackgroundWorker catches the exception and reports it
            // through RunWorkerCompleted, so it never reaches this method's caller.
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// A channel to the replica at nodeUri from the shared factory; the factory is locked while
        /// the channel is created.
        /// </summary>
        public static IService1 channel(string nodeUri)
        {
            // Channels can be requested from several threads at once, for example from the workers
            // started by channelTask, so the lock lets only one of them use the factory at a time.
            // Returning inside the lock still releases it, and the EndpointAddress constructor
            // throws if nodeUri is not a valid URI.
            lock (Program.RunClient.SharedChannelFactory)
            {
                return Program.RunClient.SharedChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }

        /// <summary>
        /// Passes ChannelResolver in as the means of turning a URI into a channel, so any channel
        /// opened for this check comes from the shared factory through channel().
        /// </summary>
        public static MaybeWithException.MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(string nodeUri, FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            return MaybeWithException.predicateWithExc<T, FastFunc<string, IService1>>(nodeUri, channelT, new Program.RunClient.ChannelResolver());
        }

        /// <summary>
        /// Adapts channelTask to the curried shape of a URI followed by a channel function, so it
        /// can be passed wherever channelT is expected.
        /// </summary>
        [Serializable]
        internal class ChannelTaskInvoker : Microsoft.FSharp.Core.OptimizedClosures.FastFunc2<string, FastFunc<string, IService1>, Unit>
        {
            public ChannelTaskInvoker()
            {
            }

            public override Unit Invoke(string d, FastFunc<string, IService1> e)
            {
                Program.RunClient.channelTask(d, e);
                // Returns null, which stands for F# unit.
                return null;
            }
        }

        [Serializable]
        internal class NodeTryFind : FastFunc<List<string>, MaybeWithException.MaybeWithExc.OptionWithExc<string>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodeTryFind(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }

            /// <summary>
            /// Runs the MaybeWithExc search over this node's replica URIs, in list order, and
            /// returns its result as the node's result in allWcf.
            /// </summary>
            public override MaybeWithException.MaybeWithExc.OptionWithExc<string> Invoke(List<string> nodeReplicationList)
            {
                return MaybeWithException.MaybeWithExc.tryfindWithExc<string, object>(new Program.RunClient.LoggingNodePredicateSecond(channelT), nodeReplicationList);
            }
        }

        [Serializable]
        internal class LoggingNodePredicateSecond : FastFunc<string, MaybeWithException.MaybeWithExc.BoolWithExcept<object>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public LoggingNodePredicateSecond(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }

            public override MaybeWithException.MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
            {
                // Prints the id of the thread that runs this check, which shows whether checks for
                // different nodes run on different threads.
                Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("ThreadId inside async: %A")).Invoke(Thread.CurrentThread.ManagedThreadId.ToString());
                return Program.RunClient.predicateWithExc<object>(nodeUri, this.channelT);
            }
        }

        /// <summary>
        /// The body of the delayed sequence in allWcfFor; it maps each node's list to an async
        /// workflow.
        /// </summary>
        [Serializable]
        internal class NodeAsyncsFactory : FastFunc<Unit, System.Collections.Generic.IEnumerable<Async<Unit>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodeAsyncsFactory(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }

            /// <summary>
            /// The unit argument carries nothing; it only delays the work until the sequence is
            /// enumerated.
            /// </summary>
            public override System.Collections.Generic.IEnumerable<Async<Unit>> Invoke(Unit dummy)
            {
                return Seq.map<List<string>, Async<Unit>>(new Program.RunClient.NodeReplicationAsync(this.channelT), Program.ConfigClient.nodeAddress);
            }
        }

        [Serializable]
        internal class NodeReplicationAsync : FastFunc<List<string>, Async<Unit>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodeReplicationAsync(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }

            public override Async<Unit> Invoke(List<string> nodeReplicationList)
            {
                // Delay wraps the body so that the replica search runs each time the workflow is
                // started, not while the list is being built.
                AsyncBuilder builder = Pervasives.@async;
                return builder.Delay<Unit>(new Program.RunClient.NodeReplicationWorkflow(this.channelT, nodeReplicationList, builder));
            }
        }

        [Serializable]
        internal class NodeReplicationWorkflow : FastFunc<Unit, Async<Unit>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public List<string> nodeReplicationList;

            public AsyncBuilder builder;

            public NodeReplicationWorkflow(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT, List<string> nodeReplicationList, AsyncBuilder builder)
            {
                this.channelT = channelT;
                this.nodeReplicationList = nodeReplicationList;
                this.builder = builder;
            }

            public override Async<Unit> Invoke(Unit dummy)
            {
                // The search runs synchronously inside the workflow, and its result is discarded;
                // only its side effects, such as the printed thread ids, remain.
                MaybeWithException.MaybeWithExc.tryfindWithExc<string, object>(new Program.RunClient.LoggingNodePredicate(this.channelT), this.nodeReplicationList);
                // Zero gives a workflow that completes with unit once the search above has
                // returned.
                return this.builder.Zero();
            }
        }

        /// <summary>
        /// Does the same as LoggingNodePredicateSecond; this copy serves the workflows built by
        /// allWcfFor.
        /// </summary>
        [Serializable]
        internal class LoggingNodePredicate : FastFunc<string, MaybeWithException.MaybeWithExc.BoolWithExcept<object>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public LoggingNodePredicate(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }

            public override MaybeWithException.MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
            {
                Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("ThreadId inside async: %A")).Invoke(Thread.CurrentThread.ManagedThreadId.ToString());
                return Program.RunClient.predicateWithExc<object>(nodeUri, this.channelT);
            }
        }

        /// <summary>
        /// Lets an F# function be attached to a BackgroundWorker's DoWork event. Handlers added or
        /// removed here change the event of the worker passed in.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class DoWorkEventSource : IEvent<System.ComponentModel.DoWorkEventHandler, System.ComponentModel.DoWorkEventArgs>
        {
            public System.ComponentModel.BackgroundWorker eventTarget;

            public DoWorkEventSource(System.ComponentModel.BackgroundWorker eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public void AddHandler(System.ComponentModel.DoWorkEventHandler d)
            {
                this.eventTarget.DoWork += d;
            }

            public void RemoveHandler(System.ComponentModel.DoWorkEventHandler d)
            {
                this.eventTarget.DoWork -= d;
            }

            public void Add(FastFunc<System.ComponentModel.DoWorkEventArgs, Unit> d)
            {
                // The F# function is wrapped in a forwarder so it fits the (sender, args)
                // signature of DoWorkEventHandler. A handler added this way can't later be removed
                // through RemoveHandler, because no reference to the new delegate is kept.
                this.eventTarget.DoWork += new System.ComponentModel.DoWorkEventHandler(new Program.RunClient.DoWorkEventForwarder(d).Invoke);
            }
        }

        /// <summary>
        /// The DoWork body that channelTask attaches: it waits, opens a fresh channel to nodeUri
        /// and calls MyOperation1 once.
        /// </summary>
        [Serializable]
        internal class DelayedSendClosure : FastFunc<System.ComponentModel.DoWorkEventArgs, Unit>
        {
            public string nodeUri;

            public FastFunc<string, IService1> channel;

            public DelayedSendClosure(string nodeUri, FastFunc<string, IService1> channel)
            {
                this.nodeUri = nodeUri;
                this.channel = channel;
            }

            public override Unit Invoke(System.ComponentModel.DoWorkEventArgs args)
            {
                // Blocks this worker's thread-pool thread for 5000 ms, that is five seconds,
                // before anything is sent.
                System.Threading.Thread.Sleep(5000);
                FastFunc<string, Unit> printfn = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Opened results and threadId: %A"));
                // A new channel is requested here, on the worker thread. The message names the
                // node URI and this worker's thread id, so each reply shows which node and thread
                // it came from.
                string res = this.channel.Invoke(this.nodeUri).MyOperation1("Test from " + this.nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
                return printfn.Invoke(res);
            }
        }

        /// <summary>
        /// Turns an F# function taking DoWorkEventArgs into a method with the event-handler
        /// signature, dropping the sender.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class DoWorkEventForwarder
        {
            public FastFunc<System.ComponentModel.DoWorkEventArgs, Unit> eventDelegate;

            public DoWorkEventForwarder(FastFunc<System.ComponentModel.DoWorkEventArgs, Unit> eventDelegate)
            {
                this.eventDelegate = eventDelegate;
            }

            internal void Invoke(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                this.eventDelegate.Invoke(e);
            }
        }

        /// <summary>
        /// Makes channel() usable as an F# function value for MaybeWithException.predicateWithExc.
        /// </summary>
        [Serializable]
        internal class ChannelResolver : FastFunc<string, IService1>
        {
            public ChannelResolver()
            {
            }

            public override IService1 Invoke(string d)
            {
                return Program.RunClient.channel(d);
            }
        }
    }

    /// <summary>
    /// Exposes the configuration values and derives per-node groups of setting keys and their
    /// values. All the plain values come from AppConfig.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ConfigClient
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        public static NameValueCollection ConfigSettings
        {
            get
            {
                return AppConfig.AppSettings;
            }
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string myNetBinding
        {
            get
            {
                return AppConfig.NetBindingName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string fileSerPath
        {
            get
            {
                return AppConfig.FileSerPath;
            }
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string fileName
        {
            get
            {
                return AppConfig.FileName;
            }
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string connStr
        {
            get
            {
                return AppConfig.ConnStr;
            }
        }

        /// <summary>
        /// The highest node number; NodeAddressSeq walks nodes 1 to this value, so 0 or less gives
        /// no nodes.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static int numberOfNodes
        {
            get
            {
                return AppConfig.NodeCount;
            }
        }

        [CompilationMapping(SourceConstructFlags.Value)]
        public static string[] AllKeys
        {
            get
            {
                return AppConfig.ConfigKeys;
            }
        }

        /// <summary>
        /// A key belongs to node i when it starts with "node" + i and no digit follows, so for i = 1
        /// the key "node1a" matches and "node10a" does not.
        /// </summary>
        public static bool predicate<T>(T x, int i)
        {
            // The match is case-sensitive and anchored at the start of the key, so "Node1a" and
            // "xnode1" do not match. The bare key "node1" matches, because nothing follows the
            // number.
            return System.Text.RegularExpressions.Regex.IsMatch(x.ToString(), "^node" + Convert.ToString(i) + "(?![0-9])");
        }

        /// <summary>
        /// Scans every setting key and keeps the matches in the collection's own key order.
        /// </summary>
        public static string[] FindNodeKeys(int i)
        {
            return Array.FindAll<string>(ConfigClient.ConfigSettings.AllKeys, new Predicate<string>(new Program.ConfigClient.NodeKeyMatcher(i).Invoke));
        }

        /// <summary>
        /// Rebuilds the array from findKeys as an F# list, in the same order. An empty array gives
        /// an empty list because the index range 1..0 has no elements.
        /// </summary>
        public static List<string> arrToList(FastFunc<int, string[]> findKeys, int i)
        {
            return Seq.to_list<string>(Seq.delay<string>(new Program.ConfigClient.NodeKeySeq(findKeys, i)));
        }

        /// <summary>
        /// Maps each key for node i to its setting value. Example: keys "node2a" and "node2b" give
        /// a two-element list holding their values, in key order.
        /// </summary>
        public static List<string> NodeAddressesFor(int i)
        {
            return ListModule.map<string, string>(new Program.ConfigClient.LookupSetting(), Program.ConfigClient.arrToList(new Program.ConfigClient.NodeKeysFor(), i));
        }

        /// <summary>
        /// The per-node address lists used by allWcf and allWcfFor, read from AppConfig on each
        /// access.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        public static List<List<string>> nodeAddress
        {
            get
            {
                return AppConfig.NodeAddresses;
            }
        }

        /// <summary>
        /// The body of a delayed sequence that builds one address list per node number.
        /// </summary>
        [Serializable]
        internal class NodeAddressSeq : FastFunc<Unit, System.Collections.Generic.IEnumerable<List<string>>>
        {
            public NodeAddressSeq()
            {
            }

            public override System.Collections.Generic.IEnumerable<List<string>> Invoke(Unit dummy)
            {
                // RangeInt32(1, 1, n) counts from 1 to n in steps of 1. For numberOfNodes = 3 it
                // yields NodeAddressesFor(1), then (2), then (3).
                return Seq.map<int, List<string>>(new Program.ConfigClient.NodeAddressFor(), Operators.OptimizedRanges.RangeInt32(1, 1, Program.ConfigClient.numberOfNodes));
            }
        }

        [Serializable]
        internal class NodeAddressFor : FastFunc<int, List<string>>
        {
            public NodeAddressFor()
            {
            }

            public override List<string> Invoke(int i)
            {
                return Program.ConfigClient.NodeAddressesFor(i);
            }
        }

        /// <summary>
        /// Adapts FindNodeKeys to an F# function so arrToList can take it as an argument.
        /// </summary>
        [Serializable]
        internal class NodeKeysFor : FastFunc<int, string[]>
        {
            public NodeKeysFor()
            {
            }

            public override string[] Invoke(int d)
            {
                return Program.ConfigClient.FindNodeKeys(d);
            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class NodeKeyMatcher
        {
            public int NodeIndex;

            public NodeKeyMatcher(int i)
            {
                this.NodeIndex = i;
            }

            /// <summary>
            /// Used as the Predicate&lt;string&gt; for Array.FindAll, with the node number captured
            /// at construction.
            /// </summary>
            internal bool Invoke(string obj)
            {
                return Program.ConfigClient.predicate<string>(obj, this.NodeIndex);
            }
        }

        [Serializable]
        internal class LookupSetting : FastFunc<string, string>
        {
            public LookupSetting()
            {
            }

            public override string Invoke(string x)
            {
                // The indexer returns the value stored under the key. The keys come from AllKeys,
                // so each one exists in the collection.
                return ConfigClient.ConfigSettings[x];
            }
        }

        /// <summary>
        /// Does the same as NodeKeysFor: it calls FindNodeKeys with its argument.
        /// </summary>
        [Serializable]
        internal class NodeKeysForAlt : FastFunc<int, string[]>
        {
            public NodeKeysForAlt()
            {
            }

            public override string[] Invoke(int d)
            {
                return Program.ConfigClient.FindNodeKeys(d);
            }
        }

        [Serializable]
        internal class NodeKeySeq : FastFunc<Unit, System.Collections.Generic.IEnumerable<string>>
        {
            public FastFunc<int, string[]> findKeys;
            public int i;

            public NodeKeySeq(FastFunc<int, string[]> findKeys, int i)
            {
                this.findKeys = findKeys;
                this.i = i;
            }

            public override System.Collections.Generic.IEnumerable<string> Invoke(Unit dummy)
            {
                // findKeys(i) is called once here to fix the length, then again inside NodeKeyAt
                // for each index. For three keys the whole key scan runs four times, and the list
                // is correct only if every scan returns the same array.
                return Seq.map<int, string>(new Program.ConfigClient.NodeKeyAt(findKeys, i), Operators.OptimizedRanges.RangeInt32(1, 1, findKeys.Invoke(i).Length));
            }
        }

        /// <summary>
        /// Picks the j-th key for node i, counting from 1.
        /// </summary>
        [Serializable]
        internal class NodeKeyAt : FastFunc<int, string>
        {
            public FastFunc<int, string[]> findKeys;
            public int i;

            public NodeKeyAt(FastFunc<int, string[]> findKeys, int i)
            {
                this.findKeys = findKeys;
                this.i = i;
            }

            public override string Invoke(int j)
            {
                // Converts the 1-based index from the range into the array's 0-based index: j = 1
                // reads element 0.
                return this.findKeys.Invoke(this.i)[j - 1];
            }
        }
    }
}
