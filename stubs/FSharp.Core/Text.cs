// Stand-in for the old F# 1.9 core library (FSharp.Core), namespace Microsoft.FSharp.Text:
// the printf format types that ClientApp's sources call.
namespace Microsoft.FSharp.Text
{
    /// <summary>A printf format string, typed by the printer it gives.</summary>
    public class Format<TPrinter, TState, TResidue, TResult>
    {
        public Format(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class Format<TPrinter, TState, TResidue, TResult, TTuple> : Format<TPrinter, TState, TResidue, TResult>
    {
        public Format(string value) : base(value)
        {
        }
    }
}
