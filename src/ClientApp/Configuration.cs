/*
 * Reads client settings from the application's appSettings once and exposes them as static
 * properties. ConfigValues loads every value in its static constructor on first access, and
 * ConfigClient's properties return those cached fields. The node helpers group settings by key
 * prefix: FindNodeKeys picks the keys for one node number, nArr turns them into their values, and
 * the constructor repeats that for nodes 1 through numberOfNodes to build ArrOfnodeAddress.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

public static class Configuration
{
    public static class ConfigClient
    {
        public static NameValueCollection AppSettingsCollection
        {
            get { return ClientApp.ConfigValues.AppSettingsCollection; }
        }

        public static string myNetBinding
        {
            get { return ClientApp.ConfigValues.NetBinding; }
        }

        public static string fileSerPath
        {
            get { return ClientApp.ConfigValues.FileSerPath; }
        }

        public static string fileName
        {
            get { return ClientApp.ConfigValues.FileName; }
        }

        public static string connStr
        {
            get { return ClientApp.ConfigValues.ConnStr; }
        }

        public static int numberOfNodes
        {
            get { return ClientApp.ConfigValues.NumberOfNodes; }
        }

        public static string[] AllKeys
        {
            get { return ClientApp.ConfigValues.AllKeys; }
        }

        /// <summary>
        /// Matches "node" + i when no digit follows, so for i = 1 the key "node1" is selected and
        /// "node10" is not.
        /// </summary>
        public static bool predicate<T>(T x, int i)
        {
            // The lookahead rejects only a following digit, so for i = 1 a key such as "node1b"
            // also matches.
            return System.Text.RegularExpressions.Regex.IsMatch(x.ToString(), "^node" + Convert.ToString(i) + "(?![0-9])");
        }

        public static string[] FindNodeKeys(int i)
        {
            // Keys come back in the collection's own order, so each node's values keep that order
            // too.
            return Array.FindAll(AppSettingsCollection.AllKeys, x => predicate(x, i));
        }

        public static string[] nArr(int i)
        {
            return Array.ConvertAll(FindNodeKeys(i), x => AppSettingsCollection[x]);
        }

        public static string[][] ArrOfnodeAddress
        {
            // Row 0 holds node 1's values; with numberOfNodes = 2 and keys node1, node1b and node2
            // this is [[value of node1, value of node1b], [value of node2]].
            get { return ClientApp.ConfigValues.NodeAddresses; }
        }
    }
}

namespace ClientApp
{
    internal static class ConfigValues
    {
        internal static readonly NameValueCollection AppSettingsCollection;
        internal static readonly string NetBinding;
        internal static readonly string FileSerPath;
        internal static readonly string FileName;
        internal static readonly string ConnStr;
        internal static readonly int NumberOfNodes;
        internal static readonly string[] AllKeys;
        internal static readonly string[][] NodeAddresses;

        static ConfigValues()
        {
            // Must run first, because the lines below read settings through
            // ConfigClient.AppSettingsCollection, which returns this field.
            AppSettingsCollection = ConfigurationManager.AppSettings;
            NetBinding = Configuration.ConfigClient.AppSettingsCollection["myNetBinding"];
            FileSerPath = Configuration.ConfigClient.AppSettingsCollection["fileSerPath"];
            FileName = Configuration.ConfigClient.AppSettingsCollection["fileName"];
            ConnStr = Configuration.ConfigClient.AppSettingsCollection["connStr"];
            // A missing key gives null, which Convert.ToInt32 turns into 0, so no node rows are
            // built.
            NumberOfNodes = Convert.ToInt32(Configuration.ConfigClient.AppSettingsCollection["numberOfNodes"]);
            AllKeys = Configuration.ConfigClient.AppSettingsCollection.AllKeys;

            var nodeAddresses = new List<string[]>();
            // The loop bound is read back through ConfigClient.numberOfNodes, so NumberOfNodes has
            // to be assigned before this loop starts.
            for (int i = 1; i <= Configuration.ConfigClient.numberOfNodes; i++)
            {
                nodeAddresses.Add(Configuration.ConfigClient.nArr(i));
            }
            NodeAddresses = nodeAddresses.ToArray();
        }
    }
}
