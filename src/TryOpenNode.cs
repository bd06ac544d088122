using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Text;
using System.Linq;

public static class TryOpenNode
{
	public static class OpenWithExc
	{
		/// <summary>
		/// Gets the value of the node (assuming no exception), or raises exception if None or Exc
		/// </summary>
		public static T transformResult<T>(OpenedRepNodesWithExc<T> x)
		{
			// A None input throws a plain Exception; for Exc only the message is carried into the
			// new Exception, so the original exception's type, stack trace and inner exceptions
			// are not attached.
			if (x.IsNone()) throw new System.Exception("No node opened ");
			else
				if (x.IsExc()) throw new System.Exception(((OpenedRepNodesWithExc<T>._Exc)x)._Exc1.Message);
			// Both other cases have already thrown, so the cast to _Some cannot fail here.
			return ((OpenedRepNodesWithExc<T>._Some)x)._Some1;
		}
		/// <summary>
		/// Finds first Some - exception is returned (as Exc) over continuing to the next node. This function raises no exception - it returns None if none of the nodes is opened.
		/// </summary>
		public static OpenedRepNodesWithExc<U> tryFindInArrWithExc<T, U>(FastFunc<T, OpenedRepNodesWithExc<U>> f, T[] arr)
		{
			// The scan starts at index 0. For three addresses where f gives None, Exc, Some, the
			// result is the Exc from the second, and f is never called on the third.
			FastFunc<int, OpenedRepNodesWithExc<U>> _f =
				new FirstMatchFinder<U, T>(f, arr);
			// An empty array returns None at once.
			return _f.Invoke(0);
		}
		/// <summary>
		/// Returns None on None value, Exception on Exception value, and function result on function application result. Function exceptions are not caught.
		/// </summary>
		public static OpenedRepNodesWithExc<U> continueWith<T, U>(FastFunc<T, U> channelTask, OpenedRepNodesWithExc<T> nodeValue)
		{
			// A None input yields the shared None of the target type, and channelTask is not
			// called.
			if (nodeValue.IsNone())
			{
				return OpenedRepNodesWithExc<U>.None;
			}
			else if (nodeValue.IsExc())
			{
				// The same exception object is passed through, only re-wrapped under the new type
				// argument U.
				return new OpenedRepNodesWithExc<U>._Exc(((OpenedRepNodesWithExc<T>._Exc)nodeValue)._Exc1);
			}
			else
				return new OpenedRepNodesWithExc<U>._Some(channelTask.Invoke(((OpenedRepNodesWithExc<T>._Some)nodeValue)._Some1));
		}
		/// <summary>
		/// Runs tres on x and returns its result as the first choice; any exception it throws is
		/// caught and returned as the second choice, so this call does not throw from tres.
		/// </summary>
		public static Choice<U, Exception> tryChoiceExc<T, U>(FastFunc<T, U> tres, T x)
		{
			try { return new Choice<U, Exception>._Choice2_1(tres.Invoke(x)); }
			catch (System.Exception e) { return new Choice<U, Exception>._Choice2_2(e); }
		}
		/// <summary>
		/// Passes a success value on to f; a failure is passed on as it is and f is not run.
		/// </summary>
		public static Choice<U, E> bindE<T, E, U>(Choice<T, E> x, FastFunc<T, Choice<U, E>> f)
		{
			if (x is Choice<T, E>._Choice2_1 success) return f.Invoke(success._Choice2_11);
			// A two-way Choice that is not the first case must be the second, so this cast holds;
			// the failure value is carried over unchanged into a Choice of the new success type U.
			return new Choice<U, E>._Choice2_2(((Choice<T, E>._Choice2_2)x)._Choice2_21);
		}
		/// <summary>
		/// The success text, or the exception's message.
		/// </summary>
		public static string ExtractChoice(Choice<string, Exception> x)
		{
			if (x is Choice<string, Exception>._Choice2_1 success) return success._Choice2_11;
			// For a failure, only the exception's Message is returned, so success text and error
			// text look the same to the caller.
			return ((Choice<string, Exception>._Choice2_2)x)._Choice2_21.Message;
		}
		/// <summary>
		/// A replica is open when its address accepts a connection; opening a basicHttpBinding channel does not touch the network, so this is the check.
		/// </summary>
		public static bool isOpen(string nodeUri)
		{
			// A malformed string makes the Uri constructor throw, and that is not caught here but
			// goes to the caller. When the address has no explicit port, Uri.Port gives the
			// scheme's default (80 for http).
			Uri uri = new Uri(nodeUri);
			using (var client = new System.Net.Sockets.TcpClient())
			{
				// Connect blocks until the connection succeeds or fails; the using block closes
				// the socket on both paths. Only SocketException is mapped to false, and any other
				// exception goes out to the caller.
				try { client.Connect(uri.Host, uri.Port); return true; }
				catch (System.Net.Sockets.SocketException) { return false; }
			}
		}
		/// <summary>
		/// None when the replica at nodeUri is not open, Some opened when it is; anything thrown (a malformed address) is returned as Exc.
		/// </summary>
		public static OpenedRepNodesWithExc<T> predicateWithExc<T>(string nodeUri, T opened)
		{
			try { return isOpen(nodeUri) ? new OpenedRepNodesWithExc<T>._Some(opened) : OpenedRepNodesWithExc<T>.None; }
			catch (System.Exception e) { return new OpenedRepNodesWithExc<T>._Exc(e); }
		}

