/*
 * Supplies the per-node service call, the Choice fold steps and the result shapes for the
 * replica-array client run. ChannelTaskFunc unpacks the (channel function, address) tuple used by
 * DefineClientOnArr and calls channelTask, which queries one node and logs the reply.
 * extractResult turns an opened-node outcome into a value or a thrown exception, and trylet
 * catches that exception as the failure case of a Choice. AccumulateFunc and AccumulateStep fold
 * results into one text joined by two spaces, while myChoice and myChoiceArr are tagged unions
 * with ordering, equality and bounded hashing.
 */
using System;
using System.Runtime;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using ClientApp;
using static TryOpenNode;

namespace Client
{
    public static class RunClientOnArr
    { 
        // string -> ChannelFactory -> ClientChannel -> service-result
        public static string channelTask(FastFunc<string, WcfServiceLibraryVFP.IService1> channel, string nodeUri)
        {
            // When reached through ChannelTaskFunc with DefineClientOnArr's tuple, channel is
            // ChannelFactoryFunc, so every call creates a new channel. The node's address goes
            // into the request text so each reply can be matched to its node.
            var res = channel.Invoke(nodeUri).MyOperation1($"From node server:{nodeUri}");
            // Prints the reply together with the managed thread id, so the output shows which
            // thread ran each node's call.
            Pervasives.printfn<FastFunc<string, Unit>>(
                new Microsoft.FSharp.Text.Format<FastFunc<string, Unit>, System.IO.TextWriter, Unit, Unit, string>("Opened results arr and threadId: %A")).Invoke($"{res}  {System.Threading.Thread.CurrentThread.ManagedThreadId}");
            return res;
        }

        /// <summary>
        /// This and the other property getters in this class only read the matching ClientProgram
        /// value and keep no state of their own.
        /// </summary>
        public static Choice<string, System.Exception>[] result
        {
            get
            {
                return ClientProgram.ParallelResults;
            }
        }

        public static Choice<string, System.Exception> OutcomeChoice
        {
            get
            {
                return ClientProgram.FirstChoice;
            }
        }

        // Accumulator
        public static Choice<string, T> acumFun<T>(Choice<string, System.Exception> acc, string u)
        {
            // Appends u after the text taken from acc, with two spaces between them, and always
            // yields the success case. T only fixes the error type. Example: acc holding "r1" and
            // u "r2" give "r1  r2".
            return new Choice<string, T>._Choice2_1(OpenWithExc.ExtractChoice(acc) + "  " + u);
        }

        public static Choice<string, System.Exception> resAggrCho
        {
            get { return ClientProgram.AggregatedChoice; }
        }

        public static string fromChoice
        {
            get { return ClientProgram.ResultText; }
        }

        // if the computation is successful then returns its result,
        // otherwise the exception
        public static Choice<U, System.Exception> trylet<T, U>(FastFunc<T, U> extractResult, T x)
        {
            // An exception thrown by extractResult becomes the second case instead of propagating,
            // and a returned value becomes the first case.
            try { return new Choice<U, System.Exception>._Choice2_1(extractResult.Invoke(x)); }
            catch (System.Exception e) { return new Choice<U, System.Exception>._Choice2_2(e); }
        }

        public static T extractResult<T>(OpenWithExc.OpenedRepNodesWithExc<T> x)
        {
            // Turns the no-node outcome into a thrown exception so that trylet can capture it as a
            // failure.
            if (x is OpenWithExc.OpenedRepNodesWithExc<T>._None)
                    return Operators.raise<T>(new System.Exception("No node opened "));
            // Throws a new plain Exception carrying only the original message, so the original
            // exception's type and stack trace are not passed on.
            if (x is OpenWithExc.OpenedRepNodesWithExc<T>._Exc)
                    return Operators.raise<T>(new System.Exception(((OpenWithExc.OpenedRepNodesWithExc<T>._Exc)x)._Exc1.Message));
            return ((OpenWithExc.OpenedRepNodesWithExc<T>._Some)x)._Some1;
        }

        public static string NodeLabel
        {
            get { return ClientProgram.EmptyText; }
        }

        public static Choice<string, System.Exception> OutcomeAlt
        {
            get { return ClientProgram.BlankChoice; }
        }

        // acc1 + x
        public static Choice<string, T> ConcatChoice<T>(string acc1, string x)
        {
            // Unlike acumFun, this adds no separator: "ab" and "c" give "abc".
            return new Choice<string, T>._Choice2_1(acc1 + x);
        }

