/*
 * Array-path counterpart of the single-node calls: it sends MyOperation1 test messages to one node
 * on a BackgroundWorker or on the caller's thread. channelTaskWorker attaches a DoWork handler
 * through WorkerDoWorkEvent and WorkerDoWorkHandlerAdapter and starts the worker. The handler
 * opens a channel, sends a message naming the node and the worker's thread, and prints the reply.
 * channelTask does the same synchronously and prints the reply under an "arr" label.
 * ChannelTaskClosure exposes channelTask as a curried F# function. NodeResults reads the per-node
 * results that ClientApp.Startup holds.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.Threading;

using WcfServiceLibraryVFP;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Text;
using static MaybeWithException;

namespace DistrClientWCF
{
    public static class RunClientArr
    {
        public static void channelTaskWorker(string nodeUri, FastFunc<string, IService1> channel)
        {
            BackgroundWorker arrWorker = new BackgroundWorker();
            // Opened on the calling thread; the DoWork handler opens a separate channel with the
            // same maker.
            IService1 arrChannel = channel.Invoke(nodeUri);
            new WorkerDoWorkEvent(arrWorker).Add(new WorkerDoWorkClosure(nodeUri, channel));

            // The worker runs DoWork on a thread-pool thread; this method returns without waiting
            // for the reply.
            arrWorker.RunWorkerAsync();
        }
        public static void channelTask(string nodeUri, FastFunc<string, IService1> channel)
        {

            FastFunc<string, Unit> printer = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Opened results arr and threadId: %A"));

            // For nodeUri "n2" on managed thread 3, the message sent is "Test from n2  3".
            string hop2 = channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
            printer.Invoke(hop2);
        }
        public static MaybeWithExc.OptionWithExc<string>[] NodeResults
        {
            get
            {
                return ClientApp.Startup.ParallelResults;
            }
        }

        [Serializable()]
        internal class ChannelTaskClosure : OptimizedClosures.FastFunc2<string, FastFunc<string, IService1>, Unit>
        {
            public ChannelTaskClosure()
            {
            }
            /// <summary>
            /// Its (node URI, channel maker) argument pair matches the channelT parameter of allWcf
            /// and allWcfArr.
            /// </summary>
            public override Unit Invoke(string nodeUri, FastFunc<string, IService1> channel)
            {
                RunClientArr.channelTask(nodeUri, channel);
                // F# represents the unit value as null, so null is the normal unit result.
                return null;
            }
        }

        [Serializable()]
        internal class WorkerDoWorkClosure : FastFunc<DoWorkEventArgs, Unit>
        {
            public string nodeUri;
            public FastFunc<string, IService1> channel;

            public WorkerDoWorkClosure(string nodeUri, FastFunc<string, IService1> channel)
            {
                this.nodeUri = nodeUri;
                this.channel = channel;
            }
            /// <summary>
            /// Runs on the worker thread. A thrown service error is captured by BackgroundWorker
            /// for RunWorkerCompleted, and channelTaskWorker attaches no handler to that event.
            /// </summary>
            public override Unit Invoke(DoWorkEventArgs args)
            {
                DoWorkEventArgs e = args;
                string chRF = channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
                return Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Opened results and threadId: %A"))
                    .Invoke(chRF);
            }
        }

        [Serializable()]
        internal sealed class WorkerDoWorkEvent : IEvent<DoWorkEventHandler, DoWorkEventArgs>
        {
            public BackgroundWorker eventTarget;

            public WorkerDoWorkEvent(BackgroundWorker eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            public void AddHandler(DoWorkEventHandler d)
            {
                eventTarget.DoWork += d;
            }
            public void RemoveHandler(DoWorkEventHandler d)
            {
                eventTarget.DoWork -= d;
            }
            public void Add(FastFunc<DoWorkEventArgs, Unit> d)
            {
                // Each Add wraps the function in a new adapter delegate and keeps no reference to
                // it, so RemoveHandler cannot detach a handler added this way.
                eventTarget.DoWork += new DoWorkEventHandler(new WorkerDoWorkHandlerAdapter(d).Invoke);
            }
        }

        [Serializable()]
        internal sealed class WorkerDoWorkHandlerAdapter
        {
            public FastFunc<DoWorkEventArgs, Unit> eventDelegate;

            public WorkerDoWorkHandlerAdapter(FastFunc<DoWorkEventArgs, Unit> eventDelegate)
            {
                this.eventDelegate = eventDelegate;
            }
            internal void Invoke(object sender, DoWorkEventArgs e)
            {
                // Forwards only the event arguments; the sender is dropped.
                eventDelegate.Invoke(e);
            }
        }
    }
}
