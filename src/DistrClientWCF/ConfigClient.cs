/*
 * Exposes client settings read from ClientApp.Startup and groups app settings by node number. A
 * node's settings are the keys that begin with "node" followed by its number and no further digit.
 * FindNodeKeys picks those keys from AppSettings.AllKeys in their existing order, and nArr and
 * NodeList turn them into the matching values, as an array or as an F# list. The nested FastFunc
 * classes are the function objects these F# collection calls take. The two range closures map
 * every node number from 1 to numberOfNodes onto nArr or NodeList.
 */
using System;
using System.Collections.Specialized;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace DistrClientWCF
{
    public static class ConfigClient
    {

        /// <summary>
        /// Every lookup in this class indexes this collection with a key taken from its own
        /// AllKeys, so each lookup finds a present key. For a key with several values,
        /// NameValueCollection returns them joined with commas.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get { return ClientApp.Startup.AppSettings; }
        }
        public static string myNetBinding
        {
            get { return ClientApp.Startup.NetBindingName; }
        }
        public static string fileSerPath
        {
            get { return ClientApp.Startup.FileSerPath; }
        }
        public static string fileName
        {
            get { return ClientApp.Startup.FileName; }
        }
        public static string connStr
        {
            get { return ClientApp.Startup.ConnectionString; }
        }
        /// <summary>
        /// Upper bound for the node ranges built below; RangeInt32(1, 1, n) is inclusive, so 0 or a
        /// negative count gives an empty range.
        /// </summary>
        public static int numberOfNodes
        {
            get { return ClientApp.Startup.NodeCount; }
        }
        public static String[] AllKeys
        {
            get { return ClientApp.Startup.SettingKeys; }
        }
        /// <summary>
        /// Matches "node" + i when no digit follows, so for i = 1 the key "node1a" matches and
        /// "node10", "node12" do not.
        /// </summary>
        public static bool predicate<T>(T x,int i)
        {
            // Worked example for i = 2 with keys node2, node2b, node20 and xnode2: only node2 and
            // node2b match. The "^" excludes xnode2 and the lookahead excludes node20, while a
            // bare "node2" matches because the lookahead also succeeds at the end of the string.
            return System.Text.RegularExpressions.Regex.IsMatch(x.ToString(), "^node" + Convert.ToString(i) + "(?![0-9])");
        }
        public static String[] FindNodeKeys(int i)
        {
            // The result keeps the order of AllKeys; an empty array comes back when no key
            // matches.
            return Array.FindAll(AppSettings.AllKeys, delegate(String obj) { return predicate(obj,i); });
        }
        /// <summary>
        /// Builds the list by indexing findKeys(i) from 1 to its length, calling findKeys once per
        /// element plus once for the length.
        /// </summary>
        public static List<String> arrToList(FastFunc<int, String[]> findKeys, int i)
        {
            // Seq.delay defers building the sequence, but to_list forces it at once. With keys
            // node3 and node3a, the range is 1..2 and the list is [findKeys(3)[0];
            // findKeys(3)[1]]; with no keys the range 1..0 is empty and so is the list.
            return Seq.to_list<string>(Seq.delay<string>(new NodeValueSeqClosure(findKeys, i)));
        }
        public static List<String> NodeList(int i)
        {
            // Same values as nArr(i), but as an F# list: keys come through NodeKeyArrFactory and
            // arrToList, then each key is replaced by its setting.
            return ListModule.map<string,string>(new AppSettingListLookup(),arrToList(new NodeKeyArrFactory(), i));
        }
        public static List<List<String>> nodeAddress
        {
            get { return ClientApp.Startup.NodeAddressList; }
        }

        public static String[] nArr(int i)
        {
            return ArrayModule.map<string,string>(new AppSettingLookup(),FindNodeKeys(i));
        }
        public static string[][] ArrOfnodeAddress
        {
            get { return ClientApp.Startup.NodeAddressArray; }
        }

        [Serializable()]
        internal class NodeIndexRangeClosure : FastFunc<Unit, System.Collections.Generic.IEnumerable<String[]>>
        {
            public NodeIndexRangeClosure()
            {
            }
            public override System.Collections.Generic.IEnumerable<String[]> Invoke(Unit dummy)
            {
                // Each invocation reads numberOfNodes again; Seq.map is lazy, so nArr(k) runs only
                // when element k is enumerated.
                return Seq.map<int, String[]>(new NodeArrFactory(), Operators.OptimizedRanges.RangeInt32(1, 1, ConfigClient.numberOfNodes));
            }
        }

        [Serializable()]
        internal class NodeArrFactory : FastFunc<int, String[]>
        {
            public NodeArrFactory()
            {
            }
            public override string[] Invoke(int i)
            {
                return ConfigClient.nArr(i);
            }
        }

        [Serializable()]
        internal class AppSettingLookup : FastFunc<string, string>
        {
            public AppSettingLookup()
            {
            }
            public override string Invoke(string x)
            {
                return ConfigClient.AppSettings[x];
            }
        }

        [Serializable()]
        internal class NodeListRangeClosure : FastFunc<Unit, System.Collections.Generic.IEnumerable<List<string>>>
        {
            public NodeListRangeClosure()
            {
            }
            public override System.Collections.Generic.IEnumerable<List<string>> Invoke(Unit dummy)
            {
                // List counterpart of NodeIndexRangeClosure: yields NodeList(1) through
                // NodeList(numberOfNodes), each computed on enumeration.
                return Seq.map<int, List<string>>(new NodeListFactory(), Operators.OptimizedRanges.RangeInt32(1, 1, ConfigClient.numberOfNodes));
            }
        }

        [Serializable()]
        internal class NodeListFactory : FastFunc<int, List<string>>
        {
            public NodeListFactory()
            {
            }
            public override List<string> Invoke(int i)
            {
                return ConfigClient.NodeList(i);
            }
        }

        [Serializable()]
        internal class NodeKeyArrFactory : FastFunc<int, String[]>
        {
            public NodeKeyArrFactory()
            {
            }
            public override string[] Invoke(int d)
            {
                return ConfigClient.FindNodeKeys(d);
            }
        }

        [Serializable()]
        internal class AppSettingListLookup : FastFunc<string, string>
        {
            public AppSettingListLookup()
            {
            }
            public override string Invoke(string x)
            {
                return ConfigClient.AppSettings[x];
            }
        }

        [Serializable()]
        internal class NodeValueSeqClosure : FastFunc<Unit, System.Collections.Generic.IEnumerable<string>>
        {
            /// <summary>
            /// Captured so the deferred sequence can call the provider later with the same node
            /// number.
            /// </summary>
            public FastFunc<int, string[]> nodeArrProvider;
            public int i;

            public NodeValueSeqClosure(FastFunc<int, string[]> nodeArrProvider, int i)
            {
                this.nodeArrProvider = nodeArrProvider;
                this.i = i;
            }
            public override System.Collections.Generic.IEnumerable<string> Invoke(Unit dummy)
            {
                // The array is fetched here only for its length; each element is then read by
                // NodeValueIndexClosure, which fetches the array again.
                return Seq.map<int, string>(new NodeValueIndexClosure(nodeArrProvider, i), Operators.OptimizedRanges.RangeInt32(1, 1, nodeArrProvider.Invoke(i).Length));
            }
        }

        [Serializable()]
        internal class NodeValueIndexClosure : FastFunc<int, string>
        {
            public FastFunc<int, string[]> findKeys;
            public int i;

            public NodeValueIndexClosure(FastFunc<int, string[]> findKeys, int i)
            {
                this.findKeys = findKeys;
                this.i = i;
            }
            /// <summary>
            /// j counts from 1 to match the range in NodeValueSeqClosure, hence the j - 1 index.
            /// The indices stay in bounds only while findKeys(i) keeps returning an array of the
            /// same length.
            /// </summary>
            public override string Invoke(int j)
            {
                // Re-evaluates findKeys(i) on every element, so the key search runs again each time.
                return findKeys.Invoke(i)[j - 1];
            }
        }
    }
}
