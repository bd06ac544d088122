/*
 * Reads node endpoint addresses from application settings, grouping keys by node index with a
 * "node<i>" pattern. It builds one deferred Async per node group, and each Async hands that
 * group's replica addresses to MaybeWithExc.tryfindArrWithExc. The predicate it passes is built
 * from a curried channel task and a channel resolver. Channels come from one shared ChannelFactory
 * held by ClientApp.ClientStartup, which is locked while each channel is created. Most
 * configuration and result properties are read through from ClientStartup on every access. The
 * helpers turn values, options and exceptions into F# Choice values and fold option results into
 * one string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using static MaybeWithException;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using WcfServiceLibraryVFP;
using FSharp = Microsoft.FSharp.Core;
using Operators = Microsoft.FSharp.Core.Operators;

public static partial class DistArrOfWcfClient
{
  public static partial class RunClientArr
  {
    /// <summary>
    /// Gets a channel from the channel function for nodeUri and sends a test string built from
    /// nodeUri and the calling managed thread id, so each reply shows which thread made the call.
    /// The reply is printed with the "%A" format. Exceptions from channel creation or from
    /// MyOperation1 are not caught here and reach the caller.
    /// </summary>
    public static void channelTask(string nodeUri, FSharp.FastFunc<string, IService1> channel)
    {
      FSharp.FastFunc<string, Unit> printfn = Pervasives.printfn<FSharp.FastFunc<string, Unit>>(new Microsoft.FSharp.Text.Format<FSharp.FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("Opened results arr and threadId: %A"));
      string res = channel.Invoke(nodeUri).MyOperation1("Test from " + nodeUri + "  " + System.Threading.Thread.CurrentThread.ManagedThreadId);
      printfn.Invoke(res);
    }

    /// <summary>
    /// Read from ClientApp.ClientStartup.ClientResults on every access.
    /// </summary>
    public static MaybeWithExc.OptionWithExc<string>[] result
    {
      get { return ClientApp.ClientStartup.ClientResults; }
    }

    /// <summary>
    /// "5" gives the first Choice case and "6" the second. Any other string, null included, falls
    /// to default and throws MatchFailureException.
    /// </summary>
    public static FSharp.Choice<string, string> SelectChoice(string x)
    {
      switch (x)
      {
        case "5":
          return new FSharp.Choice<string, string>._Choice2_1(x);
        case "6":
          return new FSharp.Choice<string, string>._Choice2_2(x);
        default:
          throw new MatchFailureException("DistArrOfWcfClient.fs", 171, 11);
      }
    }

    /// <summary>
    /// Appending to an empty array yields a one-element array holding ex in the second Choice case.
    /// U only fixes the type of the unused first case.
    /// </summary>
    public static FSharp.Choice<U, T>[] WrapAsErrorArray<T, U>(T ex)
    {
      return ArrayModule.append<FSharp.Choice<U, T>>(new FSharp.Choice<U, T>[0], new FSharp.Choice<U, T>[] { new FSharp.Choice<U, T>._Choice2_2(ex) });
    }

    /// <summary>
    /// Str maps to the first Choice case and ExcArr to the second. The else branch relies on myOpt
    /// having just these two cases.
    /// </summary>
    public static FSharp.Choice<string, Exception[]> genOpt(myOpt x)
    {
      if (x.IsStr())
      {
        return new FSharp.Choice<string, Exception[]>._Choice2_1(x.Str1);
      }
      else
      {
        return new FSharp.Choice<string, Exception[]>._Choice2_2(x.ExcArr1);
      }
    }

    public static FSharp.Choice<string, Exception[]> LastChoice
    {
      get { return ClientApp.ClientStartup.AggregateResult; }
    }

    /// <summary>
    /// Uses the same mapping as genOpt, so both give equal results for the same input.
    /// </summary>
    public static FSharp.Choice<string, Exception[]> genChoice(myOpt x)
    {
      if (x.IsStr())
      {
        return new FSharp.Choice<string, Exception[]>._Choice2_1(x.Str1);
      }
      else
      {
        return new FSharp.Choice<string, Exception[]>._Choice2_2(x.ExcArr1);
      }
    }

    /// <summary>
    /// Any exception thrown by f becomes the second Choice case instead of propagating, so a caller
    /// gets a value for every input.
    /// </summary>
    public static FSharp.Choice<U, Exception> trylet<T, U>(FSharp.FastFunc<T, U> f, T x)
    {
      FSharp.Choice<U, Exception> res;
      try
      {
        res = new FSharp.Choice<U, Exception>._Choice2_1(f.Invoke(x));
      }
      catch (Exception e)
      {
        res = new FSharp.Choice<U, Exception>._Choice2_2(e);
      }
      return res;
    }

    /// <summary>
    /// None throws "No node opened " and ExceptionCase throws a new Exception. Some returns its
    /// value.
    /// </summary>
    public static T UnwrapOrRaise<T>(MaybeWithExc.OptionWithExc<T> x)
    {
      if (x is MaybeWithExc.OptionWithExc<T>._None)
      {
        return Operators.raise<T>(new Exception("No node opened "));
      }
      else if (x is MaybeWithExc.OptionWithExc<T>.ExceptionCase)
      {
        var e = ((MaybeWithExc.OptionWithExc<T>.ExceptionCase)x)._Exc1;
        // Only the message is carried over; the new exception keeps neither the original type, the
        // stack trace nor the inner exception.
        return Operators.raise<T>(new Exception(e.Message));
      }
      else
      {
        return ((MaybeWithExc.OptionWithExc<T>._Some)x)._Some1;
      }
    }

    /// <summary>
    /// x is invoked and unwrapped right away, so a None or failed lookup throws here and not later.
    /// After that, each call of the returned function reports its exceptions as Choice values.
    /// </summary>
    public static FSharp.FastFunc<T, FSharp.Choice<U, Exception>>
      ResolveSafeFunction<T, U>(FSharp.FastFunc<string, MaybeWithExc.OptionWithExc<FSharp.FastFunc<T, U>>> x, string acc)
    {
      return new SafeInvoker<T, U>(UnwrapOrRaise(x.Invoke(acc)));
    }

    /// <summary>
    /// onValue of what extract gives, or onError of the message when extract throws.
    /// </summary>
    public static U protect<T, U, V>(FSharp.FastFunc<T, U> onValue, FSharp.FastFunc<string, U> onError, FSharp.FastFunc<V, T> extract, V x)
    {
      // Only extract runs inside the try. An exception thrown by onValue or onError propagates to
      // the caller and is not routed to onError.
      T value;
      try
      {
        value = extract.Invoke(x);
      }
      catch (Exception e)
      {
        return onError.Invoke(e.Message);
      }
      return onValue.Invoke(value);
    }

    public static string DefaultNode
    {
      get { return ClientApp.ClientStartup.EmptyText; }
    }

    public static string resAggr
    {
      get { return ClientApp.ClientStartup.AggregatedText; }
    }

    /// <summary>
    /// A two-argument fold step. Example with acc "a": Some "b" gives "ab", None gives "aNo node
    /// opened ", and an ExceptionCase with message "m" gives "am", because UnwrapOrRaise rethrows
    /// and protect passes the message to the error branch.
    /// </summary>
    internal class ProtectedAccumulator : FSharp.OptimizedClosures.FastFunc2<string, MaybeWithExc.OptionWithExc<string>, string>
    {
      public ProtectedAccumulator()
      {
      }

      public override string Invoke(string acc, MaybeWithExc.OptionWithExc<string> x)
      {
        return RunClientArr.protect<string, string, MaybeWithExc.OptionWithExc<string>>(new AccumulatorAppender(acc), new AccumulatorPrepender(acc), new OptionUnwrapper(), x);
      }
    }

    /// <summary>
    /// Wraps UnwrapOrRaise so that None and ExceptionCase throw inside protect's try, where the
    /// error branch catches them.
    /// </summary>
    internal class OptionUnwrapper : FSharp.FastFunc<MaybeWithExc.OptionWithExc<string>, string>
    {
      public OptionUnwrapper()
      {
      }

      public override string Invoke(MaybeWithExc.OptionWithExc<string> option)
      {
        return RunClientArr.UnwrapOrRaise<string>(option);
      }
    }

    /// <summary>
    /// The error branch of ProtectedAccumulator. It returns acc followed by the exception message,
    /// which is the same concatenation AccumulatorAppender uses.
    /// </summary>
    internal class AccumulatorPrepender : FSharp.FastFunc<string, string>
    {
      public string acc;

      public AccumulatorPrepender(string acc)
      {
        this.acc = acc;
      }

      public override string Invoke(string x)
      {
        return acc + x;
      }
    }

    /// <summary>
    /// The value branch of ProtectedAccumulator. It returns acc followed by the unwrapped string.
    /// </summary>
    internal class AccumulatorAppender : FSharp.FastFunc<string, string>
    {
      public string acc;

      public AccumulatorAppender(string acc)
      {
        this.acc = acc;
      }

      public override string Invoke(string x)
      {
        return acc + x;
      }
    }

    /// <summary>
    /// Every Invoke goes through trylet, so no exception from wrappedFunc leaves this closure.
    /// </summary>
    internal class SafeInvoker<T, U> : FSharp.FastFunc<T, FSharp.Choice<U, Exception>>
    {
      public FSharp.FastFunc<T, U> wrappedFunc;

      public SafeInvoker(FSharp.FastFunc<T, U> func)
      {
        wrappedFunc = func;
      }

      public override FSharp.Choice<U, Exception> Invoke(T value)
      {
        return RunClientArr.trylet<T, U>(wrappedFunc, value);
      }
    }

    /// <summary>
    /// Because it derives from FastFunc2, this closure can be passed where a curried string -&gt;
    /// channel function -&gt; Unit is expected, such as the channelTask parameter of allWcfArr.
    /// </summary>
    internal class ChannelTaskInvoker : FSharp.OptimizedClosures.FastFunc2<string, FSharp.FastFunc<string, IService1>, Unit>
    {
      public ChannelTaskInvoker()
      {
      }

      public override Unit Invoke(string nodeUri, FSharp.FastFunc<string, IService1> channel)
      {
        RunClientArr.channelTask(nodeUri, channel);
        // F# represents the unit value as null, so null is the unit result here.
        return null;
      }
    }

    /// <summary>
    /// A two-case union: Str carries a string and ExcArr carries an exception array. The Tag values
    /// are 0 and 1. Equality, ordering and hashing are structural.
    /// </summary>
    [FSharp.CompilationMappingAttribute(FSharp.SourceConstructFlags.SumType)]
    [Serializable]
    public abstract class myOpt : IComparable, FSharp.IStructuralHash
    {
      public const int tag_Str = 0;
      public const int tag_ExcArr = 1;

      [DebuggerNonUserCode]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          // Any instance that is not _ExcArr reports the Str tag.
          if (this is myOpt._ExcArr)
          {
            return tag_ExcArr;
          }
          return tag_Str;
        }
      }

      [DebuggerNonUserCode]
      public myOpt()
      {
      }

      [DebuggerNonUserCode]
      public bool IsStr()
      {
        return this is myOpt._Str;
      }

      /// <summary>
      /// Casts to _Str, so reading it on an ExcArr instance throws InvalidCastException. Check
      /// IsStr first, as genOpt does.
      /// </summary>
      [FSharp.CompilationMappingAttribute(FSharp.SourceConstructFlags.Field, 0, 0)]
      [DebuggerNonUserCode]
      public string Str1
      {
        [DebuggerNonUserCode]
        get
        {
          return ((myOpt._Str)this)._Str1;
        }
      }

      [FSharp.CompilationMappingAttribute(FSharp.SourceConstructFlags.UnionCase, 0)]
      [DebuggerNonUserCode]
      public static myOpt Str(string Str1)
      {
        return new myOpt._Str(Str1);
      }

      [DebuggerNonUserCode]
      public bool IsExcArr()
      {
        return this is myOpt._ExcArr;
      }

      /// <summary>
      /// Casts to _ExcArr, so reading it on a Str instance throws InvalidCastException.
      /// </summary>
      [FSharp.CompilationMappingAttribute(FSharp.SourceConstructFlags.Field, 1, 0)]
      [DebuggerNonUserCode]
      public Exception[] ExcArr1
      {
        [DebuggerNonUserCode]
        get
        {
          return ((myOpt._ExcArr)this)._ExcArr1;
        }
      }

      [FSharp.CompilationMappingAttribute(FSharp.SourceConstructFlags.UnionCase, 1)]
      [DebuggerNonUserCode]
      public static myOpt ExcArr(Exception[] ExcArr1)
      {
        return new myOpt._ExcArr(ExcArr1);
      }

      /// <summary>
      /// Casts obj, so an argument that is not a myOpt throws InvalidCastException. A null obj
      /// reaches the typed overload and gives 1.
      /// </summary>
      public virtual int CompareTo(object obj)
      {
        return this.CompareTo((myOpt)obj);
      }

      /// <summary>
      /// The budget of 18 limits how many nodes the structural hash visits, which bounds the work
      /// for large exception arrays.
      /// </summary>
      public override int GetHashCode()
      {
        int num = 18;
        return ((FSharp.IStructuralHash)this).GetStructuralHashCode(ref num);
      }

      /// <summary>
      /// Each visited node lowers nodesRemaining by one. Once the budget reaches zero, only the
      /// case tag is returned and the payload is not hashed.
      /// </summary>
      public int GetStructuralHashCode(ref int nodesRemaining)
      {
        int result = 0;
        nodesRemaining = nodesRemaining - 1;
        if (this is myOpt._Str)
        {
          result = tag_Str;
          if (nodesRemaining != 0)
          {
            string str1 = ((myOpt._Str)this)._Str1;
            int payloadHash;
            if (str1 != null)
            {
              nodesRemaining = nodesRemaining - 1;
              payloadHash = str1.GetHashCode();
            }
            else
            {
              payloadHash = 0;
            }
            // For Str the tag is 0, so both shift terms are 0 and the result is -1640531527 +
            // payloadHash. A null string adds 0.
            result = -1640531527 + (payloadHash + ((result << 6) + (result >> 2)));
            return result;
          }
          return result;
        }
        result = tag_ExcArr;
        if (nodesRemaining != 0)
        {
          Exception[] exceptions = ((myOpt._ExcArr)this)._ExcArr1;
          // For ExcArr the tag is 1, so (1 << 6) + (1 >> 2) = 64 is added to the constant and the
          // array hash. The array hash draws on the same remaining budget.
          result = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashParamIntrinsic<Exception[]>(exceptions, ref nodesRemaining) + ((result << 6) + (result >> 2)));
          return result;
        }
        return result;
      }

      /// <summary>
      /// Different cases are ordered by tag difference, so any Str sorts before any ExcArr (0 - 1 =
      /// -1). Str payloads compare ordinally, and exception arrays use F# generic comparison.
      /// </summary>
      public int CompareTo(myOpt obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int thisTag = this.Tag;
            int objTag = obj.Tag;
            if (thisTag == objTag)
            {
              if (this is myOpt._Str)
              {
                return string.CompareOrdinal(((myOpt._Str)this)._Str1, ((myOpt._Str)obj)._Str1);
              }
              return LanguagePrimitives.HashCompare.GenericComparisonIntrinsicBiModal<Exception[]>(((myOpt._ExcArr)this)._ExcArr1, ((myOpt._ExcArr)obj)._ExcArr1);
            }
            return thisTag - objTag;
          }
          return 1;
        }
        return -1;
      }

      /// <summary>
      /// The case must match first. Str payloads use the static string.Equals, which is ordinal and
      /// null-tolerant, so two null payloads are equal.
      /// </summary>
      public bool Equals(myOpt obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            int thisTag = this.Tag;
            int objTag = obj.Tag;
            if (thisTag == objTag)
            {
              if (this is myOpt._Str)
              {
                return string.Equals(((myOpt._Str)this)._Str1, ((myOpt._Str)obj)._Str1);
              }
              return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Exception[]>(((myOpt._ExcArr)this)._ExcArr1, ((myOpt._ExcArr)obj)._ExcArr1);
            }
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// A null or non-myOpt argument fails the type test and returns false.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<myOpt>(obj))
        {
          return false;
        }
        return this.Equals(LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<myOpt>(obj));
      }

      /// <summary>
      /// Case class for Str. Its readonly field fixes the payload at construction.
      /// </summary>
      [Serializable]
      public class _Str : myOpt
      {
        public readonly string _Str1;

        [DebuggerNonUserCode]
        public _Str(string _Str1)
        {
          this._Str1 = _Str1;
        }
      }

      /// <summary>
      /// Case class for ExcArr. The array reference is readonly, but its elements can still be
      /// replaced.
      /// </summary>
      [Serializable]
      public class _ExcArr : myOpt
      {
        public readonly Exception[] _ExcArr1;

        [DebuggerNonUserCode]
        public _ExcArr(Exception[] _ExcArr1)
        {
          this._ExcArr1 = _ExcArr1;
        }
      }
    }
  }

  public static partial class DefineClientArr
  {
    /// <summary>
    /// Read from ClientStartup on every access. Every channel in this code comes from this one
    /// factory.
    /// </summary>
    public static ChannelFactory<IService1> cf
    {
      get { return ClientApp.ClientStartup.ServiceChannelFactory; }
    }

    /// <summary>
    /// A channel to the replica at nodeUri; the factory is locked while it is created.
    /// </summary>
    public static IService1 channel(string nodeUri)
    {
      // The Asyncs from allWcfArr can create channels from several threads at once. Locking the
      // factory instance serializes CreateChannel, and any other code that locks cf waits too.
      lock (cf)
      {
        return cf.CreateChannel(new EndpointAddress(nodeUri));
      }
    }

    /// <summary>
    /// Supplies ChannelResolver, so the channel passed to channelTask is built by channel() from
    /// each node URI. T only fixes the result type.
    /// </summary>
    public static MaybeWithExc.BoolWithExcept<T> predicateWithExc<T>(string nodeUri, FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask)
    {
      return MaybeWithException.predicateWithExc<T, FSharp.FastFunc<string, IService1>>(nodeUri, channelTask, new ChannelResolver());
    }

    /// <summary>
    /// Produces one Async per row of ArrOfnodeAddress, in row order. Each row holds the replica
    /// addresses of one node. The Asyncs are not started here.
    /// </summary>
    public static Async<MaybeWithExc.OptionWithExc<string>>[] allWcfArr(FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask)
    {
      return ArrayModule.map<string[], Async<MaybeWithExc.OptionWithExc<string>>>(new NodeArrayAsyncMapper(channelTask), ConfigClient.ArrOfnodeAddress);
    }

    internal class NodeArrayAsyncMapper : FSharp.FastFunc<string[], Async<MaybeWithExc.OptionWithExc<string>>>
    {
      public FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask;

      public NodeArrayAsyncMapper(FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask)
      {
        this.channelTask = channelTask;
      }

      public override Async<MaybeWithExc.OptionWithExc<string>> Invoke(string[] nodeReplicationArr)
      {
        AsyncBuilder builder = Pervasives.@async;
        // Delay defers the body, so no node is contacted until the caller runs the returned Async.
        return builder.Delay<MaybeWithExc.OptionWithExc<string>>(new DelayedTryFind(channelTask, nodeReplicationArr, builder));
      }
    }

    internal class DelayedTryFind : FSharp.FastFunc<Unit, Async<MaybeWithExc.OptionWithExc<string>>>
    {
      public FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask;
      public string[] nodeReplicationArr;
      public AsyncBuilder builder;

      public DelayedTryFind(FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask, string[] nodeReplicationArr, AsyncBuilder builder)
      {
        this.channelTask = channelTask;
        this.nodeReplicationArr = nodeReplicationArr;
        this.builder = builder;
      }

      public override Async<MaybeWithExc.OptionWithExc<string>> Invoke(Unit dummy)
      {
        // The search over the replicas runs synchronously inside the delayed body and Return only
        // wraps its finished result. The thread running the Async is therefore busy for the whole
        // search.
        return builder.Return<MaybeWithExc.OptionWithExc<string>>(MaybeWithExc.tryfindArrWithExc<string, object>(new PredicateWithExcInvoker(channelTask), nodeReplicationArr));
      }
    }

    /// <summary>
    /// Fixes T as object for predicateWithExc and binds channelTask, so tryfindArrWithExc sees a
    /// one-argument predicate over node URIs.
    /// </summary>
    internal class PredicateWithExcInvoker : FSharp.FastFunc<string, MaybeWithExc.BoolWithExcept<object>>
    {
      public FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask;

      public PredicateWithExcInvoker(FSharp.FastFunc<string, FSharp.FastFunc<FSharp.FastFunc<string, IService1>, Unit>> channelTask)
      {
        this.channelTask = channelTask;
      }

      public override MaybeWithExc.BoolWithExcept<object> Invoke(string nodeUri)
      {
        return DefineClientArr.predicateWithExc<object>(nodeUri, channelTask);
      }
    }

    /// <summary>
    /// Adapts channel() to the FastFunc shape that predicateWithExc expects.
    /// </summary>
    internal class ChannelResolver : FSharp.FastFunc<string, IService1>
    {
      public ChannelResolver()
      {
      }

      public override IService1 Invoke(string nodeUri)
      {
        return DefineClientArr.channel(nodeUri);
      }
    }
  }

  /// <summary>
  /// Its properties read through to ClientApp.ClientStartup on every access; the methods derive
  /// node keys and values from aps.
  /// </summary>
  public static class ConfigClient
  {
    public static NameValueCollection aps
    {
      get { return ClientApp.ClientStartup.AppSettings; }
    }

    public static string myNetBinding
    {
      get { return ClientApp.ClientStartup.NetBindingName; }
    }

    public static string fileSerPath
    {
      get { return ClientApp.ClientStartup.FileSerPath; }
    }

    public static string fileName
    {
      get { return ClientApp.ClientStartup.FileName; }
    }

    public static string connStr
    {
      get { return ClientApp.ClientStartup.ConnStr; }
    }

    public static int numberOfNodes
    {
      get { return ClientApp.ClientStartup.NodeCount; }
    }

    /// <summary>
    /// FindNodeKeys reads aps.AllKeys directly and does not use this property.
    /// </summary>
    public static string[] AllKeys
    {
      get { return ClientApp.ClientStartup.ConfigKeys; }
    }

    /// <summary>
    /// Matches "node" + i when no digit follows, so for i = 1 the keys "node1" and "node1a"
    /// match and "node10" does not.
    /// </summary>
    public static bool predicate<T>(T x, int i)
    {
      // x.ToString() throws NullReferenceException when x is null.
      return System.Text.RegularExpressions.Regex.IsMatch(x.ToString(), "^node" + System.Convert.ToString(i) + "(?![0-9])");
    }

    /// <summary>
    /// Lists every app-settings key that belongs to node i. The keys come back in the
    /// order of AllKeys. When no key matches, the result is an empty array, never null.
    /// </summary>
    public static string[] FindNodeKeys(int i)
    {
      return Array.FindAll<string>(aps.AllKeys, new Predicate<string>(new NodeIndexMatcher(i).Invoke));
    }

    /// <summary>
    /// Calls findKeys once for the length and again for every element. A node with 3 keys makes 4
    /// calls, and each call scans all app-settings keys. Seq.to_list forces the whole sequence at
    /// once.
    /// </summary>
    public static Microsoft.FSharp.Collections.List<string> arrToList(FSharp.FastFunc<int, string[]> findKeys, int i)
    {
      return Seq.to_list<string>(Seq.delay<string>(new NodeKeySeqDelay(findKeys, i)));
    }

    public static Microsoft.FSharp.Collections.List<string> NodeListFor(int i)
    {
      // Maps each key of node i to its setting value, keeping key order. The NameValueCollection
      // indexer returns a key's values joined by commas.
      return ListModule.map<string, string>(new AppSettingReader(), arrToList(new NodeKeysFinder(), i));
    }

    public static Microsoft.FSharp.Collections.List<Microsoft.FSharp.Collections.List<string>> nodeAddress
    {
      get { return ClientApp.ClientStartup.NodeLists; }
    }

    public static string[] nArr(int i)
    {
      // Does the same as NodeListFor but returns an array and calls FindNodeKeys only once.
      return ArrayModule.map<string, string>(new AppSettingLookup(), FindNodeKeys(i));
    }

    public static string[][] ArrOfnodeAddress
    {
      get { return ClientApp.ClientStartup.ConfigRows; }
    }

    internal class NodeArraySeqProducer : FSharp.FastFunc<Unit, IEnumerable<string[]>>
    {
      public NodeArraySeqProducer()
      {
      }

      /// <summary>
      /// Lazy: numberOfNodes is read when Invoke runs, and nArr runs per element as the sequence is
      /// enumerated. With 3 nodes the sequence yields nArr(1), nArr(2) and nArr(3); with 0 the
      /// range 1..0 is empty.
      /// </summary>
      public override IEnumerable<string[]> Invoke(Unit dummy)
      {
        return Seq.map<int, string[]>(new NodeArrayMapper(), Operators.OptimizedRanges.RangeInt32(1, 1, ConfigClient.numberOfNodes));
      }
    }

    internal class NodeArrayMapper : FSharp.FastFunc<int, string[]>
    {
      public NodeArrayMapper()
      {
      }

      public override string[] Invoke(int i)
      {
        return ConfigClient.nArr(i);
      }
    }

    internal class AppSettingLookup : FSharp.FastFunc<string, string>
    {
      public AppSettingLookup()
      {
      }

      public override string Invoke(string x)
      {
        return ConfigClient.aps[x];
      }
    }

    internal class NodeListSeqProducer : FSharp.FastFunc<Unit, IEnumerable<Microsoft.FSharp.Collections.List<string>>>
    {
      public NodeListSeqProducer()
      {
      }

      public override IEnumerable<Microsoft.FSharp.Collections.List<string>> Invoke(Unit dummy)
      {
        // Yields NodeListFor(1) through NodeListFor(numberOfNodes) with the same laziness as
        // NodeArraySeqProducer.
        return Seq.map<int, Microsoft.FSharp.Collections.List<string>>(new NodeListMapper(), Operators.OptimizedRanges.RangeInt32(1, 1, ConfigClient.numberOfNodes));
      }
    }

    internal class NodeListMapper : FSharp.FastFunc<int, Microsoft.FSharp.Collections.List<string>>
    {
      public NodeListMapper()
      {
      }

      public override Microsoft.FSharp.Collections.List<string> Invoke(int i)
      {
        return ConfigClient.NodeListFor(i);
      }
    }

    /// <summary>
    /// Adapts FindNodeKeys for arrToList's findKeys parameter.
    /// </summary>
    internal class NodeKeysFinder : FSharp.FastFunc<int, string[]>
    {
      public NodeKeysFinder()
      {
      }

      public override string[] Invoke(int i)
      {
        return ConfigClient.FindNodeKeys(i);
      }
    }

    /// <summary>
    /// Adapts the aps indexer to a FastFunc for the ListModule.map call in NodeListFor.
    /// </summary>
    internal class AppSettingReader : FSharp.FastFunc<string, string>
    {
      public AppSettingReader()
      {
      }

      public override string Invoke(string x)
      {
        return ConfigClient.aps[x];
      }
    }

    internal class NodeKeySeqDelay : FSharp.FastFunc<Unit, IEnumerable<string>>
    {
      public FSharp.FastFunc<int, string[]> KeysFinder;
      public int NodeIndex;

      public NodeKeySeqDelay(FSharp.FastFunc<int, string[]> keysFinder, int nodeIndex)
      {
        this.KeysFinder = keysFinder;
        this.NodeIndex = nodeIndex;
      }

      public override IEnumerable<string> Invoke(Unit dummy)
      {
        // The range 1..n, with n the current key count, drives the indices. With no keys the range
        // 1..0 is empty and yields nothing.
        return Seq.map<int, string>(new NodeKeyAtIndex(KeysFinder, NodeIndex), Operators.OptimizedRanges.RangeInt32(1, 1, KeysFinder.Invoke(NodeIndex).Length));
      }
    }

    internal class NodeKeyAtIndex : FSharp.FastFunc<int, string>
    {
      public FSharp.FastFunc<int, string[]> KeysFinder;
      public int NodeIndex;

      public NodeKeyAtIndex(FSharp.FastFunc<int, string[]> keysFinder, int nodeIndex)
      {
        this.KeysFinder = keysFinder;
        this.NodeIndex = nodeIndex;
      }

      public override string Invoke(int j)
      {
        // j runs from 1, so j - 1 gives the zero-based array index. The keys are looked up again
        // for every element.
        return KeysFinder.Invoke(NodeIndex)[j - 1];
      }
    }

    /// <summary>
    /// Binds the node index, so Array.FindAll's one-argument Predicate can call predicate(obj, i).
    /// </summary>
    internal sealed class NodeIndexMatcher
    {
      public int NodeIndex;

      public NodeIndexMatcher(int nodeIndex)
      {
        this.NodeIndex = nodeIndex;
      }

      internal bool Invoke(string obj)
      {
        return ConfigClient.predicate<string>(obj, NodeIndex);
      }
    }
  }
}