		/// <summary>
		/// Two-case union: Success holds a value, Error holds an exception; equality, ordering and
		/// hashing compare the case first and then the payload.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.SumType)]
		[System.Serializable]
		public abstract class Result<A> : IComparable, IStructuralHash
		{
			[System.Serializable]
			public class _Success : Result<A>
			{
				public readonly A _Success1;
				[DebuggerNonUserCode]
				public _Success(A _Success1) : base() { this._Success1 = _Success1; }
			}

			[System.Serializable]
			public class _Error : Result<A>
			{
				public readonly System.Exception _Error1;
				[DebuggerNonUserCode]
				public _Error(System.Exception _Error1) : base() { this._Error1 = _Error1; }
			}
			/// <summary>
			/// The tag is not stored; Tag works it out from the runtime subclass, so any object
			/// that is not _Error counts as Success.
			/// </summary>
			public const int tag_Success = 0;
			public const int tag_Error = 1;

			[DebuggerNonUserCode]
			public int Tag
			{
				get
				{
					return
						this is _Error ? tag_Error :
						tag_Success;
				}
			}

			[DebuggerNonUserCode]
			public Result() { }

			[DebuggerNonUserCode]
			public bool IsSuccess() { return this is _Success; }

			[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
			[DebuggerNonUserCode]

			public A Success1 { [DebuggerNonUserCode] get { return ((_Success)this)._Success1; } }
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			[DebuggerNonUserCode]

			public static Result<A> Success(A Success1) { return new _Success(Success1); }

			[DebuggerNonUserCode]
			public bool IsError() { return this is _Error; }

			[CompilationMapping(SourceConstructFlags.Field, 1, 0)]
			[DebuggerNonUserCode]

			public System.Exception Error1 { [DebuggerNonUserCode] get { return ((_Error)this)._Error1; } }
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			[DebuggerNonUserCode]
			public static Result<A> Error(System.Exception Error1) { return new _Error(Error1); }

			public virtual int CompareTo(object obj) { return CompareTo((Result<A>)obj); }
			/// <summary>
			/// The seed 18 is a budget of nodes that structural hashing may visit, which keeps
			/// hashing of deep payloads bounded.
			/// </summary>
			public override int GetHashCode() { int tmp = 18; return ((IStructuralHash)(this)).GetStructuralHashCode(ref tmp); }

			public int GetStructuralHashCode(ref int nodesRemaining)
			{
				int res = 0;
				// The budget is used up before the payload is looked at; once it reaches zero,
				// only the tag is returned.
				--nodesRemaining;
				if (this is _Success)
				{
					res = tag_Success;
					if (nodesRemaining != 0)
					{
						{
							var _Success1 = ((_Success)this)._Success1;
							// Mixes the payload hash with the tag: hash + (res << 6) + (res >> 2)
							// + -1640531527. For the Success tag 0 this is just payloadHash -
							// 1640531527.
							res = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic(_Success1, ref nodesRemaining) + ((res << 6) + (res >> 2)));
						}
					}
				}
				else
				{
					res = tag_Error;
					if (nodesRemaining != 0)
					{
						var _Error1 = ((_Error)this)._Error1;
						// For the Error tag 1, (1 << 6) + (1 >> 2) is 64, so the hash is
						// exceptionHash + 64 - 1640531527.
						res = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic(_Error1, ref nodesRemaining) + ((res << 6) + (res >> 2)));
					}
				}

