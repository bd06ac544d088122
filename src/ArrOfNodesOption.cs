/*
 * Groups client addresses by node and calls an IService1 WCF operation on each group's replicas,
 * turning every outcome into a Choice of a string or an exception. ConfigClient reads the app
 * settings keys for node 1 up to numberOfNodes and maps each key to its address value.
 * DefineClientArr turns each address group into a delayed async workflow. Each workflow hands the
 * group to MaybeWithExc.tryfindArrWithExc with a predicate that opens a channel and runs a channel
 * task. RunClientArr supplies that task, which calls MyOperation1 and prints the reply, plus fold
 * steps that concatenate successful strings and F#-style union types. The one ChannelFactory is
 * shared by all callers and is locked while channels are created; many values are read through
 * ClientProgram2 properties.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text;
using WcfServiceLibraryVFP;
using static MaybeWithException;
using ClientApp;

public static partial class ArrOfNodesOption
{
    public static partial class RunClientArr
    {
        /// <summary>
        /// Opens a channel for nodeUri through the supplied function, sends one test message and
        /// prints the reply. Any exception from creating the channel or from the call is not caught
        /// here, so it reaches the caller. ChannelTaskInvoker passes this to predicateWithExc,
        /// which decides whether the node counts as opened.
        /// </summary>
        public static void channelTask(string nodeUri, FastFunc<string, IService1> channel)
        {
            // Builds a printing function from the F# format; %A prints the reply in F#'s
            // structured form, so a string comes out quoted.
            FastFunc<string, Unit> printfn = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit>("Opened results arr and threadId: %A"));
            // A new channel is requested on every call, not reused. The message carries the node
            // address and the managed thread id, so the printed replies show which thread served
            // which node.
            string operation = channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + Thread.CurrentThread.ManagedThreadId.ToString());
            printfn.Invoke(operation);
        }

        /// <summary>
        /// This getter and the other parameterless properties in this file only read through to
        /// ClientProgram2 on every access; they hold no state of their own.
        /// </summary>
        public static Choice<string, Exception>[] result
        {
            get { return ClientProgram2.ClientResults; }
        }

        public static Choice<string, Exception> AggregateResult
        {
            get { return ClientProgram2.EmptyChoice; }
        }

        public static Choice<string, Exception> resAggrCho1
        {
            get { return ClientProgram2.AggregateOne; }
        }

        /// <summary>
        /// Appends v to the string held in acc and always returns the success case. T only types
        /// the error side, so the same step fits any error type. Example: acc holding "ab" and v =
        /// "c" give Choice2_1("abc"). What firstCho yields for an acc in the error case is decided
        /// by ExtractChoice.
        /// </summary>
        public static Choice<string, T> acumFun<T>(Choice<string, Exception> acc, string v)
        {
            return new Choice<string, T>._Choice2_1(firstCho(acc) + v);
        }

        public static Choice<string, Exception> resAggrCho2
        {
            get { return ClientProgram2.AggregateTwo; }
        }

        public static Choice<string, Exception> resAggrCho
        {
            get { return ClientProgram2.AggregateThree; }
        }

        public static string fromChoice
        {
            get { return ClientProgram2.ResultMessage; }
        }

        /// <summary>
        /// Runs extractResult on x and puts its value in the success case; any exception it raises
        /// is returned in the error case instead of being thrown.
        /// </summary>
        public static Choice<U, Exception> trylet<T, U>(FastFunc<T, U> extractResult, T x)
        {
            try
            {
                return new Choice<U, Exception>._Choice2_1(extractResult.Invoke(x));
            }
            catch (Exception ex)
            {
                // A RuntimeWrappedException carries an object that was thrown without deriving
                // from Exception; the wrapped object is stored in the Choice in its place,
                // otherwise the exception is kept as is.
                ex = (ex as RuntimeWrappedException) != null ? (Exception)(ex as RuntimeWrappedException).WrappedException : ex;
                return new Choice<U, Exception>._Choice2_2(ex);
            }
        }

        /// <summary>
        /// Unwraps an OptionWithExc in three ways: the None case throws "No node opened ", the
        /// exception case throws again, and the Some case returns its value. Used through trylet,
        /// each of these ends up as a Choice.
        /// </summary>
        public static T extractResult<T>(MaybeWithExc.OptionWithExc<T> x)
        {
            if (!(x is MaybeWithExc.OptionWithExc<T>._None))
            {
                if (x.IsException())
                {
                    Exception exc = x.ExceptionValue;
                    // Only the message is carried over: the new exception is a plain
                    // System.Exception, so the original type, inner exception and stack trace are
                    // not kept.
                    throw new System.Exception(exc.Message);
                }
                else
                {
                    T result = ((MaybeWithExc.OptionWithExc<T>._Some)x)._Some1;
                    return result;
                }
            }
            else
            {
                // The None case is checked before IsException, so an empty search gives this fixed
                // message rather than a node error.
                throw new System.Exception("No node opened ");
            }
        }

        public static string ResultText
        {
            get { return ClientProgram2.EmptyString; }
        }

        public static Choice<string, Exception> ErrorChoice
        {
            get { return ClientProgram2.DefaultChoice; }
        }

        /// <summary>
        /// Forwards to TryOpenNode.OpenWithExc.bindE; the way the error case is handled is decided
        /// there.
        /// </summary>
        public static Choice<U, E> bindE<T, E, U>(Choice<T, E> x, FastFunc<T, Choice<U, E>> f)
        {
            return TryOpenNode.OpenWithExc.bindE<T, E, U>(x, f);
        }

        /// <summary>
        /// Reads the string out of a Choice through TryOpenNode.OpenWithExc.ExtractChoice; the fold
        /// steps below use it on the running accumulator.
        /// </summary>
        public static string firstCho(Choice<string, Exception> x)
        {
            return TryOpenNode.OpenWithExc.ExtractChoice(x);
        }

        /// <summary>
        /// Like acumFun, but the accumulator is already a plain string. Example: "ab" and "c" give
        /// Choice2_1("abc").
        /// </summary>
        public static Choice<string, T> AccumulateStrings<T>(string acc1, string x)
        {
            return new Choice<string, T>._Choice2_1(acc1 + x);
        }

        /// <summary>
        /// Fold step that chains through bindE: the current element x is bound to a closure holding
        /// the accumulator. The element's string is appended to the accumulator's string, and how
        /// an error in x passes through is left to bindE.
        /// </summary>
        [Serializable]
        internal class BindChoiceFolder : OptimizedClosures.FastFunc2<Choice<string, Exception>, Choice<string, Exception>, Choice<string, Exception>>
        {
            public override Choice<string, Exception> Invoke(Choice<string, Exception> acc, Choice<string, Exception> x)
            {
                // A new closure is built for each element so that it captures that step's
                // accumulator.
                return RunClientArr.bindE<string, Exception, string>(x, new AccumulateStringClosure(acc));
            }
        }

        /// <summary>
        /// Captures the running accumulator so bindE can be given a one-argument function; Invoke
        /// appends the bound value to the accumulator's string.
        /// </summary>
        [Serializable]
        internal class AccumulateStringClosure : FastFunc<string, Choice<string, Exception>>
        {
            public Choice<string, Exception> accumulator;

            public AccumulateStringClosure(Choice<string, Exception> accumulator)
            {
                this.accumulator = accumulator;
            }

            public override Choice<string, Exception> Invoke(string value)
            {
                return RunClientArr.acumFun<Exception>(accumulator, value);
            }
        }

        /// <summary>
        /// Fold step written out in full: an error element makes the result a new error with the
        /// same exception. A success element is appended to the accumulator's string. Example: acc
        /// "ab" and element "c" give "abc".
        /// </summary>
        [Serializable]
        internal class ConcatChoiceFolder : OptimizedClosures.FastFunc2<Choice<string, Exception>, Choice<string, Exception>, Choice<string, Exception>>
        {
            public override Choice<string, Exception> Invoke(Choice<string, Exception> acc, Choice<string, Exception> x)
            {
                // The error case is rebuilt rather than returned as is, because x and the result
                // are distinct objects; only the exception reference is shared.
                return x is Choice<string, Exception>._Choice2_2
                    ? (Choice<string, Exception>)new Choice<string, Exception>._Choice2_2(((Choice<string, Exception>._Choice2_2)x)._Choice2_21)
                    : new Choice<string, Exception>._Choice2_1(RunClientArr.firstCho(acc) + ((Choice<string, Exception>._Choice2_1)x)._Choice2_11);
            }
        }

        /// <summary>
        /// Same logic as ConcatChoiceFolder, case by case: an error element gives an error with its
        /// exception, and a success element is appended to the accumulator's string.
        /// </summary>
        [Serializable]
        internal class AppendChoiceFolder : OptimizedClosures.FastFunc2<Choice<string, Exception>, Choice<string, Exception>, Choice<string, Exception>>
        {
            public override Choice<string, Exception> Invoke(Choice<string, Exception> acc, Choice<string, Exception> x)
            {
                return x is Choice<string, Exception>._Choice2_2
                    ? (Choice<string, Exception>)new Choice<string, Exception>._Choice2_2(((Choice<string, Exception>._Choice2_2)x)._Choice2_21)
                    : new Choice<string, Exception>._Choice2_1(RunClientArr.firstCho(acc) + ((Choice<string, Exception>._Choice2_1)x)._Choice2_11);
            }
        }

        /// <summary>
        /// Two-case union of a string (tag 0) or an exception (tag 1) with structural equality,
        /// hashing and ordering. Build values with Str or Exc, and test the case with IsStr, IsExc
        /// or Tag before reading a field.
        /// </summary>
        [Serializable]
        public abstract class myChoice : IComparable, IStructuralHash
        {
            public static myChoice Str(string Str1)
            {
                return new myChoice._Str(Str1);
            }
            public bool IsStr()
            {
                return this is myChoice._Str;
            }
            public static myChoice Exc(Exception Exc1)
            {
                return new myChoice._Exc(Exc1);
            }
            public bool IsExc()
            {
                return this is myChoice._Exc;
            }
            /// <summary>
            /// Reading Str1 on an Exc value (or Exc1 on a Str value) gives null from the as-cast,
            /// and then a NullReferenceException.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Str1
            {
                get
                {
                    return (this as myChoice._Str)._Str1;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Exception Exc1
            {
                get
                {
                    return (this as myChoice._Exc)._Exc1;
                }
            }
            public const int tag_Str = 0;
            public const int tag_Exc = 1;
            /// <summary>
            /// The tag is derived from the runtime subclass; the tag constants also set the sort
            /// order of the two cases.
            /// </summary>
            [DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    return this is myChoice._Exc ? tag_Exc : tag_Str;
                }
            }
            [DebuggerNonUserCode]
            public myChoice()
            {
            }

            [Serializable]
            public class _Str : myChoice
            {
                public readonly string _Str1;

                [DebuggerNonUserCode]
                public _Str(string _Str1)
                {
                    this._Str1 = _Str1;
                }
            }
            [Serializable]
            public class _Exc : myChoice
            {
                public readonly Exception _Exc1;

                [DebuggerNonUserCode]
                public _Exc(Exception _Exc1)
                {
                    this._Exc1 = _Exc1;
                }
            }

            /// <summary>
            /// Casts obj to myChoice: another type throws InvalidCastException, while null is
            /// passed through and sorts as smaller.
            /// </summary>
            public virtual int CompareTo(object obj)
            {
                return this.CompareTo((myChoice)obj);
            }

            /// <summary>
            /// Starts a budget of 18 nodes so hashing stops after a bounded number of nested
            /// values; the budget is shared with the F# hashing of nested fields.
            /// </summary>
            public override int GetHashCode()
            {
                int nodesRemaining = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref nodesRemaining);
            }

            /// <summary>
            /// The hash is a seed plus the field's hash plus a mix of the tag. Each call uses one
            /// unit of budget, and once the budget reaches zero only the tag (0 or 1) is returned.
            /// The field is then not hashed at all.
            /// </summary>
            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                int hash = 0;
                nodesRemaining -= 1;
                if (this is myChoice._Str)
                {
                    hash = 0;
                    // From GetHashCode the budget is 17 here, so the field is hashed; a zero
                    // budget can only come from a caller that passes one in nearly spent.
                    if (nodesRemaining != 0)
                    {
                        int hashSeed = -1640531527;
                        string str = (this as myChoice._Str)._Str1;
                        int fieldHash;
                        if (str != null)
                        {
                            // A non-null string uses one more unit of budget, while null hashes as
                            // 0 and uses none.
                            nodesRemaining -= 1;
                            fieldHash = str.GetHashCode();
                        }
                        else
                        {
                            fieldHash = 0;
                        }
                        // With hash = 0 both shift terms are 0, so the result is the seed plus the
                        // string's hash, and a null string hashes to the seed alone. The sum can
                        // overflow and wraps around in int arithmetic.
                        hash = (hashSeed + (fieldHash + ((hash << 6) + (hash >> 2))));
                        return hash;
                    }
                    return hash;
                }
                else
                {
                    hash = 1;
                    if (nodesRemaining != 0)
                    {
                        int hashSeed = -1640531527;
                        Exception exc = (this as myChoice._Exc)._Exc1;
                        // With hash = 1, (1 << 6) + (1 >> 2) = 64 + 0, so the result is the seed
                        // plus the exception's generic hash plus 64. Budget used inside the
                        // exception's hashing is taken off the caller's count.
                        hash = (hashSeed + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception>(exc, ref nodesRemaining) + ((hash << 6) + (hash >> 2))));
                        return hash;
                    }
                    return hash;
                }
            }

            /// <summary>
            /// Orders Str before Exc. Two strings are compared ordinally, and two exceptions
            /// through F# generic comparison. A null obj makes this value the larger.
            /// </summary>
            public int CompareTo(myChoice obj)
            {
                bool thisPresent = this != null;
                bool objPresent = obj != null;
                if (thisPresent)
                {
                    if (objPresent)
                    {
                        int thisTag = (this is myChoice._Exc) ? tag_Exc : tag_Str;
                        int objTag = (obj is myChoice._Exc) ? tag_Exc : tag_Str;
                        if (thisTag == objTag)
                        {
                            if (this is myChoice._Str)
                            {
                                // Ordinal comparison looks at character codes only, so "B" sorts
                                // before "a" whatever the current culture.
                                return string.CompareOrdinal((this as myChoice._Str)._Str1, (obj as myChoice._Str)._Str1);
                            }
                            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception>((this as myChoice._Exc)._Exc1, (obj as myChoice._Exc)._Exc1);
                        }
                        else
                        {
                            // Gives -1 for Str against Exc and 1 for Exc against Str.
                            return thisTag - objTag;
                        }
                    }
                    else
                    {
                        // Non-null compared with null returns 1, so null sorts first.
                        return 1;
                    }
                }
                return -1;
            }

            /// <summary>
            /// True only when both values have the same case and equal fields: strings by ordinal
            /// equality, exceptions by F# generic equality. A null obj gives false.
            /// </summary>
            public bool Equals(myChoice obj)
            {
                bool thisPresent = this != null;
                bool objPresent = obj != null;
                bool result;
                if (!objPresent)
                {
                    result = false;
                }
                else
                {
                    if (!thisPresent)
                    {
                        result = false;
                    }
                    else
                    {
                        int thisTag = (this is myChoice._Exc) ? tag_Exc : tag_Str;
                        int objTag = (obj is myChoice._Exc) ? tag_Exc : tag_Str;
                        if (thisTag == objTag)
                        {
                            if (this is myChoice._Str)
                            {
                                // string.Equals on two nulls is true, so two Str values holding
                                // null are equal.
                                return string.Equals((this as myChoice._Str)._Str1, (obj as myChoice._Str)._Str1);
                            }
                            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception>((this as myChoice._Exc)._Exc1, (obj as myChoice._Exc)._Exc1);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Anything that is not a myChoice, null included, is unequal; otherwise the typed
            /// overload decides.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                bool notChoice = !(obj is myChoice);
                bool result;
                if (notChoice)
                {
                    result = false;
                }
                else
                {
                    myChoice other = (myChoice)obj;
                    result = this.Equals(other);
                }
                return result;
            }
        }

        /// <summary>
        /// Same shape and rules as myChoice, but the second case (tag 1) holds an array of
        /// exceptions. Equality, hashing and ordering of that array go through F# generic
        /// operations.
        /// </summary>
        [Serializable]
        public abstract class myChoiceArr : IComparable, IStructuralHash
        {
            public static myChoiceArr Str(string Str1)
            {
                return new myChoiceArr._Str(Str1);
            }
            public bool IsStr()
            {
                return this is myChoiceArr._Str;
            }
            public static myChoiceArr ExcArr(Exception[] ExcArr1)
            {
                return new myChoiceArr._ExcArr(ExcArr1);
            }
            public bool IsExcArr()
            {
                return this is myChoiceArr._ExcArr;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public string Str1
            {
                get
                {
                    return (this as myChoiceArr._Str)._Str1;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Exception[] ExcArr1
            {
                get
                {
                    // The as-cast gives null on a Str value, so reading ExcArr1 there throws
                    // NullReferenceException.
                    return (this as myChoiceArr._ExcArr)._ExcArr1;
                }
            }
            public const int tag_Str = 0;
            public const int tag_ExcArr = 1;
            [DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    return this is myChoiceArr._ExcArr ? tag_ExcArr : tag_Str;
                }
            }
            [DebuggerNonUserCode]
            public myChoiceArr()
            {
            }

            [Serializable]
            public class _Str : myChoiceArr
            {
                public readonly string _Str1;

                [DebuggerNonUserCode]
                public _Str(string _Str1)
                {
                    this._Str1 = _Str1;
                }
            }
            [Serializable]
            public class _ExcArr : myChoiceArr
            {
                public readonly Exception[] _ExcArr1;

                [DebuggerNonUserCode]
                public _ExcArr(Exception[] _ExcArr1)
                {
                    this._ExcArr1 = _ExcArr1;
                }
            }

            public virtual int CompareTo(object obj)
            {
                return this.CompareTo((myChoiceArr)obj);
            }

            public override int GetHashCode()
            {
                int nodesRemaining = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref nodesRemaining);
            }

            /// <summary>
            /// The hash follows the same formula as myChoice: a Str value gives the seed plus the
            /// string hash, and an ExcArr value gives the seed plus the array hash plus 64. A spent
            /// budget leaves only the tag.
            /// </summary>
            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                int hash = 0;
                nodesRemaining -= 1;
                if (this is myChoiceArr._Str)
                {
                    hash = 0;
                    if (nodesRemaining != 0)
                    {
                        int hashSeed = -1640531527;
                        string str = (this as myChoiceArr._Str)._Str1;
                        int fieldHash;
                        if (str != null)
                        {
                            nodesRemaining -= 1;
                            fieldHash = str.GetHashCode();
                        }
                        else
                        {
                            fieldHash = 0;
                        }
                        hash = (hashSeed + (fieldHash + ((hash << 6) + (hash >> 2))));
                        return hash;
                    }
                    return hash;
                }
                else
                {
                    hash = 1;
                    if (nodesRemaining != 0)
                    {
                        int hashSeed = -1640531527;
                        Exception[] exArr = (this as myChoiceArr._ExcArr)._ExcArr1;
                        // The array is hashed by F# generic hashing, which draws on the same node
                        // budget.
                        hash = (hashSeed + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception[]>(exArr, ref nodesRemaining) + ((hash << 6) + (hash >> 2))));
                        return hash;
                    }
                    return hash;
                }
            }

            /// <summary>
            /// Str sorts before ExcArr and null sorts first; two arrays are compared through F#
            /// generic comparison.
            /// </summary>
            public int CompareTo(myChoiceArr obj)
            {
                bool thisPresent = this != null;
                bool objPresent = obj != null;
                if (thisPresent)
                {
                    if (objPresent)
                    {
                        int thisTag = (this is myChoiceArr._ExcArr) ? tag_ExcArr : tag_Str;
                        int objTag = (obj is myChoiceArr._ExcArr) ? tag_ExcArr : tag_Str;
                        if (thisTag == objTag)
                        {
                            if (this is myChoiceArr._Str)
                            {
                                return string.CompareOrdinal((this as myChoiceArr._Str)._Str1, (obj as myChoiceArr._Str)._Str1);
                            }
                            // Arrays are compared by F# generic comparison of their contents, not
                            // by reference.
                            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception[]>((this as myChoiceArr._ExcArr)._ExcArr1, (obj as myChoiceArr._ExcArr)._ExcArr1);
                        }
                        else
                        {
                            return thisTag - objTag;
                        }
                    }
                    else
                    {
                        return 1;
                    }
                }
                return -1;
            }

            /// <summary>
            /// Arrays are equal through F# generic equality of their contents, so two separate
            /// arrays holding the same exceptions can be equal.
            /// </summary>
            public bool Equals(myChoiceArr obj)
            {
                bool thisPresent = this != null;
                bool objPresent = obj != null;
                bool result;
                if (!objPresent)
                {
                    result = false;
                }
                else
                {
                    if (!thisPresent)
                    {
                        result = false;
                    }
                    else
                    {
                        int thisTag = (this is myChoiceArr._ExcArr) ? tag_ExcArr : tag_Str;
                        int objTag = (obj is myChoiceArr._ExcArr) ? tag_ExcArr : tag_Str;
                        if (thisTag == objTag)
                        {
                            if (this is myChoiceArr._Str)
                            {
                                return string.Equals((this as myChoiceArr._Str)._Str1, (obj as myChoiceArr._Str)._Str1);
                            }
                            // Same-case ExcArr values are compared by content through F# generic
                            // equality.
                            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception[]>((this as myChoiceArr._ExcArr)._ExcArr1, (obj as myChoiceArr._ExcArr)._ExcArr1);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }
                return result;
            }

            public sealed override bool Equals(object obj)
            {
                bool notChoiceArr = !(obj is myChoiceArr);
                bool result;
                if (notChoiceArr)
                {
                    result = false;
                }
                else
                {
                    myChoiceArr other = (myChoiceArr)obj;
                    result = this.Equals(other);
                }
                return result;
            }
        }

        /// <summary>
        /// Generic success-or-error union: Success (tag 0) holds an A and Error (tag 1) holds an
        /// exception. Comparison, equality and hashing of A go through F# generic operations, so A
        /// needs no interfaces of its own.
        /// </summary>
        [Serializable]
        public abstract class Result<A> : IComparable, IStructuralHash
        {
            public static Result<A> Success(A Success1)
            {
                return new Result<A>._Success(Success1);
            }
            public bool IsSuccess()
            {
                return this is Result<A>._Success;
            }
            public static Result<A> Error(Exception Error1)
            {
                return new Result<A>._Error(Error1);
            }
            public bool IsError()
            {
                return this is Result<A>._Error;
            }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public A Success1
            {
                get
                {
                    // This getter uses a hard cast, so reading Success1 on an Error throws
                    // InvalidCastException. Error1 on a Success value throws the same way.
                    return ((Result<A>._Success)this)._Success1;
                }
            }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public Exception Error1
            {
                get
                {
                    return ((Result<A>._Error)this)._Error1;
                }
            }
            public const int tag_Success = 0;
            public const int tag_Error = 1;
            [DebuggerNonUserCode]
            public int Tag {
                [DebuggerNonUserCode]
                get {
                    return this is Result<A>._Error ? tag_Error : tag_Success;
                }
            }
            [DebuggerNonUserCode]
            public Result()
            {
            }

            [Serializable]
            public class _Success : Result<A>
            {
                public readonly A _Success1;

                [DebuggerNonUserCode]
                public _Success(A _Success1)
                {
                    this._Success1 = _Success1;
                }
            }
            [Serializable]
            public class _Error : Result<A>
            {
                public readonly Exception _Error1;

                [DebuggerNonUserCode]
                public _Error(Exception _Error1)
                {
                    this._Error1 = _Error1;
                }
            }

            public virtual int CompareTo(object obj)
            {
                return this.CompareTo((Result<A>)obj);
            }

            public override int GetHashCode()
            {
                int nodesRemaining = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref nodesRemaining);
            }

            /// <summary>
            /// The success case starts from hash 0, giving the seed plus A's generic hash. The
            /// error case starts from hash 1, giving the seed plus the exception's hash plus 64.
            /// With no budget left, only the tag is returned.
            /// </summary>
            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                int hash = 0;
                nodesRemaining -= 1;
                if (this is Result<A>._Success)
                {
                    hash = 0;
                    if (nodesRemaining != 0)
                    {
                        int hashSeed = -1640531527;
                        A value = ((Result<A>._Success)this)._Success1;
                        hash = hashSeed + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<A>(value, ref nodesRemaining) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    return hash;
                }
                hash = 1;
                if (nodesRemaining != 0)
                {
                    int hashSeed = -1640531527;
                    Exception error = ((Result<A>._Error)this)._Error1;
                    hash = hashSeed + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception>(error, ref nodesRemaining) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return hash;
            }

            /// <summary>
            /// Success sorts before Error and null sorts first; same-case values compare their
            /// payloads with F# generic comparison.
            /// </summary>
            public int CompareTo(Result<A> obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = (this is Result<A>._Error) ? tag_Error : tag_Success;
                        int objTag = (obj is Result<A>._Error) ? tag_Error : tag_Success;
                        if (thisTag == objTag)
                        {
                            if (this is Result<A>._Success)
                            {
                                A left = ((Result<A>._Success)this)._Success1;
                                A right = ((Result<A>._Success)obj)._Success1;
                                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<A>(left, right);
                            }
                            return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception>(((Result<A>._Error)this)._Error1, ((Result<A>._Error)obj)._Error1);
                        }
                        return thisTag - objTag;
                    }
                    return 1;
                }
                return -1;
            }

            /// <summary>
            /// Payloads of the same case are compared with F# generic equality; a different case or
            /// a null obj gives false.
            /// </summary>
            public bool Equals(Result<A> obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag = (this is Result<A>._Error) ? tag_Error : tag_Success;
                        int objTag = (obj is Result<A>._Error) ? tag_Error : tag_Success;
                        if (thisTag == objTag)
                        {
                            if (this is Result<A>._Success)
                            {
                                A left = ((Result<A>._Success)this)._Success1;
                                A right = ((Result<A>._Success)obj)._Success1;
                                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<A>(left, right);
                            }
                            return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception>(((Result<A>._Error)this)._Error1, ((Result<A>._Error)obj)._Error1);
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }

            /// <summary>
            /// Anything that is not a Result&lt;A&gt; of the same A is unequal, because the type
            /// test checks the closed generic type.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                if (!(obj is Result<A>))
                {
                    return false;
                }
                Result<A> other = (Result<A>)obj;
                return this.Equals(other);
            }
        }

        /// <summary>
        /// Curried two-argument form of channelTask; the curried FastFunc type is what
        /// predicateWithExc expects for its channel task.
        /// </summary>
        [Serializable]
        internal class ChannelTaskInvoker : OptimizedClosures.FastFunc2<string, FastFunc<string, IService1>, Unit>
        {
            public override Unit Invoke(string nodeUri, FastFunc<string, IService1> channel)
            {
                RunClientArr.channelTask(nodeUri, channel);
                // F#'s unit value is represented as null in compiled code, so null stands for "no
                // result".
                return null;
            }
        }
    }

    public static partial class DefineClientArr
    {
        /// <summary>
        /// The single factory used for every channel; it is also the lock object for channel
        /// creation.
        /// </summary>
        public static ChannelFactory<IService1> ServiceChannelFactory
        {
            get { return ClientProgram2.ServiceChannelFactory; }
        }

        /// <summary>
        /// Same as RunClientArr.trylet: a thrown exception, unwrapped from RuntimeWrappedException,
        /// becomes the error case.
        /// </summary>
        public static Choice<U, Exception> tryletCho<T, U>(FastFunc<T, U> transResult, T x)
        {
            try
            {
                return new Choice<U, Exception>._Choice2_1(transResult.Invoke(x));
            }
            catch (Exception ex)
            {
                ex = (ex as RuntimeWrappedException) != null ? (Exception)(ex as RuntimeWrappedException).WrappedException : ex;
                return new Choice<U, Exception>._Choice2_2(ex);
            }
        }

        /// <summary>
        /// Same three-way unwrap as RunClientArr.extractResult: None throws "No node opened ", the
        /// exception case throws its message, and Some returns its value.
        /// </summary>
        public static T transResult<T>(MaybeWithExc.OptionWithExc<T> x)
        {
            if (!(x is MaybeWithExc.OptionWithExc<T>._None))
            {
                if (x.IsException())
                {
                    Exception exc = x.ExceptionValue;
                    throw new System.Exception(exc.Message);
                }
                else
                {
                    T result = ((MaybeWithExc.OptionWithExc<T>._Some)x)._Some1;
                    return result;
                }
            }
            else
            {
                throw new System.Exception("No node opened ");
            }
        }

        /// <summary>
        /// A channel to the replica at nodeUri; the factory is locked while it is created.
        /// </summary>
        public static IService1 channel(string nodeUri)
        {
            // The lock makes calls to CreateChannel on the shared factory run one at a time across
            // threads. Only creation is serialized; the returned channels are used outside it.
            lock (ServiceChannelFactory)
            {
                return ServiceChannelFactory.CreateChannel(new EndpointAddress(nodeUri));
            }
        }

        /// <summary>
        /// Passes the node address, the channel task and ChannelFactoryFunction to
        /// MaybeWithException.predicateWithExc, so the predicate opens its own channel to nodeUri.
        /// </summary>
        public static MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(string nodeUri, FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask)
        {
            return MaybeWithException.predicateWithExc<T, FastFunc<string, IService1>>(nodeUri, channelTask, new ChannelFactoryFunction());
        }

        /// <summary>
        /// Maps each address group from ConfigClient.ArrOfnodeAddress to one async workflow, giving
        /// an array the same length as the group array. Nothing is contacted until a workflow is
        /// started.
        /// </summary>
        public static Async<Choice<string, Exception>>[] allWcfArr(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask)
        {
            return ArrayModule.map<string[], Async<Choice<string, Exception>>>(new ChannelTaskMapper(channelTask), ArrOfNodesOption.ConfigClient.ArrOfnodeAddress);
        }

        [Serializable]
        internal class ChannelTaskMapper : FastFunc<string[], Async<Choice<string, Exception>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask;

            public ChannelTaskMapper(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask)
            {
                this.channelTask = channelTask;
            }

            /// <summary>
            /// Delay defers the whole search until the async is run, so building the array has no
            /// network effect and each run repeats the search.
            /// </summary>
            public override Async<Choice<string, Exception>> Invoke(string[] nodeReplicationArr)
            {
                AsyncBuilder builder = Pervasives.@async;
                return builder.Delay<Choice<string, Exception>>(new NodeReplicationWorkflow(channelTask, nodeReplicationArr, builder));
            }
        }

        /// <summary>
        /// Body of one delayed workflow: it holds the channel task, one node's address group and
        /// the async builder used to wrap the result.
        /// </summary>
        [Serializable]
        internal class NodeReplicationWorkflow : FastFunc<Unit, Async<Choice<string, Exception>>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask;
            public string[] nodeReplicationArr;
            public AsyncBuilder builder;

            public NodeReplicationWorkflow(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask, string[] nodeReplicationArr, AsyncBuilder builder)
            {
                this.channelTask = channelTask;
                this.nodeReplicationArr = nodeReplicationArr;
                this.builder = builder;
            }

            public override Async<Choice<string, Exception>> Invoke(Unit delay)
            {
                // tryfindArrWithExc is given the predicate and the group's addresses, and its
                // OptionWithExc is then converted by transResult inside tryletCho. Some becomes
                // the success string, while None or an exception becomes the error case. The
                // search runs before tryletCho's try block, so only transResult's exceptions are
                // caught there.
                return builder.Return<Choice<string, Exception>>(DefineClientArr.tryletCho<MaybeWithExc.OptionWithExc<string>, string>(new ExtractResultFunction(),
                    MaybeWithExc.tryfindArrWithExc<string, object>(new NodeOpenPredicate(channelTask), nodeReplicationArr)));
            }
        }

        /// <summary>
        /// Predicate applied to each address in a group: it runs the channel task against that
        /// address through predicateWithExc.
        /// </summary>
        [Serializable]
        internal class NodeOpenPredicate : FastFunc<string, MaybeWithExc.BoolWithExcept<object>>
        {
            public FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask;

            public NodeOpenPredicate(FastFunc<string, FastFunc<FastFunc<string, IService1>, Unit>> channelTask)
            {
                this.channelTask = channelTask;
            }

            public override MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
            {
                return DefineClientArr.predicateWithExc<object>(nodeUri, channelTask);
            }
        }

        /// <summary>
        /// Lets transResult be passed as an F# function value into tryletCho.
        /// </summary>
        [Serializable]
        internal class ExtractResultFunction : FastFunc<MaybeWithExc.OptionWithExc<string>, string>
        {
            public override string Invoke(MaybeWithExc.OptionWithExc<string> option)
            {
                return DefineClientArr.transResult<string>(option);
            }
        }

        /// <summary>
        /// Lets channel be passed as an F# function value; each call opens a new channel to the
        /// given address under the factory lock.
        /// </summary>
        [Serializable]
        internal class ChannelFactoryFunction : FastFunc<string, IService1>
        {
            public override IService1 Invoke(string nodeUri)
            {
                return DefineClientArr.channel(nodeUri);
            }
        }
    }

    /// <summary>
    /// Reads node addresses from app settings: keys for node i are found by name, then mapped to
    /// their configured values. Array and list forms are offered for each node.
    /// </summary>
    public static class ConfigClient
    {
        public static bool predicate<T>(T x, int i)
        {
            // Matches the text of x: for i = 2 the key node2 and any key that starts with it and
            // goes on with no digit.
            return System.Text.RegularExpressions.Regex.IsMatch(x.ToString(), "^node" + Convert.ToString(i) + "(?![0-9])");
        }

        /// <summary>
        /// Returns the keys in AllKeys order. Example: keys node1, node1b, node10 and node2 give
        /// node1 and node1b for i = 1.
        /// </summary>
        public static string[] FindNodeKeys(int i) => Array.FindAll(AppSettings.AllKeys, new Predicate<string>(obj =>
                           ArrOfNodesOption.ConfigClient.predicate<string>(obj, i)));

        /// <summary>
        /// Gives the keys themselves, not their values. The sequence is built lazily over indexes 1
        /// to the key count and is made into a list at once by to_list.
        /// </summary>
        public static List<string> arrToList(FastFunc<int, string[]> findKeys, int i)
        {
            return Seq.to_list<string>(Seq.delay<string>(new AddressSequenceSource(findKeys, i)));
        }

        /// <summary>
        /// Turns node i's keys into their address values; a key with no value gives null in its
        /// place.
        /// </summary>
        public static List<string> NodeList(int i) => ListModule.map<string, string>(new ListAddressValueLookup(), arrToList(new AddressFinderFunction(), i));

        /// <summary>
        /// Array form of NodeList: the keys for node i mapped to their address values.
        /// </summary>
        public static string[] nArr(int i) => ArrayModule.map<string, string>(new AddressValueLookup(), FindNodeKeys(i));

        /// <summary>
        /// Read-through to ClientProgram2 for the per-node address lists; the sources below build
        /// the same shape from numberOfNodes.
        /// </summary>
        public static List<List<string>> nodeAddress
        {
            get { return ClientProgram2.NodeAddressLists; }
        }

        public static string[][] ArrOfnodeAddress
        {
            get { return ClientProgram2.NodeAddressArrays; }
        }

        /// <summary>
        /// NameValueCollection indexing returns null for a missing key and joins repeated values
        /// with commas.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get { return ClientProgram2.AppSettings; }
        }

        public static string myNetBinding
        {
            get { return ClientProgram2.NetBindingName; }
        }

        public static string fileSerPath
        {
            get { return ClientProgram2.FileSerializationPath; }
        }

        public static string fileName
        {
            get { return ClientProgram2.FileName; }
        }

        public static string connStr
        {
            get { return ClientProgram2.ConnectionString; }
        }

        public static int numberOfNodes
        {
            get { return ClientProgram2.NodeCount; }
        }

        public static string[] AllKeys
        {
            get { return ClientProgram2.SettingKeys; }
        }

        /// <summary>
        /// Lazily yields one address array per node from 1 to numberOfNodes. Nodes are read only
        /// when the sequence is enumerated, and again on each enumeration.
        /// </summary>
        [Serializable]
        internal class NodeAddressArraySource : FastFunc<Unit, System.Collections.Generic.IEnumerable<string[]>>
        {
            public override System.Collections.Generic.IEnumerable<string[]> Invoke(Unit dummy)
            {
                // RangeInt32(1, 1, n) counts 1, 2, ... n in steps of 1; a numberOfNodes below 1
                // gives an empty sequence.
                return Seq.map<int, string[]>(new NodeArrayFunction(), Operators.OptimizedRanges.RangeInt32(1, 1, ArrOfNodesOption.ConfigClient.numberOfNodes));
            }
        }

        [Serializable]
        internal class NodeArrayFunction : FastFunc<int, string[]>
        {
            public override string[] Invoke(int i)
            {
                return ArrOfNodesOption.ConfigClient.nArr(i);
            }
        }

        /// <summary>
        /// Maps a settings key to its configured address through AppSettings.
        /// </summary>
        [Serializable]
        internal class AddressValueLookup : FastFunc<string, string>
        {
            public override string Invoke(string x)
            {
                return ArrOfNodesOption.ConfigClient.AppSettings[x];
            }
        }

        /// <summary>
        /// List counterpart of NodeAddressArraySource: yields NodeList(i) for nodes 1 to
        /// numberOfNodes.
        /// </summary>
        [Serializable]
        internal class NodeAddressListSource : FastFunc<Unit, System.Collections.Generic.IEnumerable<List<string>>>
        {
            public override System.Collections.Generic.IEnumerable<List<string>> Invoke(Unit dummy)
            {
                // Same 1-to-numberOfNodes range as the array source, so both forms have one entry
                // per node in the same order.
                return Seq.map<int, List<string>>(new NodeListFunction(), Operators.OptimizedRanges.RangeInt32(1, 1, ArrOfNodesOption.ConfigClient.numberOfNodes));
            }
        }

        [Serializable]
        internal class NodeListFunction : FastFunc<int, List<string>>
        {
            public override List<string> Invoke(int i)
            {
                return ArrOfNodesOption.ConfigClient.NodeList(i);
            }
        }

        [Serializable]
        internal class AddressFinderFunction : FastFunc<int, string[]>
        {
            public override string[] Invoke(int i)
            {
                return ArrOfNodesOption.ConfigClient.FindNodeKeys(i);
            }
        }

        [Serializable]
        internal class ListAddressValueLookup : FastFunc<string, string>
        {
            public override string Invoke(string x)
            {
                return ArrOfNodesOption.ConfigClient.AppSettings[x];
            }
        }

        /// <summary>
        /// Source for arrToList's delayed sequence: it yields the keys of node i by position.
        /// </summary>
        [Serializable]
        internal class AddressSequenceSource : FastFunc<Unit, System.Collections.Generic.IEnumerable<string>>
        {
            public FastFunc<int, string[]> findKeys;
            public int i;

            public AddressSequenceSource(FastFunc<int, string[]> findKeys, int i)
            {
                this.findKeys = findKeys;
                this.i = i;
            }

            public override System.Collections.Generic.IEnumerable<string> Invoke(Unit dummy)
            {
                // findKeys runs once here only to get the count. With 3 keys that makes 4 scans of
                // AppSettings in all, this one plus one per element.
                return Seq.map<int, string>(new AddressAtIndex(findKeys, i), Operators.OptimizedRanges.RangeInt32(1, 1, findKeys.Invoke(i).Length));
            }
        }

        /// <summary>
        /// Fetches the key at one 1-based position of node i's keys.
        /// </summary>
        [Serializable]
        internal class AddressAtIndex : FastFunc<int, string>
        {
            public FastFunc<int, string[]> findKeys;
            public int i;

            public AddressAtIndex(FastFunc<int, string[]> findKeys, int i)
            {
                this.findKeys = findKeys;
                this.i = i;
            }

            public override string Invoke(int j)
            {
                // j starts at 1, hence j - 1: with 3 keys, j = 1, 2, 3 reads indexes 0, 1, 2. findKeys
                // is called again for every element, so AppSettings is scanned once per address.
                return findKeys.Invoke(i)[j - 1];
            }
        }
    }
}
