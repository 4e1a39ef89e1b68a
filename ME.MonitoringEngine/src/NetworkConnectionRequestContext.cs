/*
 * Holds the parameters of a client's request for a network printer connection: host or IP address,
 * optional port, private-connection flag and property subscription flags, passed up to
 * ConnectionRequestContext with the client and request identifiers. ConnectionParametersString
 * renders the host and port for display.
 */
using ME.MonitoringEngineShared;

namespace ME.MonitoringEngine
{
    public class NetworkConnectionRequestContext : ConnectionRequestContext
    {
        public NetworkConnectionRequestContext(AppDomainClientIdentifier appDomainClientId,
            AppDomainClientContext appDomainClientState,
            ConnectionIdentifier connectionRequestId,
            string hostnameOrIpAddress,
            int? portNumber,
            bool privateConnection,
            bool subscribeAllProperties,
            bool getAllProperties)
            : base(appDomainClientId, appDomainClientState, connectionRequestId)
        {
            HostNameOrIpAddress = hostnameOrIpAddress;
            PortNumber = portNumber;
            PrivateConnection = privateConnection;
            SubscribeAllProperties = subscribeAllProperties;
            GetAllProperties = getAllProperties;
        }

        public string HostNameOrIpAddress { get; private set; }
        public int? PortNumber { get; private set; }
        public bool PrivateConnection { get; private set; }

        public bool IsPiclLite { get; private set; }

        public override string ConnectionParametersString
        {
            get
            {
                // A null port means none was given. For host "printer1" with no port, the result
                // is "HostName = printer1, Port = default"; a null host shows as "null".
                var port = (PortNumber.HasValue) ? PortNumber.Value.ToString() : "default";
                var hostname = (HostNameOrIpAddress != null) ? HostNameOrIpAddress : "null";
                return "HostName = " + hostname + ", " +
                       "Port = " + port;
            }
        }
    }
}