				return res;
			}

			public int CompareTo(Result<A> obj)
			{
				if (this == null) { return obj == null ? 0 : -1; }
				else if (obj == null) { return 1; }
				else
				{
					// Cases are ordered by tag, so any Success sorts before any Error; only values
					// of the same case compare their payloads.
					var tagA = this is _Error ? tag_Error : tag_Success;
					var tagB = obj is _Error ? tag_Error : tag_Success;
					if (tagA == tagB)
					{
						return
							this is _Success
							? LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal(((_Success)this)._Success1, ((_Success)obj)._Success1)
							: LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal(((_Error)this)._Error1, ((_Error)obj)._Error1);
					}
					else { return tagA.CompareTo(tagB); }
				}
			}
			/// <summary>
			/// Two values are equal only when they are the same case and their payloads are equal
			/// by F# generic equality.
			/// </summary>
			public bool Equals(Result<A> obj)
			{
				if (this == null) { return obj == null; }
				else if (obj == null) { return false; }
				else
				{
					var tagA = this is _Error ? tag_Error : tag_Success;
					var tagB = obj is _Error ? tag_Error : tag_Success;
					if (tagA == tagB)
					{
						return
							this is _Success
							? LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(((_Success)this)._Success1, ((_Success)obj)._Success1)
							: LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(((_Error)this)._Error1, ((_Error)obj)._Error1);
					}
					else return false;
				}
			}
			/// <summary>
			/// Any object that is not a Result&lt;A&gt;, including null, is unequal.
			/// </summary>
			public sealed override bool Equals(object obj)
			{
				var objTypedValue = obj as Result<A>;
				if(objTypedValue == null)
					return false;
				else return Equals(objTypedValue);
			}
		}

		/// <summary>
		/// Function object over a start index that scans arr from that index, applying mapper to
		/// each element until a result is not None.
		/// </summary>
		[Serializable]
		internal class FirstMatchFinder<U, T> : FastFunc<int, OpenedRepNodesWithExc<U>>
		{
			public FastFunc<T, OpenedRepNodesWithExc<U>> mapper;
			public T[] arr;
			public FirstMatchFinder(FastFunc<T, OpenedRepNodesWithExc<U>> mapper, T[] arr)
			{
				this.mapper = mapper;
				this.arr = arr;
			}
			/// <summary>
			/// The array is scanned in order; None results are skipped, and the first Some or Exc
			/// ends the scan. Running past the end gives None, so an array where every element
			/// gives None yields None.
			/// </summary>
			public override OpenedRepNodesWithExc<U> Invoke(int i)
			{
				int index;
				while (true)
				{
					index = i;
					if (index >= arr.Length) 
						return OpenedRepNodesWithExc<U>.None;
					var res = mapper.Invoke(arr[i]);
					if (res.IsNone()) { } // continue in while
					else return HashDispose(res);
					++ i;

				}
			}

