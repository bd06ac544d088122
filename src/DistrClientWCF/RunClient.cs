/*
 * Sends a test message to one node's WCF service with MyOperation1, either on a BackgroundWorker
 * or on the caller's thread. channelTaskWorker creates a worker and attaches a DoWork handler
 * through SyncDoWorkEvent and SyncDoWorkHandlerAdapter, which turn an F# function into a
 * DoWorkEventHandler, then starts the worker. The handler opens a channel with the supplied maker,
 * sends a message naming the node and the current managed thread, and prints the reply with
 * printfn. channelTask makes the same service call synchronously on the caller's thread.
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

namespace DistrClientWCF
{
    public static class RunClient
    {
        public static void channelTaskWorker(string nodeUri, FastFunc<string, IService1> channel)
        {
            BackgroundWorker arrWorker = new BackgroundWorker();
            // This channel is opened on the calling thread; the DoWork handler opens its own
            // channel through the same maker.
            IService1 arrChannel = channel.Invoke(nodeUri);
            new SyncDoWorkEvent(arrWorker).Add(new SyncDoWorkClosure(nodeUri, channel));
            // RunWorkerAsync runs DoWork on a thread-pool thread and returns at once, so this
            // method does not wait for the reply.
            arrWorker.RunWorkerAsync();
        }
        public static void channelTask(string nodeUri, FastFunc<string, IService1> channel)
        {
            FastFunc<Object, Unit> printer = Pervasives.printfn<FastFunc<Object, Unit>>(new Format<FastFunc<Object, Unit>, TextWriter, Unit, Unit, Object>("Opened results and threadId: %A"));
            FastFunc<Object, Unit> hop1 = new PrintResultClosure(printer);
            // For nodeUri "n1" on managed thread 5, the message is "Test from n1  5", with two
            // spaces before the thread id.
            channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
        }

        [Serializable()]
        internal class PrintResultClosure : FastFunc<Object, Unit>
        {
            public FastFunc<Object, Unit> innerFunc;

            public PrintResultClosure(FastFunc<Object, Unit> innerFunc)
            {
                this.innerFunc = innerFunc;
            }
            public override Unit Invoke(Object value)
            {
                return innerFunc.Invoke(value);
            }
        }

        [Serializable()]
        internal class SyncDoWorkClosure : FastFunc<DoWorkEventArgs, Unit>
        {
            public string nodeUri;
            public FastFunc<string, IService1> channel;

            public SyncDoWorkClosure(string nodeUri, FastFunc<string, IService1> channel)
            {
                this.nodeUri = nodeUri;
                this.channel = channel;
            }
            /// <summary>
            /// Runs on the worker's thread, so the id in the message is that thread's. An exception
            /// from the call is caught by BackgroundWorker and passed to RunWorkerCompleted, which
            /// channelTaskWorker does not handle.
            /// </summary>
            public override Unit Invoke(DoWorkEventArgs args)
            {
                DoWorkEventArgs e = args;
                FastFunc<string, Unit> printer = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Opened results and threadId: %A"));
                string chF = channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
                return printer.Invoke(chF);
            }
        }

        [Serializable()]
        internal sealed class SyncDoWorkEvent : IEvent<DoWorkEventHandler, DoWorkEventArgs>
        {
            public BackgroundWorker eventTarget;

            public SyncDoWorkEvent(BackgroundWorker eventTarget)
            {
                this.eventTarget = eventTarget;
            }
            /// <summary>
            /// Attaches the handler to the worker's DoWork event directly.
            /// </summary>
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
                // A new adapter delegate is made on each call and no reference to it is kept, so
                // RemoveHandler cannot detach a handler added here.
                eventTarget.DoWork += new DoWorkEventHandler(new SyncDoWorkHandlerAdapter(d).Invoke);
            }
        }

        [Serializable()]
        internal sealed class SyncDoWorkHandlerAdapter
        {
            public FastFunc<DoWorkEventArgs, Unit> eventDelegate;

            public SyncDoWorkHandlerAdapter(FastFunc<DoWorkEventArgs, Unit> eventDelegate)
            {
                this.eventDelegate = eventDelegate;
            }
            internal void Invoke(object sender, DoWorkEventArgs e)
            {
                // Drops the sender and passes only the event arguments to the F# function.
                eventDelegate.Invoke(e);
            }
        }
    }
}
