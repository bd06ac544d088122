namespace ClientApp
{
	internal static class SearchDefaults
	{
		/// <summary>
		/// Evaluated once, when the class is first used, over the four-item list 0, 0, 0, 0.
		/// </summary>
		internal static readonly MaybeWithException.MaybeWithExc.OptionWithExc<int> FirstHit = MaybeWithException.MaybeWithExc.tryfindWithExc<int, object>(new MaybeWithException.DefaultNodePredicate(), Microsoft.FSharp.Collections.List<int>.Cons(0, Microsoft.FSharp.Collections.List<int>.Cons(0, Microsoft.FSharp.Collections.List<int>.Cons(0, Microsoft.FSharp.Collections.List<int>.Cons(0, Microsoft.FSharp.Collections.List<int>.Empty)))));
	}
}
