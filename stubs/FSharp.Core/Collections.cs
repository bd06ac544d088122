// Stand-in for the old F# 1.9 core library (FSharp.Core), namespace Microsoft.FSharp.Collections:
// the immutable list and the Seq, Array and List functions that ClientApp's sources call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Microsoft.FSharp.Collections
{
    /// <summary>An immutable singly linked list: _Cons of a head and a tail, or _Empty.</summary>
    [Serializable]
    public abstract class List<T> : IEnumerable<T>
    {
        /// <summary>
        /// No Equals or GetHashCode is overridden, so two lists holding the same items are unequal
        /// in this stub, while F# lists compare item by item.
        /// </summary>
        private static readonly List<T> empty = new _Empty();

        public static List<T> Empty
        {
            get { return empty; }
        }

        public static List<T> Cons(T head, List<T> tail)
        {
            return new _Cons(head, tail);
        }

        public T Head
        {
            get
            {
                if (this is _Cons cons) return cons.__Head;
                throw new InvalidOperationException("The input list was empty.");
            }
        }

        public int Length
        {
            get { return this.Count(); }
        }

        public T this[int index]
        {
            get
            {
                if (index >= 0)
                    foreach (T item in this)
                        if (index-- == 0) return item;
                throw new ArgumentException("The index is outside the list.", nameof(index));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> list = this;
            while (list is _Cons cons)
            {
                yield return cons.__Head;
                list = cons.__Tail;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The list as F# prints it: [a; b].</summary>
        public override string ToString()
        {
            return "[" + string.Join("; ", this.Select(item => Pervasives.Show(item))) + "]";
        }

        [Serializable]
        public sealed class _Cons : List<T>
        {
            public readonly T __Head;
            public readonly List<T> __Tail;

            public _Cons(T head, List<T> tail)
            {
                __Head = head;
                __Tail = tail;
            }
        }

        [Serializable]
        public sealed class _Empty : List<T>
        {
        }
    }

    public static class Seq
    {
        /// <summary>A sequence that calls the generator anew each time it is enumerated.</summary>
        public static IEnumerable<T> delay<T>(FastFunc<Unit, IEnumerable<T>> generator)
        {
            foreach (T item in generator.Invoke(null))
                yield return item;
        }

        public static IEnumerable<U> map<T, U>(FastFunc<T, U> mapping, IEnumerable<T> source)
        {
            return source.Select(mapping.Invoke);
        }

        public static List<T> to_list<T>(IEnumerable<T> source)
        {
            List<T> list = List<T>.Empty;
            foreach (T item in source.Reverse())
                list = List<T>.Cons(item, list);
            return list;
        }

        public static T[] to_array<T>(IEnumerable<T> source)
        {
            return source.ToArray();
        }
    }

    public static class ArrayModule
    {
        public static U[] map<T, U>(FastFunc<T, U> mapping, T[] array)
        {
            return Array.ConvertAll(array, mapping.Invoke);
        }

        public static State fold_left<State, T>(FastFunc<State, FastFunc<T, State>> folder, State state, T[] array)
        {
            foreach (T item in array)
                state = folder.Invoke(state).Invoke(item);
            return state;
        }

        public static T[] append<T>(T[] array1, T[] array2)
        {
            return array1.Concat(array2).ToArray();
        }

        public static Option<T> tryfind<T>(FastFunc<T, bool> predicate, T[] array)
        {
            foreach (T item in array)
                if (predicate.Invoke(item)) return new Option<T>(item);
            return null;
        }
    }

    public static class ListModule
    {
        public static List<U> map<T, U>(FastFunc<T, U> mapping, List<T> list)
        {
            return Seq.to_list(Seq.map(mapping, list));
        }

        public static void iter<T>(FastFunc<T, Unit> action, List<T> list)
        {
            foreach (T item in list)
                action.Invoke(item);
        }
    }
}
