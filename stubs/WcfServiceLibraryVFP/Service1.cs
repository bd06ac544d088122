// Stand-in for the nodes' service WcfServiceLibraryVFP: the contract that ClientApp calls, a
// Service1 that answers it, and a host that serves one node per address on its command line.
using System;
using System.ServiceModel;
using System.Threading;

namespace WcfServiceLibraryVFP
{
    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        string MyOperation1(string myValue1);
    }

    public class Service1 : IService1
    {
        /// <summary>The reply names the address that answered and the request it answers.</summary>
        public string MyOperation1(string myValue1)
        {
            return "Node " + OperationContext.Current.IncomingMessageHeaders.To + " answers: " + myValue1;
        }
    }

    public static class NodeHost
    {
        /// <summary>Opens a host of Service1 over basicHttpBinding at the address.</summary>
        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(Service1), new Uri(address));
            host.AddServiceEndpoint(typeof(IService1), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        /// <summary>Serves one node per address given, until the process is stopped.</summary>
        public static void Main(string[] addresses)
        {
            foreach (string address in addresses)
            {
                Open(address);
                Console.WriteLine("Serving " + address);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