        [System.Serializable]
        public abstract class myChoice : System.IComparable, IStructuralHash
        {
            public const int tag_Str = 0;
            public const int tag_Exc = 1;

            public int Tag
            {
                // The tag is derived from the runtime type and not stored, so any instance that is
                // not _Exc reports tag_Str.
                get { return this is _Exc ? tag_Exc : tag_Str; }
            }

            public myChoice()
            {
            }

            public bool IsStr()
            {
                return this is _Str;
            }

            public string Str1
            {
                // Casts this to _Str, so reading it on an _Exc throws InvalidCastException;
                // ExcValue does the same the other way round, so check IsStr or IsExc first.
                get { return ((_Str)this)._Str1; }
            }

            public static myChoice Str(string Str1)
            {
                return new _Str(Str1);
            }

            public bool IsExc()
            {
                return this is _Exc;
            }

            public System.Exception ExcValue
            {
                get { return ((_Exc)this)._Exc1; }
            }

            public static myChoice Exc(System.Exception Exc1)
            {
                return new _Exc(Exc1);
            }

            public virtual int CompareTo(object obj)
            {
                // The cast means a non-myChoice argument throws InvalidCastException, while null
                // reaches the typed overload and returns 1.
                return CompareTo((myChoice)obj);
            }

            public override int GetHashCode()
            {
                // 18 is the starting budget of nodes that structural hashing may visit, and each
                // level spends from it through the ref parameter.
                int nodesRemaining = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref nodesRemaining);
            }

            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                // Spends one unit for this node, and when the budget reaches zero only the tag is
                // returned. Example: called with 1, the budget drops to 0 and the result is 0 or
                // 1.
                nodesRemaining = nodesRemaining - 1;
                int tag = Tag;
                if (nodesRemaining == 0)
                    return tag;

                int fieldHash;
                if (IsStr())
                {
                    string str = Str1;
                    if (str != null)
                    {
                        // A non-null string costs one more unit, and a null string hashes as 0.
                        nodesRemaining = nodesRemaining - 1;
                        fieldHash = str.GetHashCode();
                    }
                    else
                    {
                        fieldHash = 0;
                    }
                }
                else
                {
                    // The exception is hashed by F# generic hashing, which is given the same
                    // remaining budget.
                    fieldHash = LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<System.Exception>(ExcValue, ref nodesRemaining);
                }
                // Mixes the tag into the field hash. Example: for _Exc, tag 1 gives (1 << 6) + (1
                // >> 2) = 64 + 0 = 64, so the result is -1640531527 + fieldHash + 64. For _Str the
                // tag term is 0.
                return -1640531527 + (fieldHash + ((tag << 6) + (tag >> 2)));
            }

            public int CompareTo(myChoice obj)
            {
                if ((object)obj == null)
                    return 1;
                int tag = Tag;
                int otherTag = obj.Tag;
                if (tag != otherTag)
                    return tag - otherTag;
                if (IsStr())
                    return string.CompareOrdinal(Str1, obj.Str1);
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<System.Exception>(ExcValue, obj.ExcValue);
            }

            public bool Equals(myChoice obj)
            {
                if ((object)obj == null)
                    return false;
                if (Tag != obj.Tag)
                    return false;
                // Strings use ordinal string.Equals, which agrees with the string hash used in
                // GetStructuralHashCode.
                if (IsStr())
                    return string.Equals(Str1, obj.Str1);
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Exception>(ExcValue, obj.ExcValue);
            }

            public sealed override bool Equals(object obj)
            {
                myChoice other = obj as myChoice;
                // Anything that is not a myChoice, null included, is simply unequal, whereas
                // CompareTo(object) throws for a foreign type.
                if ((object)other == null)
                    return false;
                return Equals(other);
            }

            [System.Serializable]
            public class _Str : myChoice
            {
                public readonly string _Str1;

                public _Str(string _Str1)
                {
                    this._Str1 = _Str1;
                }
            }

            [System.Serializable]
            public class _Exc : myChoice
            {
                public readonly System.Exception _Exc1;

