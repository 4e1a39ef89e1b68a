/*
 * Routes discovery requests, by provider name, to a registered DiscoveryServiceMethodManager and
 * calls static methods found by name on its DiscoveryServiceType through reflection. Each public
 * entry point holds DiscoveryServiceMethodManager.LockObject across both the lookup and the
 * reflected call, so these operations run one at a time. An unknown provider name is ignored.
 * Exceptions from the reflected calls are logged and swallowed, so callers get default or partial
 * results rather than an error.
 */
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PrintersDiscovery
{
    public static partial class DiscoveryManager
    {
        /// <summary>
        /// Invoke with a null target needs the found method to be static; if no method has that
        /// name, GetMethod returns null and the call throws, which the public callers catch and
        /// log.
        /// </summary>
        static List<PrinterNameWithContext> EnumerateDiscoveredPrinters(
            this DiscoveryServiceMethodManager discoveryServiceMethodManager)
        {
            var discoveryServiceType = discoveryServiceMethodManager.DiscoveryServiceType;
            var enumerateDiscoveredPrintersMethod = discoveryServiceType.GetMethod("EnumerateDiscoveredPrinters");
            return (List<PrinterNameWithContext>)enumerateDiscoveredPrintersMethod.Invoke(null, null);
        }

        /// <summary>
        /// clearCache is boxed into the argument array; the reflected method must take exactly one
        /// bool-compatible parameter.
        /// </summary>
        static void RefreshDiscoveredPrinters(
            this DiscoveryServiceMethodManager discoveryServiceMethodManager,
            bool clearCache)
        {
            var discoveryServiceType = discoveryServiceMethodManager.DiscoveryServiceType;
            var refreshDiscoveredPrintersMethod = discoveryServiceType.GetMethod("RefreshDiscoveredPrinters");
            refreshDiscoveredPrintersMethod.Invoke(null, new object[] { clearCache });
        }

        /// <summary>
        /// Matches with string ==, so the comparison is exact and case-sensitive; returns the first
        /// match, or null when none is registered.
        /// </summary>
        static DiscoveryServiceMethodManager LookupDiscoveryServiceMethodManager(string discoveryProviderName)
        {
            return DiscoveryServiceMethodManager.DiscoveryServiceMethodManagers
                .FirstOrDefault(x => x.DiscoveryProviderName == discoveryProviderName);
        }

        /// <summary>
        /// Reflection writes out-parameter results back into the args array, so the three lists are
        /// read from slots 1 to 3 after Invoke returns. If Invoke throws, the assignments are
        /// skipped and the caller's variables keep whatever they held before.
        /// </summary>
        static void FreshenDiscoveredPrinters(
            this DiscoveryServiceMethodManager discoveryServiceMethodManager,
            List<PrinterNameWithContext> knownByCaller,
            out List<PrinterNameWithContext> existing,
            out List<PrinterNameWithContext> added,
            out List<PrinterNameWithContext> removed)
        {
            var discoveryServiceType = discoveryServiceMethodManager.DiscoveryServiceType;
            var freshenDiscoveredPrintersMethod = discoveryServiceType.GetMethod("FreshenDiscoveredPrinters");
            var args = new object[] { knownByCaller, null, null, null };
            freshenDiscoveredPrintersMethod.Invoke(null, args);
            existing = (List<PrinterNameWithContext>)args[1];
            added = (List<PrinterNameWithContext>)args[2];
            removed = (List<PrinterNameWithContext>)args[3];
        }

        /// <summary>
        /// Out values are set to defaults first, so an unknown provider or a failing call still
        /// returns usable lists. For example, with three known printers and an unregistered
        /// provider, existing holds those three and added and removed are empty. A null
        /// knownByCaller throws here, before the try block.
        /// </summary>
        public static void FreshenDiscoveredPrinters(
            string discoveryProviderName,
            List<PrinterNameWithContext> knownByCaller,
            out List<PrinterNameWithContext> existing,
            out List<PrinterNameWithContext> added,
            out List<PrinterNameWithContext> removed)
        {
            existing = new List<PrinterNameWithContext>(knownByCaller);
            removed = new List<PrinterNameWithContext>();
            added = new List<PrinterNameWithContext>();

            // check if it is coming from some older version that has discoveryprovidername as DIRECT_PRINT.Manual.9
            if (discoveryProviderName.StartsWith(Constants.DIRECT_PRINT_PROVIDER_MANUAL, StringComparison.OrdinalIgnoreCase))
                discoveryProviderName = Constants.DIRECT_PRINT_PROVIDER_MANUAL;

            // Lookup and invocation share one lock, so no other entry point in this class can run
            // a provider method at the same time.
            lock (DiscoveryServiceMethodManager.LockObject)
            {
                var discoveryServiceMethodManager = LookupDiscoveryServiceMethodManager(discoveryProviderName);
                if (discoveryServiceMethodManager == null)
                {
                    return;
                }

                try
                {

                    FreshenDiscoveredPrinters(
                        discoveryServiceMethodManager, knownByCaller, out existing, out added, out removed);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Visits the provider names in order and appends each provider's results. Names are
        /// matched as given, without the Manual-prefix mapping used by the other two entry points.
        /// A repeated name is processed again, and a provider that throws is logged and skipped,
        /// while the others still contribute.
        /// </summary>
        public static List<PrinterNameWithContext> EnumerateDiscoveredPrinters(
            string[] discoveryProviderNames,
            bool clearCache = false)
        {
            var discoveredPrinters = new List<PrinterNameWithContext>();

            lock (DiscoveryServiceMethodManager.LockObject)
            {
                foreach (var discoveryProviderName in discoveryProviderNames)
                {
                    var discoveryServiceMethodManager = LookupDiscoveryServiceMethodManager(discoveryProviderName);
                    if (discoveryServiceMethodManager == null)
                    {
                        continue;
                    }

                    try
                    {
                        // Refresh runs before enumeration so the list reflects the refresh; if the
                        // refresh throws, that provider's enumeration is skipped.
                        RefreshDiscoveredPrinters(discoveryServiceMethodManager, clearCache);
                        discoveredPrinters.AddRange(EnumerateDiscoveredPrinters(discoveryServiceMethodManager));
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                    }
                }
            }

            return discoveredPrinters;
        }

        public static void AddMetadataPrinter(
            string discoveryProviderName,
            PrinterNameWithContext printerNameWithContext)
        {
            // check if it is coming from some older version that has discoveryprovidername as DIRECT_PRINT.Manual.9
            if (discoveryProviderName.StartsWith(Constants.DIRECT_PRINT_PROVIDER_MANUAL, StringComparison.OrdinalIgnoreCase))
                discoveryProviderName = Constants.DIRECT_PRINT_PROVIDER_MANUAL;

            lock (DiscoveryServiceMethodManager.LockObject)
            {
                var discoveryServiceMethodManager = LookupDiscoveryServiceMethodManager(discoveryProviderName);
                if (discoveryServiceMethodManager == null)
                {
                    return;
                }

                try
                {
                    var discoveryServiceType = discoveryServiceMethodManager.DiscoveryServiceType;
                    var addOrUpdateMetadataPrinterEntryMethod = discoveryServiceType.GetMethod("AddOrUpdateMetadataPrinterEntry");
                    // Only a DirectPrinterData context is forwarded; any other context type, or a
                    // null one, is silently ignored.
                    var printerData = printerNameWithContext.Context as DirectPrinterData;
                    if (printerData != null)
                        addOrUpdateMetadataPrinterEntryMethod.Invoke(null, new object[] { printerData });
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }
    }
}
