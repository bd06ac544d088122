/*
 * Turns each array of replica addresses in ConfigClient.ArrOfnodeAddress into a delayed async
 * workflow that yields Choice<A, Exception>. NodeArrayMapper builds one OpenNodesWorkflow per
 * array. When started, that workflow hands the array and NodeUriPredicate to
 * OpenWithExc.tryFindInArrWithExc, passes the outcome through continueWith with the caller's
 * channelTask, and converts it with tryChoiceExc and ResultTransformer. Channels are created by
 * ChannelCreator through channel, which uses the factory held in ClientState, so RunClient must
 * set that factory before any workflow runs.
 */
using System;
using System.ServiceModel;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using WcfServiceLibraryVFP;
using static Configuration;
using static TryOpenNode;
using ClientApp;

public static partial class ClientWithTwoAcc
{
    public static partial class DefineClientOnArr
    {
        /// <summary>
        /// This is read on each call, so it returns whatever ClientState.ClientFactory holds at
        /// that moment.
        /// </summary>
        public static ChannelFactory<IService1> SharedChannelFactory => ClientState.ClientFactory;

        public static Async<Choice<A, Exception>>[] allWcfArr<A>(FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask)
            => ArrayModule.map<string[], Async<Choice<A, Exception>>>(new NodeArrayMapper<A>(channelTask), ConfigClient.ArrOfnodeAddress);

        /// <summary>
        /// A channel to the replica at nodeUri; the factory is locked while it is created.
        /// </summary>
        public static IService1 channel(string nodeUri)
        {
            // The workflows run in parallel and share one factory, so channel creation is
            // serialized by locking on the factory itself.
            lock (SharedChannelFactory)
            {
                return SharedChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }

        /// <summary>
        /// Pairs the uri with a ChannelCreator; channelTask later unpacks this pair to open the
        /// channel and call that node.
        /// </summary>
        public static OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>> predicateWithExc(string nodeUri)
            => OpenWithExc.predicateWithExc(nodeUri, new Tuple<FastFunc<string, IService1>, string>(new ChannelCreator(), nodeUri));

        [Serializable]
        internal class NodeArrayMapper<A> : FastFunc<string[], Async<Choice<A, Exception>>>
        {
            private readonly FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask;

            public NodeArrayMapper(FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask)
            {
                this.channelTask = channelTask;
            }

            public override Async<Choice<A, Exception>> Invoke(string[] nodeReplicationArr)
            {
                // Delay wraps the body, so nothing runs until the workflow is started.
                AsyncBuilder builder = Pervasives.@async;
                return builder.Delay<Choice<A, Exception>>(new OpenNodesWorkflow<A>(channelTask, nodeReplicationArr, builder));
            }
        }

        [Serializable]
        internal class OpenNodesWorkflow<A> : FastFunc<Unit, Async<Choice<A, Exception>>>
        {
            private readonly FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask;
            private readonly string[] nodeReplicationArr;
            private readonly AsyncBuilder builder;

            public OpenNodesWorkflow(FastFunc<Tuple<FastFunc<string, IService1>, string>, A> channelTask, string[] nodeReplicationArr, AsyncBuilder builder)
            {
                this.channelTask = channelTask;
                this.nodeReplicationArr = nodeReplicationArr;
                this.builder = builder;
            }

            public override Async<Choice<A, Exception>> Invoke(Unit delay)
            {
                // The whole open-and-call chain runs synchronously inside the delayed body, and
                // Return wraps its final Choice.
                return builder.Return<Choice<A, Exception>>(OpenWithExc.tryChoiceExc<OpenWithExc.OpenedRepNodesWithExc<A>, A>(new ResultTransformer<A>(),
                                OpenWithExc.continueWith<Tuple<FastFunc<string, IService1>, string>, A>(channelTask,
                                    OpenWithExc.tryFindInArrWithExc<string, Tuple<FastFunc<string, IService1>, string>>(new NodeUriPredicate(), nodeReplicationArr))));
            }
        }

        [Serializable]
        internal class NodeUriPredicate : FastFunc<string, OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>>>
        {
            public override OpenWithExc.OpenedRepNodesWithExc<Tuple<FastFunc<string, IService1>, string>> Invoke(string nodeUri)
            {
                return predicateWithExc(nodeUri);
            }
        }

        [Serializable]
        internal class ResultTransformer<A> : FastFunc<OpenWithExc.OpenedRepNodesWithExc<A>, A>
        {
            public override A Invoke(OpenWithExc.OpenedRepNodesWithExc<A> d)
            {
                return OpenWithExc.transformResult<A>(d);
            }
        }

        [Serializable]
        internal class ChannelCreator : FastFunc<string, IService1>
        {
            public override IService1 Invoke(string d)
            {
                // Routes through channel so that every creation takes the factory lock.
                return channel(d);
            }
        }
    }
}
