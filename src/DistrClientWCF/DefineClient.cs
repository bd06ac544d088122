/*
 * Builds one asynchronous job per node, each working through that node's replica addresses with
 * channels from the primary channel factory. allWcf reads ConfigClient.nodeAddress and maps every
 * replica list to an Async made with the F# async builder. The work inside a job runs only when
 * the Async is started. It then calls MaybeWithExc.tryfindWithExc with NodePredicateClosure over
 * the replica URIs. That closure calls predicateWithExc, which passes the caller's channelT along
 * with NodeChannelClosure as the channel maker. The job completes with unit.
 */
using System;
using System.ServiceModel;

using WcfServiceLibraryVFP;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using static MaybeWithException;

namespace DistrClientWCF
{
    public static partial class DefineClient
    {
        public static ChannelFactory<IService1> ChannelFactory
        {
            get
            {
                return ClientApp.Startup.PrimaryChannelFactory;
            }
        }
        /// <summary>
        /// channelT takes a node URI and then a channel maker, the same curried shape as
        /// RunClientArr.ChannelTaskClosure. The list is built eagerly, with one element per inner
        /// list of nodeAddress; an empty nodeAddress gives an empty list.
        /// </summary>
        public static List<Async<Unit>> allWcf(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            return Seq.to_list<Async<Unit>>(Seq.delay<Async<Unit>>(new NodeSeqClosure(channelT)));
        }
        /// <summary>
        /// A channel to the replica at nodeUri; the factory is locked while it is created.
        /// </summary>
        public static IService1 channel(string nodeUri)
        {
            // When several jobs run in parallel, their CreateChannel calls through this method
            // wait on one another. The lock covers creating the channel only, not calls made on it
            // afterwards.
            lock (ChannelFactory)
            {
                return ChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }
        public static MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(string nodeUri, FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            // T is passed through unchanged; NodePredicateClosure uses object.
            return MaybeWithException.predicateWithExc<T, FastFunc<string, IService1>>(nodeUri, channelT, new NodeChannelClosure());
        }

        [Serializable()]
        internal class NodeSeqClosure : FastFunc<Unit, System.Collections.Generic.IEnumerable<Async<Unit>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodeSeqClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override System.Collections.Generic.IEnumerable<Async<Unit>> Invoke(Unit dummy)
            {
                // nodeAddress is read when this delayed sequence runs, which is during allWcf's
                // to_list.
                return Seq.map<List<string>, Async<Unit>>(new NodeAsyncClosure(channelT), ConfigClient.nodeAddress);
            }
        }

        [Serializable()]
        internal class NodeAsyncClosure : FastFunc<List<string>, Async<Unit>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodeAsyncClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override Async<Unit> Invoke(List<string> nodeReplicationList)
            {
                AsyncBuilder builder = Pervasives.@async;
                // Delay wraps NodeAsyncBody, so the replica search and any service calls happen
                // each time the job is started, not when allWcf builds the list.
                return builder.Delay<Unit>(new NodeAsyncBody(channelT, nodeReplicationList, builder));
            }
        }

        [Serializable()]
        internal class NodeAsyncBody : FastFunc<Unit, Async<Unit>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;
            public List<string> nodeReplicationList;
            public AsyncBuilder builder;

            public NodeAsyncBody(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT, List<string> nodeReplicationList, AsyncBuilder builder)
            {
                this.channelT = channelT;
                this.nodeReplicationList = nodeReplicationList;
                this.builder = builder;
            }
            public override Async<Unit> Invoke(Unit dummy)
            {
                // The search walks nodeReplicationList in order, with one predicate call per URI.
                MaybeWithExc.OptionWithExc<string> yy = MaybeWithExc.tryfindWithExc<string, object>(new NodePredicateClosure(channelT), nodeReplicationList);
                // Zero yields unit, so the value held in yy is not part of the job's result.
                return builder.Zero();
            }
        }

        [Serializable()]
        internal class NodePredicateClosure : FastFunc<string, MaybeWithExc.BoolWithExcept<object>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public NodePredicateClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
            {
                return DefineClient.predicateWithExc<object>(nodeUri, channelT);
            }
        }

        [Serializable()]
        internal class NodeChannelClosure : FastFunc<string, IService1>
        {
            public NodeChannelClosure()
            {
            }
            /// <summary>
            /// Each invocation opens a new channel to the given URI through the primary factory's
            /// locked channel method.
            /// </summary>
            public override IService1 Invoke(string d)
            {
                return DefineClient.channel(d);
            }
        }
    }
}
