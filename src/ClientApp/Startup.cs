using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Text;
using WcfServiceLibraryVFP;

namespace ClientApp
{
    /// <summary>
    /// Static holder for the configuration read at startup; RunClient also runs the whole client:
    /// it prints, calls every node and blocks on a key press.
    /// </summary>
    internal static class Startup
    {
        /// The app.config app settings are read.
        internal static NameValueCollection AppSettings;
        /// The key value for myNetBinding is read from app config.
        internal static string NetBindingName;
        /// The value of fileSerPath is read from app config.
        internal static string FileSerPath;
        internal static string FileName;
        internal static string ConnectionString;
        internal static int NodeCount;
        /// An array of all the keys in app config file.
        internal static string[] SettingKeys;
        /// Node address : the values of all keys
        internal static List<List<string>> NodeAddressList;
        internal static string[][] NodeAddressArray;
        /// the channel factory  ChannelFactory<IService1>
        internal static ChannelFactory<IService1> PrimaryChannelFactory;
        /// the second channel factory  ChannelFactory<IService1>
        internal static ChannelFactory<IService1> SecondaryChannelFactory;
        internal static MaybeWithException.MaybeWithExc.OptionWithExc<string>[] ParallelResults;

        public static void RunClient()
        {
            AppSettings = ConfigurationManager.AppSettings;
            // These settings are read through DistrClientWCF.ConfigClient, not through AppSettings
            // above, so the two must stay in step with the same configuration source.
            NetBindingName = DistrClientWCF.ConfigClient.AppSettings["myNetBinding"];
            FileSerPath = DistrClientWCF.ConfigClient.AppSettings["fileSerPath"];
            FileName = DistrClientWCF.ConfigClient.AppSettings["fileName"];
            ConnectionString = DistrClientWCF.ConfigClient.AppSettings["connStr"];
            // Convert.ToInt32 returns 0 for a missing key, which later yields an empty node range;
            // a non-numeric value throws.
            NodeCount = Convert.ToInt32(DistrClientWCF.ConfigClient.AppSettings["numberOfNodes"]);
            SettingKeys = DistrClientWCF.ConfigClient.AppSettings.AllKeys;
            // Each inner list holds the setting values whose keys are "node" plus the node number
            // and no further digit, for node numbers 1 to numberOfNodes.
            NodeAddressList = Seq.to_list<List<string>>(Seq.delay<List<string>>(new DistrClientWCF.ConfigClient.NodeListRangeClosure()));
            NodeAddressArray = Seq.to_array<string[]>(Seq.delay<string[]>(new DistrClientWCF.ConfigClient.NodeIndexRangeClosure()));

            // Prints the number of elements.
            FastFunc<int, Unit> printElements = Pervasives.printfn<FastFunc<int, Unit>>(new Format<FastFunc<int, Unit>, TextWriter, Unit, Unit, int>("element: %A"));
            // Prints the length of the node address array, one entry per node.
            printElements.Invoke(DistrClientWCF.ConfigClient.ArrOfnodeAddress.Length);

            // Both factories are built from the binding name string, so the named binding must
            // exist in the client configuration or construction throws.
            PrimaryChannelFactory = new ChannelFactory<IService1>(DistrClientWCF.ConfigClient.myNetBinding);
            SecondaryChannelFactory = new ChannelFactory<IService1>(DistrClientWCF.ConfigClient.myNetBinding);

            FastFunc<string, Unit> printThreadId = Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("ThreadId main arr: %A"));
            // Printed so this id can be compared with the ids printed from inside the parallel
            // work.
            printThreadId.Invoke(Thread.CurrentThread.ManagedThreadId.ToString());

            // Blocks until every per-node async has finished; the null arguments leave the timeout
            // and cancellation at their defaults.
            ParallelResults = Async.Run<MaybeWithException.MaybeWithExc.OptionWithExc<string>[]>(
                Async.Parallel<MaybeWithException.MaybeWithExc.OptionWithExc<string>>(DistrClientWCF.DefineClientArr.allWcfArr(new DistrClientWCF.RunClientArr.ChannelTaskClosure())),
                null,
                null);

            // Keeps the console open, since the requests sent through BackgroundWorker may still
            // be running after Async.Run returns.
            Console.ReadKey(true);
        }
    }
}
