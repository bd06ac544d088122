/*
 * Loads the client settings into static fields, prints diagnostic values about node keys, node
 * addresses and the binding, then opens a WCF channel factory for IService1. It runs every call
 * from allWcfFor in parallel and waits for a key press. The fields are set only when RunClient
 * runs, so any code that reads them sooner sees null or zero.
 */
using System;
using System.Collections.Generic;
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
    /// All client work, including the service calls and the key wait, runs in RunClient.
    /// </summary>
    internal static class AppConfig
    {
        internal static NameValueCollection AppSettings;
        internal static string NetBindingName;
        internal static string FileSerPath;
        internal static string FileName;
        internal static string ConnStr;
        internal static int NodeCount;
        internal static string[] ConfigKeys;
        internal static Microsoft.FSharp.Collections.List<Microsoft.FSharp.Collections.List<string>> NodeAddresses;
        internal static ChannelFactory<IService1> ServiceChannelFactory;

        public static void RunClient()
        {
            AppSettings = ConfigurationManager.AppSettings;
            NetBindingName = Program.ConfigClient.ConfigSettings["myNetBinding"];
            FileSerPath = Program.ConfigClient.ConfigSettings["fileSerPath"];
            FileName = Program.ConfigClient.ConfigSettings["fileName"];
            ConnStr = Program.ConfigClient.ConfigSettings["connStr"];
            // Convert.ToInt32 gives 0 when the setting is missing (null) and throws
            // FormatException for text that is not a number, such as "three".
            NodeCount = Convert.ToInt32(Program.ConfigClient.ConfigSettings["numberOfNodes"]);
            ConfigKeys = Program.ConfigClient.ConfigSettings.AllKeys;

            // Head throws when the list is empty, so at least one key must be found for node 1.
            string firstKey = Program.ConfigClient.arrToList(new Program.ConfigClient.NodeKeysForAlt(), 1).Head;
            Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>(" findall list: %A")).Invoke(firstKey);

            // The second address of node 1, or null when node 1 has only one.
            string nodeAddress = System.Linq.Enumerable.ElementAtOrDefault(Program.ConfigClient.NodeAddressesFor(1), 1);
            Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>(" na: %A")).Invoke(nodeAddress);

            // Seq.delay holds off building the sequence until Seq.to_list walks it, and to_list
            // then reads the whole sequence into a fixed list of address lists, one inner list per
            // item.
            NodeAddresses = Seq.to_list<Microsoft.FSharp.Collections.List<string>>(Seq.delay<Microsoft.FSharp.Collections.List<string>>(new Program.ConfigClient.NodeAddressSeq()));

            // Gets the first address of the first inner list in Program.ConfigClient.nodeAddress
            // and throws if either list is empty.
            string element = Program.ConfigClient.nodeAddress.Head[0];
            Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("elem: %A")).Invoke(element);

            int addressLength = Program.ConfigClient.nodeAddress.Length;
            Pervasives.printfn<FastFunc<int, Unit>>(new Format<FastFunc<int, Unit>, TextWriter, Unit, Unit, int>("new address len: %A")).Invoke(addressLength);

            string binding = Program.ConfigClient.myNetBinding;
            Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("binding: %A")).Invoke(binding);

            // A string given to this constructor is taken as an endpoint configuration name and
            // looked up in the application config.
            ServiceChannelFactory = new ChannelFactory<IService1>(Program.ConfigClient.myNetBinding);

            string threadId = Thread.CurrentThread.ManagedThreadId.ToString();
            // Async.Parallel runs its work on thread-pool threads, so the calls can show thread
            // ids that differ from this one.
            Pervasives.printfn<FastFunc<string, Unit>>(new Format<FastFunc<string, Unit>, TextWriter, Unit, Unit, string>("ThreadId main: %A")).Invoke(threadId);

            IEnumerable<Async<Unit>> calls = Program.RunClient.allWcfFor(new Program.RunClient.ChannelTaskInvoker());
            // Blocks until every call has finished; if any call throws, Async.Run rethrows it here.
            Async.Run(Async.Parallel(calls), null, null);
            // Passing true keeps the pressed key from being echoed to the console.
            Console.ReadKey(true);
        }
    }
}