			/// <summary>
			/// Only Some or Exc reach here; a new case object with the same payload is built and
			/// returned.
			/// </summary>
			private static OpenedRepNodesWithExc<U> HashDispose(OpenedRepNodesWithExc<U> res)
			{
				if (res.IsExc()) return new OpenedRepNodesWithExc<U>._Exc(((OpenedRepNodesWithExc<U>._Exc)res)._Exc1);
				else
					return new OpenedRepNodesWithExc<U>._Some(((OpenedRepNodesWithExc<U>._Some)res)._Some1);
			}
		}

		/// <summary>
		/// Three-case union for the outcome of trying replicas: Some with a value, None when no
		/// node opened, Exc with an exception. Tags are 0, 1 and 2, in that order.
		/// </summary>
		[CompilationMapping(SourceConstructFlags.SumType)]
		[System.Serializable]
		public abstract class OpenedRepNodesWithExc<T> : IComparable, IStructuralHash
		{
			[System.Serializable]
			public class _Some : OpenedRepNodesWithExc<T>
			{
				public readonly T _Some1;
				[DebuggerNonUserCode]
				public _Some(T _Some1) : base() { this._Some1 = _Some1; }
			}
			[System.Serializable]
			public class _None : OpenedRepNodesWithExc<T>
			{
				[DebuggerNonUserCode]
				public _None() : base() { }
			}
			[System.Serializable]
			public class _Exc : OpenedRepNodesWithExc<T>
			{
				public readonly Exception _Exc1;
				[DebuggerNonUserCode]
				public _Exc(Exception _Exc1) : base() { this._Exc1 = _Exc1; }
			}
			public const int tag_Some = 0;
			public const int tag_None = 1;
			public const int tag_Exc = 2;

			/// <summary>
			/// The None property and get_uniq_None always hand out this one shared instance for
			/// each T.
			/// </summary>
			internal static readonly OpenedRepNodesWithExc<T> None_uniq = new _None();

			[DebuggerNonUserCode]
			public int Tag
			{
				get
				{
					// Exc is tested first and then None; any other subclass counts as Some.
					return
						this is _Exc ? tag_Exc :
						this is _None ? tag_None :
						tag_Some;
				}
			}

			[DebuggerNonUserCode]
			public OpenedRepNodesWithExc() { }

			[DebuggerNonUserCode]
			public bool IsSome() { return this is _Some; }

			[CompilationMapping(SourceConstructFlags.Field, 0, 0)]
			[DebuggerNonUserCode]

			public T Some1 { [DebuggerNonUserCode] get { return ((_Some)this)._Some1; } }
			[CompilationMapping(SourceConstructFlags.UnionCase, 0)]
			[DebuggerNonUserCode]

			public static OpenedRepNodesWithExc<T> Some(T Some1) { return new _Some(Some1); }
			[CompilationMapping(SourceConstructFlags.UnionCase, 1)]
			[DebuggerNonUserCode]

			public static OpenedRepNodesWithExc<T> get_uniq_None() { return None_uniq; }

			[DebuggerNonUserCode]
			public bool IsNone() { return this is _None; }

			[DebuggerNonUserCode]

			public static OpenedRepNodesWithExc<T> None
			{
				get
				{
					return get_uniq_None();
				}
			}

			[DebuggerNonUserCode]
			public bool IsExc() { return this is _Exc; }

			[CompilationMapping(SourceConstructFlags.Field, 2, 0)]
			[DebuggerNonUserCode]

			public Exception Exc1 { [DebuggerNonUserCode] get { return ((_Exc)this)._Exc1; } }
			[CompilationMapping(SourceConstructFlags.UnionCase, 2)]
			[DebuggerNonUserCode]
			public static OpenedRepNodesWithExc<T> Exc(Exception Exc1) { return new _Exc(Exc1); }

			public virtual int CompareTo(object obj) { return CompareTo((OpenedRepNodesWithExc<T>)obj); }
			/// <summary>
			/// Same bounded hashing as Result, starting from a node budget of 18.
			/// </summary>
			public override int GetHashCode() { int tmp = 18; return ((IStructuralHash)this).GetStructuralHashCode(ref tmp); }

