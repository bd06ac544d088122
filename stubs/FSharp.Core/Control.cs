// Stand-in for the old F# 1.9 core library (FSharp.Core), namespace Microsoft.FSharp.Control:
// asynchronous computations, their builder and the event interface that ClientApp's sources call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Microsoft.FSharp.Control
{
    /// <summary>A computation that gives a T when it is run.</summary>
    public sealed class Async<T>
    {
        internal readonly Func<T> Body;

        internal Async(Func<T> body)
        {
            Body = body;
        }
    }

    public sealed class AsyncBuilder
    {
        public Async<T> Delay<T>(FastFunc<Unit, Async<T>> generator)
        {
            return new Async<T>(() => generator.Invoke(null).Body());
        }

        public Async<T> Return<T>(T value)
        {
            return new Async<T>(() => value);
        }

        public Async<Unit> Zero()
        {
            return new Async<Unit>(() => null);
        }
    }

    public static class Async
    {
        /// <summary>
        /// Runs the computation and blocks until it ends, at most timeout milliseconds when one is
        /// given; an exception of the computation is rethrown here.
        /// </summary>
        public static T Run<T>(Async<T> computation, Option<int> timeout, Option<bool> exitContext)
        {
            if (timeout == null) return computation.Body();
            Task<T> task = Task.Run(computation.Body);
            if (!Await(new Task[] { task }, timeout.Value)) throw new TimeoutException();
            return task.Result;
        }

        /// <summary>
        /// Runs the computations at the same time; the results keep their order. Each gets a thread
        /// of its own, since a child that blocks on a call would otherwise hold a pool thread that
        /// the call's own I/O needs (Mono's pool grows slowly).
        /// </summary>
        public static Async<T[]> Parallel<T>(IEnumerable<Async<T>> computations)
        {
            return new Async<T[]>(() =>
            {
                Task<T>[] tasks = computations.Select(computation => Task.Factory.StartNew(computation.Body, TaskCreationOptions.LongRunning)).ToArray();
                Await(tasks, -1);
                return tasks.Select(task => task.Result).ToArray();
            });
        }

        private static bool Await(Task[] tasks, int millisecondsTimeout)
        {
            try
            {
                return Task.WaitAll(tasks, millisecondsTimeout);
            }
            catch (AggregateException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerExceptions[0]).Throw();
                throw;
            }
        }
    }

    /// <summary>An event that takes handlers of the delegate type TDel, or F# functions of its arguments.</summary>
    public interface IEvent<TDel, TArgs>
    {
        void AddHandler(TDel handler);
        void RemoveHandler(TDel handler);
        void Add(FastFunc<TArgs, Unit> callback);
    }
}
