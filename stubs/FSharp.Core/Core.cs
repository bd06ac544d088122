// Stand-in for the old F# 1.9 core library (FSharp.Core), namespace Microsoft.FSharp.Core:
// only the members that ClientApp's sources call, written from those callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Text;

namespace Microsoft.FSharp.Core
{
    /// <summary>The unit type; null is its only value.</summary>
    [Serializable]
    public sealed class Unit
    {
        private Unit()
        {
        }
    }

    /// <summary>A first-class function value.</summary>
    [Serializable]
    public abstract class FastFunc<T, U>
    {
        public abstract U Invoke(T arg);
    }

    public static class OptimizedClosures
    {
        /// <summary>A curried function of two arguments that can also be called with both at once.</summary>
        [Serializable]
        public abstract class FastFunc2<T1, T2, U> : FastFunc<T1, FastFunc<T2, U>>
        {
            public abstract U Invoke(T1 arg1, T2 arg2);

            public override FastFunc<T2, U> Invoke(T1 arg1)
            {
                return new Applied(this, arg1);
            }

            [Serializable]
            private sealed class Applied : FastFunc<T2, U>
            {
                private readonly FastFunc2<T1, T2, U> function;
                private readonly T1 arg1;

                public Applied(FastFunc2<T1, T2, U> function, T1 arg1)
                {
                    this.function = function;
                    this.arg1 = arg1;
                }

                public override U Invoke(T2 arg2)
                {
                    return function.Invoke(arg1, arg2);
                }
            }
        }
    }

    public enum SourceConstructFlags
    {
        SumType = 1,
        Field = 4,
        Closure = 6,
        Module = 7,
        UnionCase = 8,
        Value = 9
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class CompilationMappingAttribute : Attribute
    {
        /// <summary>
        /// This stub ignores variantNumber and sequenceNumber and does not keep them; the F#
        /// attribute stores both and exposes them as VariantNumber and SequenceNumber.
        /// </summary>
        public CompilationMappingAttribute(SourceConstructFlags sourceConstructFlags, int variantNumber = 0, int sequenceNumber = 0)
        {
            SourceConstructFlags = sourceConstructFlags;
        }

        public SourceConstructFlags SourceConstructFlags { get; }
    }

    /// <summary>Structural hashing with a budget of nodes that nested values share.</summary>
    public interface IStructuralHash
    {
        int GetStructuralHashCode(ref int nodesRemaining);
    }

    /// <summary>A union of two cases: _Choice2_1 holds a T1, _Choice2_2 holds a T2.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class Choice<T1, T2>
    {
        [Serializable]
        public sealed class _Choice2_1 : Choice<T1, T2>
        {
            public readonly T1 _Choice2_11;

            public _Choice2_1(T1 value)
            {
                _Choice2_11 = value;
            }
        }

        [Serializable]
        public sealed class _Choice2_2 : Choice<T1, T2>
        {
            public readonly T2 _Choice2_21;

            public _Choice2_2(T2 value)
            {
                _Choice2_21 = value;
            }
        }
    }

    /// <summary>An optional value: null is None, an instance is Some Value.</summary>
    [Serializable]
    public sealed class Option<T>
    {
        /// <summary>
        /// Equals and GetHashCode are not overridden, so two Some of equal values compare unequal
        /// in this stub, while F# options compare their values structurally.
        /// </summary>
        public readonly T Value;

        public Option(T value)
        {
            Value = value;
        }
    }

    [Serializable]
    public class MatchFailureException : Exception
    {
        public MatchFailureException(string file, int line, int column)
            : base(string.Format("The match cases were incomplete at {0}({1},{2})", file, line, column))
        {
        }
    }

    public static class Operators
    {
        public static T raise<T>(Exception exn)
        {
            throw exn;
        }

        public static class OptimizedRanges
        {
            /// <summary>start, start + step, ... up to and including stop.</summary>
            public static IEnumerable<int> RangeInt32(int start, int step, int stop)
            {
                if (step == 0) throw new ArgumentException("The step of a range cannot be zero.", nameof(step));
                for (int i = start; step > 0 ? i <= stop : i >= stop; i += step)
                    yield return i;
            }
        }
    }

