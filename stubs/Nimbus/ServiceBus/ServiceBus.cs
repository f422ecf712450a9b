// Stand-in for the Microsoft.ServiceBus types the program names (WindowsAzure.ServiceBus is not served):
// the connectivity setting (kept, a folder transport has no use for it) and the BrokeredMessage that
// inbound interceptors are given.
using System.Collections.Generic;

namespace Microsoft.ServiceBus
{
    public enum ConnectivityMode
    {
        Tcp,
        Http,
        AutoDetect
    }

    public class ConnectivitySettings
    {
        public ConnectivityMode Mode { get; set; }
    }

    public static class ServiceBusEnvironment
    {
        public static ConnectivitySettings SystemConnectivity { get; } = new ConnectivitySettings();
    }
}

namespace Microsoft.ServiceBus.Messaging
{
    /// <summary>One delivery of a message file: its id (the file name), the delivery count and its properties.</summary>
    public class BrokeredMessage
    {
        public string MessageId { get; set; }

        public int DeliveryCount { get; set; }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }
}
