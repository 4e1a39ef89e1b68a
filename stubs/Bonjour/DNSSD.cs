// Stand-in for the Bonjour for Windows DNS-SD COM interop types. The real objects are COM classes
// created by CLSID on Windows; these interfaces only let the browsing code compile. No service is
// browsed or resolved here.
using System;

namespace Bonjour
{
    [Flags]
    public enum DNSSDFlags
    {
        None = 0
    }

    public enum DNSSDError
    {
        NoError = 0,
        Unknown = -65537
    }

    /// <summary>The key/value pairs a resolved service advertises.</summary>
    public interface TXTRecord
    {
    }

    public delegate void ServiceFoundEventHandler(DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain);

    public delegate void ServiceLostEventHandler(DNSSDService browser, DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain);

    public delegate void ServiceResolvedEventHandler(DNSSDService service, DNSSDFlags flags, uint ifIndex, string fullname, string hostname, ushort port, TXTRecord record);

    public delegate void OperationFailedEventHandler(DNSSDService service, DNSSDError error);

    /// <summary>Raises the DNS-SD callbacks of the operations it is handed to.</summary>
    public interface DNSSDEventManager
    {
        event ServiceFoundEventHandler ServiceFound;
        event ServiceLostEventHandler ServiceLost;
        event ServiceResolvedEventHandler ServiceResolved;
        event OperationFailedEventHandler OperationFailed;
    }

    /// <summary>A connection to the DNS-SD service, or one running browse/resolve operation.</summary>
    public interface DNSSDService
    {
        DNSSDService Browse(DNSSDFlags flags, uint ifIndex, string regtype, string domain, DNSSDEventManager eventManager);
        DNSSDService Resolve(DNSSDFlags flags, uint ifIndex, string serviceName, string regtype, string domain, DNSSDEventManager eventManager);
        void Stop();
    }
}