                public _Exc(System.Exception _Exc1)
                {
                    this._Exc1 = _Exc1;
                }
            }
        }

        [System.Serializable]
        public abstract class myChoiceArr : System.IComparable, IStructuralHash
        {
            public const int tag_Str = 0;
            public const int tag_ExcArr = 1;

            public int Tag
            {
                get { return this is _ExcArr ? tag_ExcArr : tag_Str; }
            }

            public myChoiceArr()
            {
            }

            public bool IsStr()
            {
                return this is _Str;
            }

            public string Str1
            {
                get { return ((_Str)this)._Str1; }
            }

            public static myChoiceArr Str(string Str1)
            {
                return new _Str(Str1);
            }

            public bool IsExcArr()
            {
                return this is _ExcArr;
            }

            public System.Exception[] ExcArr1
            {
                get { return ((_ExcArr)this)._ExcArr1; }
            }

            public static myChoiceArr ExcArr(System.Exception[] ExcArr1)
            {
                return new _ExcArr(ExcArr1);
            }

            public virtual int CompareTo(object obj)
            {
                return CompareTo((myChoiceArr)obj);
            }

            public override int GetHashCode()
            {
                int nodesRemaining = 18;
                return ((IStructuralHash)this).GetStructuralHashCode(ref nodesRemaining);
            }

            public int GetStructuralHashCode(ref int nodesRemaining)
            {
                nodesRemaining = nodesRemaining - 1;
                int tag = Tag;
                if (nodesRemaining == 0)
                    return tag;

                int fieldHash;
                if (IsStr())
                {
                    string str = Str1;
                    if (str != null)
                    {
                        nodesRemaining = nodesRemaining - 1;
                        fieldHash = str.GetHashCode();
                    }
                    else
                    {
                        fieldHash = 0;
                    }
                }
                else
                {
                    // The remaining budget is passed on along with the array.
                    fieldHash = LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<System.Exception[]>(ExcArr1, ref nodesRemaining);
                }
                return -1640531527 + (fieldHash + ((tag << 6) + (tag >> 2)));
            }

            public int CompareTo(myChoiceArr obj)
            {
                if ((object)obj == null)
                    return 1;
                int tag = Tag;
                int otherTag = obj.Tag;
                if (tag != otherTag)
                    return tag - otherTag;
                if (IsStr())
                    return string.CompareOrdinal(Str1, obj.Str1);
                return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<System.Exception[]>(ExcArr1, obj.ExcArr1);
            }

            public bool Equals(myChoiceArr obj)
            {
                if ((object)obj == null)
                    return false;
                if (Tag != obj.Tag)
                    return false;
                if (IsStr())
                    return string.Equals(Str1, obj.Str1);
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<System.Exception[]>(ExcArr1, obj.ExcArr1);
            }

            public sealed override bool Equals(object obj)
            {
                myChoiceArr other = obj as myChoiceArr;
                if ((object)other == null)
                    return false;
                return Equals(other);
            }

            [System.Serializable]
            public class _Str : myChoiceArr
            {
                public readonly string _Str1;

                public _Str(string _Str1)
                {
                    this._Str1 = _Str1;
                }
            }

            [System.Serializable]
            public class _ExcArr : myChoiceArr
            {
                public readonly System.Exception[] _ExcArr1;

                public _ExcArr(System.Exception[] _ExcArr1)
                {
                    this._ExcArr1 = _ExcArr1;
                }
            }
        }

        [System.Serializable]
        internal class AccumulateFunc : Microsoft.FSharp.Core.OptimizedClosures.FastFunc2<Choice<string, System.Exception>, Choice<string, System.Exception>, Choice<string, System.Exception>>
        {
            public AccumulateFunc()
            {
            }

            public override Choice<string, System.Exception> Invoke(Choice<string, System.Exception> acc, Choice<string, System.Exception> x)
            {
                return OpenWithExc.bindE<string, System.Exception, string>(x, new AccumulateStep(acc));
            }
        }

        [System.Serializable]
        internal class AccumulateStep : FastFunc<string, Choice<string, System.Exception>>
        {
            /// <summary>
            /// The step keeps the accumulator as a field because bindE supplies it only the string.
            /// </summary>
            public Choice<string, System.Exception> Accumulated;

            public AccumulateStep(Choice<string, System.Exception> accumulated)
            {
                Accumulated = accumulated;
            }

            public override Choice<string, System.Exception> Invoke(string u)
            {
                // Fixes the error type to Exception so that the step returns the same Choice type
                // the fold carries.
                return RunClientOnArr.acumFun<System.Exception>(Accumulated, u);
            }
        }

        [System.Serializable]
        internal class ChannelTaskFunc : FastFunc<Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string>, string>
        {
            public ChannelTaskFunc()
            {
            }

            public override string Invoke(Tuple<FastFunc<string, WcfServiceLibraryVFP.IService1>, string> args)
            {
                return RunClientOnArr.channelTask(args.Item1, args.Item2);
            }
        }
    }
}