			public int GetStructuralHashCode(ref int nodesRemaining)
			{
				int res = 0;
				--nodesRemaining;
				{
					if (this is _Some)
					{
						res = tag_Some;
						if(nodesRemaining != 0) 
						{
							var _Some1 = ((_Some)this)._Some1;
							// For the Some tag 0, the shift terms are 0, so the hash is
							// payloadHash - 1640531527.
							res = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic(_Some1, ref nodesRemaining) + ((res << 6) + (res >> 2)));
						}
					}
					else if (this is _None) { res = tag_None; }
					else
					{
						var _Exc1 = ((_Exc)this)._Exc1;
						res = tag_Exc;
						if (nodesRemaining != 0)
						{
							// For the Exc tag 2, (2 << 6) + (2 >> 2) is 128, so the hash is
							// exceptionHash + 128 - 1640531527. None carries no payload and hashes
							// to its tag 1.
							res = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic(_Exc1, ref nodesRemaining) + ((res << 6) + (res >> 2)));
						}
					}
				}
				return res;
			}

			public int CompareTo(OpenedRepNodesWithExc<T> obj)
			{
				if (this == null) { return obj == null ? 0 : -1; }
				else if (obj == null) { return 1; }
				else
				{
					var tagA = this is _Exc ? tag_Exc : (this is _None ? tag_None : tag_Some);
					var tagB = obj is _Exc ? tag_Exc : (obj is _None ? tag_None : tag_Some);
					if (tagA == tagB)
					{
						if (this is _Some)
						{
							var _Some1 = ((_Some)this)._Some1;
							return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal(_Some1, ((_Some)obj)._Some1);
						}
						// All None values compare equal, whatever instance they are.
						if (this is _None) { return 0; }
						return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal(((_Exc)this)._Exc1, ((_Exc)obj)._Exc1);
					}
					else { return tagA - tagB;}
				}
			}

			/// <summary>
			/// Prints one line to standard output through F# printfn; x is printed only in the None
			/// case, where it stands for what was tried.
			/// </summary>
			public void print_value<U>(U x)
			{
				if(this is _Some)
				{
					Pervasives.printfn<FastFunc<T, Unit>>(new Format<FastFunc<T, Unit>, System.IO.TextWriter, Unit, Unit, T>("This node (from the array) is opened: %A")).Invoke(((_Some)this)._Some1);
					return;
				}
				if (this is _None)
				{
					Pervasives.printfn<FastFunc<U, Unit>>(new Format<FastFunc<U, Unit>, System.IO.TextWriter, Unit, Unit, U>("All nodes are down: %A")).Invoke(x);
					return;
				}
				// For Exc only the exception's Message is printed.
				Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, System.IO.TextWriter, Unit, Unit, string>("Exception- no node opened: %A")).Invoke(((_Exc)this)._Exc1.Message);
			}
			/// <summary>
			/// Same rule as Result.Equals, with the extra case that any two None values are equal.
			/// </summary>
			public bool Equals(OpenedRepNodesWithExc<T> obj)
			{
				if (this == null) { return obj == null; }
				else if (obj == null) { return false; }
				else
				{
					var tagA = this is _Exc ? tag_Exc : (this is _None ? tag_None : tag_Some);
					var tagB = obj is _Exc ? tag_Exc : (obj is _None ? tag_None : tag_Some);
					if (tagA == tagB)
					{
						if (this is _Some)
						{
							var _Some1 = ((_Some)this)._Some1;
							return
								LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(_Some1, ((_Some)obj)._Some1);
						}
						else if (this is _None) { return true; }
						return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(((_Exc)this)._Exc1, ((_Exc)obj)._Exc1);
					}
					else return false;
				}
			}
			/// <summary>
			/// A null or any object of another type is unequal; otherwise the typed Equals decides.
			/// </summary>
			public sealed override bool Equals(object obj)
			{
				var objTypedValue = obj as OpenedRepNodesWithExc<T>;
				if(objTypedValue == null)
					return false;
				else return Equals(objTypedValue);
			}
		}
	}
}
