/*
 * Array-based counterpart of the node jobs: one Async per node, each working through that node's
 * replica addresses with channels from the secondary channel factory. allWcfArr maps every array
 * in ConfigClient.ArrOfnodeAddress to an Async whose work runs only when started. The work calls
 * MaybeWithExc.tryfindArrWithExc with ArrNodePredicateClosure, which reaches predicateWithExc with
 * the caller's channelT and ArrChannelClosure as the channel maker. Unlike the list version, each
 * job calls print_value on the search result and returns it. Awaiting a job therefore yields an
 * OptionWithExc<string> for its node.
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

    public static partial class DefineClientArr
    {
        public static ChannelFactory<IService1> ArrChannelFactory
        {
            get
            {
                return ClientApp.Startup.SecondaryChannelFactory;
            }
        }
        /// <summary>
        /// The list is eager, with one job per replica array, and the jobs keep the order of
        /// ArrOfnodeAddress. An empty outer array gives an empty list; an empty inner array still
        /// yields a job.
        /// </summary>
        public static List<Async<MaybeWithExc.OptionWithExc<string>>> allWcfArr(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            return Seq.to_list<Async<MaybeWithExc.OptionWithExc<string>>>(Seq.delay<Async<MaybeWithExc.OptionWithExc<string>>>(new ArrNodeSeqClosure(channelT)));
        }
        /// <summary>
        /// A channel to the replica at nodeUri; the factory is locked while it is created.
        /// </summary>
        public static IService1 channel(string nodeUri)
        {
            // Serializes channel creation among parallel jobs that share this factory; the lock is
            // held only while the channel is created.
            lock (ArrChannelFactory)
            {
                return ArrChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }
        public static MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(string nodeUri, FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
        {
            // ArrChannelClosure binds channel creation to the secondary factory; T is passed
            // through, and ArrNodePredicateClosure uses object.
            return MaybeWithException.predicateWithExc<T, FastFunc<string, IService1>>(nodeUri, channelT, new ArrChannelClosure());
        }

        [Serializable()]
        internal class ArrNodeSeqClosure : FastFunc<Unit, System.Collections.Generic.IEnumerable<Async<MaybeWithExc.OptionWithExc<string>>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public ArrNodeSeqClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override System.Collections.Generic.IEnumerable<Async<MaybeWithExc.OptionWithExc<string>>> Invoke(Unit dummy)
            {
                // ArrOfnodeAddress is read when the delayed sequence runs, during allWcfArr's
                // to_list.
                return Seq.map<String[], Async<MaybeWithExc.OptionWithExc<string>>>(new ArrNodeAsyncClosure(channelT), ConfigClient.ArrOfnodeAddress);
            }
        }

        [Serializable()]
        internal class ArrNodeAsyncClosure : FastFunc<String[], Async<MaybeWithExc.OptionWithExc<string>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public ArrNodeAsyncClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override Async<MaybeWithExc.OptionWithExc<string>> Invoke(String[] nodeReplicationArr)
            {
                AsyncBuilder builder = Pervasives.@async;
                // The body is deferred, so every start of the job repeats the search over
                // nodeReplicationArr.
                return builder.Delay<MaybeWithExc.OptionWithExc<string>>(new ArrNodeAsyncBody(channelT, nodeReplicationArr, builder));
            }
        }

        [Serializable()]
        internal class ArrNodeAsyncBody : FastFunc<Unit, Async<MaybeWithExc.OptionWithExc<string>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;
            public String[] nodeReplicationArr;
            public AsyncBuilder builder;

            public ArrNodeAsyncBody(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT, String[] nodeReplicationArr, AsyncBuilder builder)
            {
                this.channelT = channelT;
                this.nodeReplicationArr = nodeReplicationArr;
                this.builder = builder;
            }
            public override Async<MaybeWithExc.OptionWithExc<string>> Invoke(Unit dummy)
            {
                // One predicate call per replica URI, taken in array order.
                MaybeWithExc.OptionWithExc<string> yy = MaybeWithExc.tryfindArrWithExc<string, object>(new ArrNodePredicateClosure(channelT), nodeReplicationArr);
                // print_value is given the replica array as well as the result.
                yy.print_value<String[]>(nodeReplicationArr);
                // Return wraps yy, so awaiting the job yields the search result for this node.
                return builder.Return<MaybeWithExc.OptionWithExc<string>>(yy);
            }
        }

        [Serializable()]
        internal class ArrNodePredicateClosure : FastFunc<string, MaybeWithExc.BoolWithExcept<object>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT;

            public ArrNodePredicateClosure(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelT)
            {
                this.channelT = channelT;
            }
            public override MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
            {
                return DefineClientArr.predicateWithExc<object>(nodeUri, channelT);
            }
        }

        [Serializable()]
        internal class ArrChannelClosure : FastFunc<string, IService1>
        {
            public ArrChannelClosure()
            {
            }
            public override IService1 Invoke(string d)
            {
                // Each invocation opens a new channel to the given URI through the secondary
                // factory.
                return DefineClientArr.channel(d);
            }
        }
    }
}