    public static class LanguagePrimitives
    {
        public static class HashCompare
        {
            public static int GenericHashParamIntrinsic<T>(T x, ref int nodesRemaining)
            {
                object o = x;
                if (o == null) return 0;
                if (o is IStructuralHash structural) return structural.GetStructuralHashCode(ref nodesRemaining);
                if (o is Array array)
                {
                    int hash = array.Length;
                    foreach (object item in array)
                    {
                        if (nodesRemaining <= 0) break;
                        nodesRemaining--;
                        hash = hash * 31 + GenericHashParamIntrinsic(item, ref nodesRemaining);
                    }
                    return hash;
                }
                return o.GetHashCode();
            }

            public static int GenericComparisonIntrinsicBiModal<T>(T x, T y)
            {
                object a = x, b = y;
                if (a == null) return b == null ? 0 : -1;
                if (b == null) return 1;
                if (a is Array left && b is Array right)
                {
                    if (left.Length != right.Length) return left.Length.CompareTo(right.Length);
                    for (int i = 0; i < left.Length; i++)
                    {
                        int c = GenericComparisonIntrinsicBiModal(left.GetValue(i), right.GetValue(i));
                        if (c != 0) return c;
                    }
                    return 0;
                }
                if (a is IComparable comparable) return comparable.CompareTo(b);
                throw new ArgumentException("The type " + a.GetType() + " does not support comparison.");
            }

            public static bool GenericEqualityIntrinsic<T>(T x, T y)
            {
                object a = x, b = y;
                if (ReferenceEquals(a, b)) return true;
                if (a == null || b == null) return false;
                if (a is Array left && b is Array right)
                {
                    if (left.Length != right.Length) return false;
                    for (int i = 0; i < left.Length; i++)
                        if (!GenericEqualityIntrinsic(left.GetValue(i), right.GetValue(i))) return false;
                    return true;
                }
                return a.Equals(b);
            }
        }

        public static class IntrinsicFunctions
        {
            public static bool TypeTestGeneric<T>(object source)
            {
                return source is T;
            }

            public static T UnboxGeneric<T>(object source)
            {
                return (T)source;
            }
        }
    }

    public static class Pervasives
    {
        public static AsyncBuilder @async { get; } = new AsyncBuilder();

        /// <summary>
        /// Gives the function that prints the format on one line, its %A replaced by the argument.
        /// T is FastFunc of the argument's type to Unit.
        /// </summary>
        public static T printfn<T>(Format<T, TextWriter, Unit, Unit> format)
        {
            // Only the first generic argument of T is taken, so only a format whose printer takes
            // one argument works in this stub. With no argument T is Unit, which has no generic
            // arguments, so the index throws where F# printfn prints at once. With two arguments
            // the cast of the one-argument printer to T throws.
            Type argument = typeof(T).GetGenericArguments()[0];
            return (T)Activator.CreateInstance(typeof(LinePrinter<>).MakeGenericType(argument), format.Value);
        }

        private sealed class LinePrinter<A> : FastFunc<A, Unit>
        {
            private readonly string format;

            public LinePrinter(string format)
            {
                this.format = format;
            }

            public override Unit Invoke(A value)
            {
                // Every %A gets this same value, and any other specifier such as %s or %d stays in
                // the text as written; F# printfn takes one argument per specifier and formats
                // each.
                Console.Out.WriteLine(format.Replace("%A", Show(value)));
                return null;
            }
        }

        /// <summary>A value as F# prints it: strings quoted, arrays [|a; b|], union cases by name and payload.</summary>
        internal static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string text) return "\"" + text + "\"";
            if (value is Array array) return "[|" + string.Join("; ", array.Cast<object>().Select(Show)) + "|]";
            Type type = value.GetType();
            if (!IsUnion(type) && !IsUnion(type.DeclaringType)) return value.ToString();
            string name = type.Name.StartsWith("_") ? type.Name.Substring(1) : type.Name;
            IEnumerable<string> fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Select(field => " " + Show(field.GetValue(value)));
            return name + string.Concat(fields);
        }

        private static bool IsUnion(Type type)
        {
            return type != null && type.GetCustomAttributes(typeof(CompilationMappingAttribute), false)
                .Cast<CompilationMappingAttribute>().Any(a => a.SourceConstructFlags == SourceConstructFlags.SumType);
        }
    }
}
