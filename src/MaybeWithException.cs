/*
 * Searches a sequence of nodes for the first one a predicate accepts, and carries exceptions as
 * values instead of letting them escape. Predicates return a BoolWithExcept, which is either an
 * OpenCase holding a flag or a captured exception. tryfindWithExc (for F# lists) and ArrayFinder
 * (for arrays) walk the items in order and return an OptionWithExc: Some for the first true,
 * ExceptionCase for the first exception, which ends the walk, or the shared None when every item
 * gives false. firstOkReplica runs the list search with NodePredicate inside an async computation.
 * Both union types supply tag-based equality, ordering and depth-limited structural hashing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;

[CompilationMapping(SourceConstructFlags.Module)]
public static class MaybeWithException
{
    /// <summary>
    /// Classifies a node number. Above 5 gives OpenCase(true), exactly 0 gives OpenCase(false), and
    /// anything else throws; that covers 1 through 5 and every negative number. For example, 7
    /// gives true, 0 gives false, and 3 gives the _Except case with a message that names node 3.
    /// </summary>
    public static MaybeWithException.MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(int node) 
    {
        MaybeWithException.MaybeWithExc.BoolWithExcept<T> result;
        try
        {
            if (node > 5)
            {
                result = new MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase(true);
            }
            else if (node == 0)
            {
                result = new MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase(false);
            }
            else
            {
                // The catch in this same method takes this throw, so the error never leaves the
                // method and becomes the returned value instead.
                throw new Exception("Generated error on node " + node.ToString());
            }
        }
        catch (Exception ex)
        {
            // A throw of a non-Exception object from another language arrives as
            // RuntimeWrappedException, and this stores the wrapped object rather than the wrapper.
            Exception except = (ex is RuntimeWrappedException) ? (Exception)((RuntimeWrappedException)ex).WrappedException : ex;
            result = new MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except(except);
        }
        return result;
    }

    /// <summary>
    /// A replica that is not open gives OpenCase(false), so the search goes on to the next one. An
    /// open replica runs channelT on its address and channel and gives OpenCase(true). Anything
    /// thrown comes back as the exception case, unwrapped as above.
    /// </summary>
    public static MaybeWithException.MaybeWithExc.BoolWithExcept<T> predicateWithExc<T, C>(string nodeUri, FastFunc<string, FastFunc<C, Unit>> channelT, C channel)
    {
        try
        {
            // isOpen is called inside the try, so anything it throws also becomes the _Except case
            // rather than escaping to the search loop.
            if (!TryOpenNode.OpenWithExc.isOpen(nodeUri))
            {
                return new MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase(false);
            }
            // channelT is curried: it is applied to the address, and the result is applied to the
            // channel. Its Unit result is discarded, because only reaching the next line without a
            // throw matters.
            channelT.Invoke(nodeUri).Invoke(channel);
            return new MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase(true);
        }
        catch (Exception ex)
        {
            Exception except = (ex is RuntimeWrappedException) ? (Exception)((RuntimeWrappedException)ex).WrappedException : ex;
            return new MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except(except);
        }
    }

    [CompilationMapping(SourceConstructFlags.Value)]
    public static MaybeWithException.MaybeWithExc.OptionWithExc<int> firstOkNode
    {
        // Each read delegates to ClientApp.SearchDefaults.FirstHit, and nothing is cached in this
        // class.
        get { return ClientApp.SearchDefaults.FirstHit; }
    }

    /// <summary>
    /// Runs tryfindWithExc with NodePredicate over replicaNodes and returns the result
    /// synchronously through Async.Run. For example, [0; 9] gives Some 9, while [0; 2; 9] gives
    /// ExceptionCase, because 2 throws and 9 is never tried. An empty list gives None.
    /// </summary>
    public static MaybeWithException.MaybeWithExc.OptionWithExc<int> firstOkReplica(List<int> replicaNodes)
    {
        // The builder is passed into the closure so that it can wrap the search result with
        // Return.
        AsyncBuilder builder = Pervasives.@async;
        // Delay postpones the search until Run starts the computation. The two null arguments
        // leave Run's optional parameters unset, because F# represents None as null.
        return Async.Run<MaybeWithException.MaybeWithExc.OptionWithExc<int>>(
            builder.Delay<MaybeWithException.MaybeWithExc.OptionWithExc<int>>(
                new MaybeWithException.FirstOkReplicaClosure(replicaNodes, builder)), null, null);
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class MaybeWithExc
    {
        /// <summary>
        /// Walks the F# list from its head and calls f at most once per item. It stops at the first
        /// true flag or the first exception, and returns None only after every item gave false. An
        /// empty list returns None without calling f.
        /// </summary>
        public static MaybeWithException.MaybeWithExc.OptionWithExc<T> tryfindWithExc<T, U>(FastFunc<T, MaybeWithException.MaybeWithExc.BoolWithExcept<U>> f, List<T> l)
        {
            while (true)
            {
                // _Empty marks the end of the list, so reaching it means no item was accepted and
                // none failed.
                if (l is List<T>._Empty)
                {
                    break;
                }
                // The tail is read before f runs so that the loop can move forward on a false
                // flag.
                List<T> tail = (l as List<T>._Cons).__Tail;
                T item = (l as List<T>._Cons).__Head;
                MaybeWithException.MaybeWithExc.BoolWithExcept<U> boolWithExcept = f.Invoke(item);
                MaybeWithException.MaybeWithExc.OptionWithExc<T> result;
                // The exception case is tested first, and the first failing item ends the search
                // even if a later item would have passed.
                if (boolWithExcept is MaybeWithException.MaybeWithExc.BoolWithExcept<U>._Except)
                {
                    Exception except = (boolWithExcept as MaybeWithException.MaybeWithExc.BoolWithExcept<U>._Except)._Except1;
                    result = new MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase(except);
                }
                else
                {
                    if ((boolWithExcept as MaybeWithException.MaybeWithExc.BoolWithExcept<U>.OpenCase).Flag)
                    {
                        return new MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some(item);
                    }
                    // The loop replaces l with its tail instead of recursing, so a long list does
                    // not deepen the call stack.
                    l = tail;
                    continue;
                }
                return result;
            }
            // This returns the shared None instance rather than a new object.
            return MaybeWithException.MaybeWithExc.OptionWithExc<T>.get_uniq_None();
        }

        /// <summary>
        /// The array counterpart of tryfindWithExc, with the same three outcomes. It builds an
        /// ArrayFinder over f and arr and starts it at index 0, so the whole array is scanned in
        /// index order.
        /// </summary>
        public static MaybeWithException.MaybeWithExc.OptionWithExc<T> tryfindArrWithExc<T, U>(FastFunc<T, MaybeWithException.MaybeWithExc.BoolWithExcept<U>> f, T[] arr)
        {
            FastFunc<int, MaybeWithException.MaybeWithExc.OptionWithExc<T>> finder = 
              new MaybeWithException.MaybeWithExc.ArrayFinder<T, U>(f, arr);
            return finder.Invoke(0);
        }

        /// <summary>
        /// Result of a predicate with two cases: OpenCase carries the accept flag, and _Except
        /// carries a caught exception. Tag, CompareTo, Equals and the structural hash all branch on
        /// these two cases, numbered 0 and 1.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class BoolWithExcept<T> : IComparable, IStructuralHash
        {
            public const int tag_OC = 0;
            public const int tag_Except = 1;

            [DebuggerNonUserCode]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    // Any instance that is not _Except counts as OpenCase, because only these two
                    // subclasses exist here.
                    return (!(this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)) ? tag_OC : tag_Except;
                }
            }

            [DebuggerNonUserCode]
            public BoolWithExcept()
            {
            }

            [DebuggerNonUserCode]
            public bool IsOpened()
            {
                return this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public bool OpenedValue
            {
                // The cast throws InvalidCastException when this is the _Except case, so callers
                // check IsOpened before reading the flag.
                [DebuggerNonUserCode] get { return ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)this).Flag; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.BoolWithExcept<T> CreateOpened(bool OC1)
            {
                return new MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase(OC1);
            }

            [DebuggerNonUserCode]
            public bool IsExcept()
            {
                return this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public Exception Except1
            {
                // The cast throws InvalidCastException on an OpenCase, so IsExcept is the guard to
                // test first.
                [DebuggerNonUserCode] get { return ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)this)._Except1; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.BoolWithExcept<T> Except(Exception Except1)
            {
                return new MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except(Except1);
            }

            public virtual int CompareTo(object obj)
            {
                return this.CompareTo((MaybeWithException.MaybeWithExc.BoolWithExcept<T>)obj);
            }

            public override int GetHashCode()
            {
                // 18 is the node budget for the structural hash. It is passed by reference so that
                // nested hashing of the exception draws on the same budget.
                int num = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref num);
            }

            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                int hash = 0;
                // This object uses one unit of the budget. If the budget reaches zero, the payload
                // is skipped and only the tag is returned.
                nodesRemaining--;
                int result;
                if (this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)
                {
                    hash = tag_OC;
                    if (nodesRemaining != 0)
                    {
                        bool oc = ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)this).Flag;
                        nodesRemaining--;
                        // Worked example with budget 18: it drops to 17, which is non-zero, and
                        // the tag is 0, so both shifts add 0. OpenCase(true) then hashes to the
                        // constant plus 1, and OpenCase(false) hashes to the constant plus 0.
                        hash = -1640531527 + ((oc ? 1 : 0) + (hash << 6) + (hash >> 2));
                    }
                    result = hash;
                }
                else
                {
                    hash = tag_Except;
                    if (nodesRemaining != 0)
                    {
                        Exception except = ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)this)._Except1;
                        // The exception is hashed by F# generic hashing with the shared budget,
                        // then mixed with tag 1, whose shifts add 64 and 0.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception>(except, ref nodesRemaining) + (hash << 6) + (hash >> 2));
                    }
                    result = hash;
                }
                return result;
            }
            public int CompareTo(MaybeWithException.MaybeWithExc.BoolWithExcept<T> obj)
            {
                int result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        // Both tags are worked out first so that objects of different cases can be
                        // ordered by tag alone.
                        int thisTag = this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except ? tag_Except : tag_OC;
                        int objTag = obj is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except ? tag_Except : tag_OC;
                        if (thisTag == objTag)
                        {
                            if (this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)
                            {
                                bool thisFlag = ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)this).Flag;
                                bool objFlag = ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)obj).Flag;
                                // The flags are compared as 0 and 1, so false sorts before true.
                                if ((thisFlag ? 1 : 0) < (objFlag ? 1 : 0))
                                {
                                    return -1;
                                }
                                if ((thisFlag ? 1 : 0) > (objFlag ? 1 : 0))
                                {
                                    return 1;
                                }
                                return 0;
                            }
                            // When both sides are _Except, the order is decided by F# generic
                            // comparison of the two exceptions.
                            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception>(((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)this)._Except1, ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)obj)._Except1);
                        }
                        // For different cases the result is the difference of the tags. OpenCase
                        // minus _Except is 0 − 1 = −1, so every OpenCase sorts before every
                        // _Except.
                        return thisTag - objTag;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = -1;
                }
                return result;
            }

            public bool Equals(MaybeWithException.MaybeWithExc.BoolWithExcept<T> obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except ? tag_Except : tag_OC;
                        int objTag = obj is MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except ? tag_Except : tag_OC;
                        if (thisTag == objTag)
                        {
                            // With the same tag, two OpenCases are equal when their flags match,
                            // and two _Excepts are equal when F# generic equality holds for their
                            // exceptions.
                            result = this is MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase ? ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)this).Flag == ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>.OpenCase)obj).Flag : LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception>(((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)this)._Except1, ((MaybeWithException.MaybeWithExc.BoolWithExcept<T>._Except)obj)._Except1);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
                return result;
            }

            public sealed override bool Equals(object obj)
            {
                // An argument that is not a BoolWithExcept gives false without calling the typed
                // overload.
                bool result = !LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<MaybeWithException.MaybeWithExc.BoolWithExcept<T>>(obj) ? false : this.Equals(LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<MaybeWithException.MaybeWithExc.BoolWithExcept<T>>(obj));
                return result;
            }

            [Serializable]
            public class OpenCase : BoolWithExcept<T>
            {
                /// <summary>
                /// True means the predicate accepted the item, and false means the search moves on
                /// to the next one.
                /// </summary>
                public readonly bool Flag;
                [DebuggerNonUserCode]
                public OpenCase(bool flag)
                {
                    this.Flag = flag;
                }
            }

            [Serializable]
            public class _Except : BoolWithExcept<T>
            {
                /// <summary>
                /// The captured exception, after any RuntimeWrappedException has been replaced by
                /// its inner object in the predicates above.
                /// </summary>
                public readonly Exception _Except1;
                [DebuggerNonUserCode]
                public _Except(Exception Except1) : base()
                {
                    this._Except1 = Except1;
                }
            }
        }

        /// <summary>
        /// A function from a start index to a search result. It holds the predicate and the array,
        /// and Invoke scans from the given index to the end with the same outcomes as
        /// tryfindWithExc.
        /// </summary>
        [Serializable]
        internal class ArrayFinder<T, U> : FastFunc<int, MaybeWithException.MaybeWithExc.OptionWithExc<T>>
        {
            public FastFunc<T, MaybeWithException.MaybeWithExc.BoolWithExcept<U>> Predicate;

            public T[] arr;

            public ArrayFinder(FastFunc<T, MaybeWithException.MaybeWithExc.BoolWithExcept<U>> f, T[] arr)
            {
                this.Predicate = f;
                this.arr = arr;
            }

            public override MaybeWithException.MaybeWithExc.OptionWithExc<T> Invoke(int i)
            {
                while (true)
                {
                    // An index at or past the end gives None. An empty array, or a start index at
                    // or past Length, therefore returns None without calling the predicate.
                    if (i >= this.arr.Length)
                    {
                        break;
                    }
                    // The predicate is called once per element, in increasing index order.
                    MaybeWithException.MaybeWithExc.BoolWithExcept<U> boolWithExcept = this.Predicate.Invoke(this.arr[i]);
                    MaybeWithException.MaybeWithExc.OptionWithExc<T> result;
                    // The first exception ends the scan, and later elements are never examined.
                    if (boolWithExcept is MaybeWithException.MaybeWithExc.BoolWithExcept<U>._Except)
                    {
                        Exception except = (boolWithExcept as MaybeWithException.MaybeWithExc.BoolWithExcept<U>._Except)._Except1;
                        result = new MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase(except);
                    }
                    else
                    {
                        if ((boolWithExcept as MaybeWithException.MaybeWithExc.BoolWithExcept<U>.OpenCase).Flag)
                        {
                            // Returns the element itself, not its index. For example, with the
                            // node rules of predicateWithExc, {0, 8} gives false at index 0 and
                            // then Some 8 at index 1. {0, 3, 8} stops at index 1 with
                            // ExceptionCase.
                            return new MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some(this.arr[i]);
                        }
                        i++;
                        continue;
                    }
                    return result;
                }
                return MaybeWithException.MaybeWithExc.OptionWithExc<T>.get_uniq_None();
            }
        }

        /// <summary>
        /// Result of a search with three cases: Some with the found item (tag 0), None (tag 1) and
        /// ExceptionCase with the exception that stopped the search (tag 2). Comparison and hashing
        /// rely on these tag numbers.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class OptionWithExc<T> : IComparable, IStructuralHash
        {
            /// <summary>
            /// A single _None instance for each T, which get_uniq_None and the None property both
            /// return.
            /// </summary>
            internal static readonly MaybeWithException.MaybeWithExc.OptionWithExc<T> None_uniq = new MaybeWithException.MaybeWithExc.OptionWithExc<T>._None();
            public const int tag_Some = 0;
            public const int tag_None = 1;
            public const int tag_Exc = 2;

            [DebuggerNonUserCode]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    // Matches the tag constants: ExceptionCase is 2, _None is 1, and anything else
                    // is Some with 0.
                    return (this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase) ? tag_Exc : ((!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)) ? tag_Some : tag_None);
                }
            }

            [DebuggerNonUserCode]
            public OptionWithExc()
            {
            }

            [DebuggerNonUserCode]
            public bool IsSome()
            {
                return this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some;
            }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public T Some1
            {
                // The cast throws InvalidCastException unless this is _Some, so callers test
                // IsSome first.
                [DebuggerNonUserCode] get { return ((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)this)._Some1; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.OptionWithExc<T> Some(T Some1)
            {
                return new MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some(Some1);
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.OptionWithExc<T> get_uniq_None()
             {
                return MaybeWithException.MaybeWithExc.OptionWithExc<T>.None_uniq;
            }

            [DebuggerNonUserCode]
            public bool IsNone()
            {
                return this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None;
            }

            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.OptionWithExc<T> None
            {
                [DebuggerNonUserCode] [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return get_uniq_None(); }
            }

            [DebuggerNonUserCode]
            public bool IsException()
            {
                return this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public Exception ExceptionValue
            {
                // The cast throws InvalidCastException unless this is ExceptionCase, so
                // IsException is the guard to test first.
                [DebuggerNonUserCode] get { return ((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)this)._Exc1; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            [DebuggerNonUserCode]
            public static MaybeWithException.MaybeWithExc.OptionWithExc<T> CreateException(Exception Exc1)
            {
                return new MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase(Exc1);
            }

            public virtual int CompareTo(object obj)
            {
                return this.CompareTo((MaybeWithException.MaybeWithExc.OptionWithExc<T>)obj);
            }

            public override int GetHashCode()
            {
                int num = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref num);
            }

            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                int hash = 0;
                // This object uses one unit of the shared budget. A zero budget leaves out the
                // payload and returns the tag alone.
                nodesRemaining--;
                if (!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some))
                {
                    if (this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)
                    {
                        // None has no payload, so its hash is just its tag, 1.
                        return tag_None;
                    }
                    if (this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)
                    {
                        hash = tag_Exc;
                        if (nodesRemaining != 0)
                        {
                            Exception exc = ((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)this)._Exc1;
                            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception>(exc, ref nodesRemaining) + (hash << 6) + (hash >> 2));
                        }
                        return hash;
                    }
                }
                hash = tag_Some;
                if (nodesRemaining != 0)
                {
                    T some = ((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)this)._Some1;
                    // Some hashes its item with F# generic hashing, mixed with tag 0, whose shifts
                    // add nothing.
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<T>(some, ref nodesRemaining) + (hash << 6) + (hash >> 2));
                }
                return hash;
            }
            public int CompareTo(MaybeWithException.MaybeWithExc.OptionWithExc<T> obj)
            {
                int result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase ? tag_Exc : ((!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)) ? tag_Some : tag_None);
                        int objTag = obj is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase ? tag_Exc : ((!(obj is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)) ? tag_Some : tag_None);
                        if (thisTag == objTag)
                        {
                            if (!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some))
                            {
                                if (this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)
                                {
                                    return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception>(((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)this)._Exc1, ((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)obj)._Exc1);
                                }
                                // Two Nones always compare equal, because they carry no data.
                                return 0;
                            }
                            // Two Somes are ordered by F# generic comparison of their items.
                            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<T>(((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)this)._Some1, ((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)obj)._Some1);
                        }
                        // For different cases the result is the difference of the tags. For
                        // example, Some against ExceptionCase gives 0 − 2 = −2, so the order is
                        // Some, then None, then ExceptionCase.
                        return thisTag - objTag;
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else
                {
                    result = -1;
                }
                return result;
            }

            /// <summary>
            /// Prints the result to the console with %A formatting. The argument x is printed only
            /// in the None case, and its type U is unrelated to T.
            /// </summary>
            public void print_value<U>(U x)
            {
                if (!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None))
                {
                    if (!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase))
                    {
                        T some = (this as MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)._Some1;
                        Pervasives.printfn<FastFunc<T, Unit>>(new Format<FastFunc<T, Unit>, TextWriter, Unit, Unit, T>("This node is opened: %A")).Invoke(some);
                    }
                    else
                    {
                        Exception exc = (this as MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)._Exc1;
                        // Only the exception's Message is printed.
                        Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Exception- no node opened: %A")).Invoke(exc.Message);
                    }
                }
                else
                {
                    Pervasives.printfn<FastFunc<U, Unit>>(new Format<FastFunc<U, Unit>, TextWriter, Unit, Unit, U>("All nodes are down: %A")).Invoke(x);
                }
            }

            public bool Equals(MaybeWithException.MaybeWithExc.OptionWithExc<T> obj)
            {
                bool result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase ? tag_Exc : ((!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)) ? tag_Some : tag_None);
                        int objTag = obj is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase ? tag_Exc : ((!(obj is MaybeWithException.MaybeWithExc.OptionWithExc<T>._None)) ? tag_Some : tag_None);
                        if (thisTag == objTag)
                        {
                            if (!(this is MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some))
                            {
                                if (this is MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)
                                {
                                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception>(((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)this)._Exc1, ((MaybeWithException.MaybeWithExc.OptionWithExc<T>.ExceptionCase)obj)._Exc1);
                                }
                                // Two Nones are always equal.
                                return true;
                            }
                            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)this)._Some1, ((MaybeWithException.MaybeWithExc.OptionWithExc<T>._Some)obj)._Some1);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
                return result;
            }

            public sealed override bool Equals(object obj)
            {
                // An argument that is not an OptionWithExc gives false without calling the typed
                // overload.
                bool result = !LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<MaybeWithException.MaybeWithExc.OptionWithExc<T>>(obj) ? false : this.Equals(LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<MaybeWithException.MaybeWithExc.OptionWithExc<T>>(obj));
                return result;
            }

            [Serializable]
            public class _Some : OptionWithExc<T>
            {
                public readonly T _Some1;
                [DebuggerNonUserCode]
                public _Some(T Some1)
                {
                    this._Some1 = Some1;
                }
            }

            [Serializable]
            public class _None : OptionWithExc<T>
            {
                [DebuggerNonUserCode]
                public _None()
                {
                }
            }

            [Serializable]
            public class ExceptionCase : OptionWithExc<T>
            {
                /// <summary>
                /// The exception passed up from the first failing predicate call.
                /// </summary>
                public readonly Exception _Exc1;
                [DebuggerNonUserCode]
                public ExceptionCase(Exception Exc1) : base()
                {
                    this._Exc1 = Exc1;
                }
            }
        }
    } 

    /// <summary>
    /// Wraps predicateWithExc&lt;object&gt;(int) as a FastFunc so that tryfindWithExc can call it
    /// on each replica number. The object type argument only fills BoolWithExcept's type parameter.
    /// </summary>
    [Serializable]
    internal class NodePredicate : FastFunc<int, MaybeWithException.MaybeWithExc.BoolWithExcept<object>>
    {
        public NodePredicate()
        {
        }
        public override MaybeWithException.MaybeWithExc.BoolWithExcept<object> Invoke(int node)
        {
            return MaybeWithException.predicateWithExc<object>(node);
        }
    }

    /// <summary>
    /// Invoke calls the same predicateWithExc&lt;object&gt; as NodePredicate, so the two classify
    /// any node identically.
    /// </summary>
    [Serializable]
    internal class DefaultNodePredicate : FastFunc<int, MaybeWithException.MaybeWithExc.BoolWithExcept<object>>
    {
        public DefaultNodePredicate()
        {
        }
        public override MaybeWithException.MaybeWithExc.BoolWithExcept<object> Invoke(int node)
        {
            return MaybeWithException.predicateWithExc<object>(node);
        }
    }

    /// <summary>
    /// The body passed to Delay in firstOkReplica. The search runs inside Invoke itself, and Return
    /// only wraps its finished result in an Async.
    /// </summary>
    [Serializable]
    internal class FirstOkReplicaClosure : FastFunc<Unit, Async<MaybeWithException.MaybeWithExc.OptionWithExc<int>>>
    {
        public List<int> replicaNodes;

        public AsyncBuilder builder;

        public FirstOkReplicaClosure(List<int> replicaNodes, AsyncBuilder builder)
        {
            this.replicaNodes = replicaNodes;
            this.builder = builder;
        }
        /// <summary>
        /// The Unit argument is required by the FastFunc signature that Delay expects, and it is
        /// not read.
        /// </summary>
        public override Async<MaybeWithException.MaybeWithExc.OptionWithExc<int>> Invoke(Unit dummy)
        {
            return builder.Return<MaybeWithException.MaybeWithExc.OptionWithExc<int>>(MaybeWithException.MaybeWithExc.tryfindWithExc<int, object>(new NodePredicate(), replicaNodes));
        }
    }
}
