/*
 * Forwards Bonjour DNS-SD browse events to the static handlers on BonjourDeviceWatcher, passing
 * itself first so the watcher knows which helper received each event. ActivateCallbacks stores the
 * event manager and subscribes to its four events; DeactivateCallbacks clears the flag and
 * unsubscribes from that same stored manager. Each handler forwards only while the flag is set.
 */
using System;

namespace PrintersDiscovery
{
	/// <summary>
	/// An instance of this type is internally created,
	/// and the property DNSSDEventManager is attached to
	/// a "browse" - prompting it to use this class's callback
	/// functions.
	/// </summary>
	internal class DNSSDEventManagerHelper
	{
		/// <summary>
		/// Set only by ActivateCallbacks. DeactivateCallbacks dereferences it, so deactivation
		/// requires an earlier activation.
		/// </summary>
		public Bonjour.DNSSDEventManager DNSSDEventManager { get; private set; }
		/// <summary>
		/// True between ActivateCallbacks and DeactivateCallbacks; callbacks arriving outside that
		/// window are dropped.
		/// </summary>
		public bool CallbacksWereActivated { get; private set; } = false;
		public DNSSDEventManagerHelper() { }

		internal void ActivateCallbacks(Bonjour.DNSSDEventManager eventManager)
		{
			// Kept so that DeactivateCallbacks can unsubscribe from the same manager it subscribed
			// to.
			DNSSDEventManager = eventManager;
			eventManager.ServiceFound += DnsEventManagerServiceFound;
			eventManager.ServiceLost += DnsEventManagerServiceLost;
			eventManager.ServiceResolved += DnsEventManagerServiceResolved;
			eventManager.OperationFailed += DnsEventManagerOperationFailed;
			// Set after all four subscriptions are in place, so handlers start forwarding only
			// once activation has finished.
			CallbacksWereActivated = true;
		}

		internal void DeactivateCallbacks()
		{
			// Cleared before unsubscribing, so an event that arrives while handlers are being
			// removed is dropped rather than forwarded.
			CallbacksWereActivated = false;
			DNSSDEventManager.ServiceFound -= DnsEventManagerServiceFound;
			DNSSDEventManager.ServiceLost -= DnsEventManagerServiceLost;
			DNSSDEventManager.ServiceResolved -= DnsEventManagerServiceResolved;
			DNSSDEventManager.OperationFailed -= DnsEventManagerOperationFailed;
		}

		internal void DnsEventManagerServiceFound(
			Bonjour.DNSSDService browser,
			Bonjour.DNSSDFlags flags,
			UInt32 ifIndex,
			String serviceName,
			String regtype,
			String domain)
		{
			if (CallbacksWereActivated)
			{
				BonjourDeviceWatcher
					.DnsEventManagerServiceFound(
						this,
						browser,
						flags,
						ifIndex,
						serviceName,
						regtype,
						domain);
			}
		}

		internal void DnsEventManagerServiceResolved(
			Bonjour.DNSSDService service,
			Bonjour.DNSSDFlags flags,
			UInt32 ifIndex,
			String printerName,
			String hostname,
			ushort port /* In network byte order */,
			Bonjour.TXTRecord txtRecord)
		{
			// The port goes to the watcher unconverted, still in network byte order.
			if (CallbacksWereActivated)
			{
				BonjourDeviceWatcher
					.DnsEventManagerServiceResolved(
						this,
						service,
						flags,
						ifIndex,
						printerName,
						hostname,
						port,
						txtRecord);
			}
		}

		internal void DnsEventManagerServiceLost(
			Bonjour.DNSSDService browser,
			Bonjour.DNSSDFlags flags,
			UInt32 ifIndex,
			String serviceName,
			String regtype,
			String domain)
		{
			if (CallbacksWereActivated)
			{
				BonjourDeviceWatcher
					.DnsEventManagerServiceLost(
						this,
						browser,
						flags,
						ifIndex,
						serviceName,
						regtype,
						domain);
			}
		}

		// occurs when locating a network printer via Bonjour fails.
		internal void DnsEventManagerOperationFailed(
			Bonjour.DNSSDService service,
			Bonjour.DNSSDError error)
		{
			if (CallbacksWereActivated)
			{
				BonjourDeviceWatcher
					.DnsEventManagerOperationFailed(
						this,
						service,
						error);
			}
		}
	}
}
