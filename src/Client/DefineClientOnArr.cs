/*
 * Builds one delayed asynchronous job per replica group of node addresses, for any service call
 * the caller supplies. allWcfArr maps ConfigClient.ArrOfnodeAddress through ChannelTaskMapper.
 * Each job, when run, searches its group through NodeUriPredicate, which pairs an address with
 * ChannelFactoryFunc. It then hands that pair to the caller's channelTask through
 * OpenWithExc.continueWith, and ExtractTransform turns the outcome into a Choice of result or
 * exception. Every channel is created from ClientProgram.ServiceFactory while holding a lock on
 * it.
 */
using System;
using System.ServiceModel;

using static Configuration;
using static TryOpenNode;
using WcfServiceLibraryVFP;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;

using ClientApp;

namespace Client
{
    public static partial class DefineClientOnArr
    { 
        // The client channel factory
        public static ChannelFactory<IService1> ServiceChannelFactory
        {
            get
            {
                // The lock in channel is taken on whatever this returns, so it serializes channel
                // creation only while ClientProgram.ServiceFactory keeps returning the same
                // instance.
                return ClientProgram.ServiceFactory;
            }
        }

        // list of wcf tasks
        public static Async<Choice<A, System.Exception>>[] allWcfArr<A>
            (FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask)
        {
            // Yields one Async per element of ArrOfnodeAddress, in the same order, and each
            // element is a whole replica group rather than one address. Example: two groups of
            // three addresses give two jobs.
            return ArrayModule.map<string[], Async<Choice<A, System.Exception>>>(
                new ChannelTaskMapper<A>(channelTask),
                ConfigClient.ArrOfnodeAddress);
        }

        // channel to the replica at nodeUri; the factory is locked while it is created
        public static IService1 channel(string nodeUri)
        {
            lock (ServiceChannelFactory)
            {
                return ServiceChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }

        // the replica with its channel function when it is open
        public static OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>> predicateWithExc(string nodeUri)
        {
            return OpenWithExc.predicateWithExc(nodeUri, new Tuple<FastFunc<string, IService1>, string>(new ChannelFactoryFunc(), nodeUri));
        }

        [System.Serializable]
        internal class ChannelTaskMapper<A> : FastFunc<string[], Async<Choice<A, System.Exception>>>
        {
            public FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask;

            public ChannelTaskMapper(FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask)
            {
                this.channelTask = channelTask;
            }

            public override Async<Choice<A, System.Exception>> Invoke(string[] nodeReplicationArr)
            {
                AsyncBuilder builder = Pervasives.@async;
                // Delay defers all work until the Async is started, so building the array in
                // allWcfArr opens no channel and contacts no node.
                return builder.Delay<Choice<A, System.Exception>>(
                    new ChannelTaskDelayed<A>(channelTask, nodeReplicationArr, builder));
            }
        }

        [System.Serializable]
        internal class ChannelTaskDelayed<A> : FastFunc<Unit, Async<Choice<A, System.Exception>>>
        {
            public FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask;
            public string[] nodeReplicationArr;
            public AsyncBuilder builder;

            public ChannelTaskDelayed(FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask, string[] nodeReplicationArr, AsyncBuilder builder)
            {
                this.channelTask = channelTask;
                this.nodeReplicationArr = nodeReplicationArr;
                this.builder = builder;
            }

            public override Async<Choice<A, System.Exception>> Invoke(Unit unit)
            {
                // Runs when the job starts. tryFindInArrWithExc applies NodeUriPredicate to this
                // group's addresses, and continueWith passes the resulting (channel function,
                // address) tuple to channelTask. tryChoiceExc with ExtractTransform converts the
                // opened-node outcome into a Choice, and Return wraps it as the job's result.
                return builder.Return<Choice<A, System.Exception>>(
                    OpenWithExc.tryChoiceExc<OpenWithExc.OpenedRepNodesWithExc<A>, A>(
                        new ExtractTransform<A>(),
                        OpenWithExc.continueWith<Tuple<FastFunc<string, IService1>, string>, A>(
                            channelTask,
                            OpenWithExc.tryFindInArrWithExc<string, Tuple<FastFunc<string, IService1>, string>>(
                                new NodeUriPredicate(), nodeReplicationArr))));
            }
        }

        [System.Serializable]
        internal class NodeUriPredicate : FastFunc<string, OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>>>
        {
            public NodeUriPredicate()
            {
            }

            public override OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>> Invoke(string nodeUri)
            {
                // Adapts predicateWithExc to an F# function value so that tryFindInArrWithExc can
                // apply it to each address it is given.
                return DefineClientOnArr.predicateWithExc(nodeUri);
            }
        }

        [System.Serializable]
        internal class ExtractTransform<A> : FastFunc<OpenWithExc.OpenedRepNodesWithExc<A>, A>
        {
            public ExtractTransform()
            {
            }

            public override A Invoke(OpenWithExc.OpenedRepNodesWithExc<A> opened)
            {
                return OpenWithExc.transformResult<A>(opened);
            }
        }

        [System.Serializable]
        internal class ChannelFactoryFunc : FastFunc<string, IService1>
        {
            public ChannelFactoryFunc()
            {
            }

            public override IService1 Invoke(string nodeUri)
            {
                // Goes into each tuple instead of a ready channel, so a channel is created only
                // when channelTask calls it with the address.
                return DefineClientOnArr.channel(nodeUri);
            }
        }
    }
}
