// Written for the build: the registry of discovery services (DIRECT_PRINT.Manual, .Bonjour, .USB) that
// PrinterData.xml lists under PrinterData/DiscoveryServices, and the calls that start, stop and subscribe to
// all of them. Each service is a type with static methods, called by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using PrintEngine.Logging;
using PrintersDiscovery;

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    public class DiscoveryServiceMethodManager
    {
        private static List<DiscoveryServiceMethodManager> _discoveryServiceMethodManagers;

        /// <summary>Serialises every call into the discovery services.</summary>
        public static readonly object LockObject = new object();

        private DiscoveryServiceMethodManager(string discoveryProviderName, Type discoveryServiceType, string defaultXmlArguments)
        {
            DiscoveryProviderName = discoveryProviderName;
            DiscoveryServiceType = discoveryServiceType;
            DefaultXmlArguments = defaultXmlArguments;
        }

        public string DiscoveryProviderName { get; private set; }

        public Type DiscoveryServiceType { get; private set; }

        /// <summary>The service's own Arguments element from PrinterData.xml, or null.</summary>
        public string DefaultXmlArguments { get; private set; }

        /// <summary>Read once from PrinterData.xml; types that cannot be found are logged and left out.</summary>
        public static IEnumerable<DiscoveryServiceMethodManager> DiscoveryServiceMethodManagers
        {
            get
            {
                lock (LockObject)
                {
                    if (_discoveryServiceMethodManagers == null)
                    {
                        _discoveryServiceMethodManagers = LoadDiscoveryServiceMethodManagers();
                    }

                    return _discoveryServiceMethodManagers;
                }
            }
        }

        /// <summary>
        /// Starts every service with its default arguments and, where the application names the service, its
        /// application arguments. Returns false when any service failed to start.
        /// </summary>
        public static bool StartPrinterDiscoveryServices(Dictionary<string, string> applicationArgumentOverrides = null)
        {
            bool allStarted = true;
            lock (LockObject)
            {
                foreach (DiscoveryServiceMethodManager manager in DiscoveryServiceMethodManagers)
                {
                    string applicationXmlArguments = null;
                    applicationArgumentOverrides?.TryGetValue(manager.DiscoveryProviderName, out applicationXmlArguments);
                    allStarted &= manager.InvokeServiceMethod("StartPrinterDiscoveryService", manager.DefaultXmlArguments, applicationXmlArguments);
                }
            }

            return allStarted;
        }

        public static void StopPrinterDiscoveryServices()
        {
            InvokeOnAllServices("StopPrinterDiscoveryService");
        }

        public static void StartGettingPrinterEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            InvokeOnAllServices("StartGettingPrinterEnumerationHints", printerEnumerationHintsDelegate);
        }

        public static void StopGettingEnumerationHints(Action<string, string> printerEnumerationHintsDelegate)
        {
            InvokeOnAllServices("StopGettingPrinterEnumerationHints", printerEnumerationHintsDelegate);
        }

        private static void InvokeOnAllServices(string methodName, params object[] arguments)
        {
            lock (LockObject)
            {
                foreach (DiscoveryServiceMethodManager manager in DiscoveryServiceMethodManagers)
                {
                    manager.InvokeServiceMethod(methodName, arguments);
                }
            }
        }

        private bool InvokeServiceMethod(string methodName, params object[] arguments)
        {
            try
            {
                DiscoveryServiceType.GetMethod(methodName).Invoke(null, arguments);
                return true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("{0} {1}.{2} failed", DiscoveryProviderName, DiscoveryServiceType.Name, methodName), ex);
                return false;
            }
        }

        private static List<DiscoveryServiceMethodManager> LoadDiscoveryServiceMethodManagers()
        {
            List<DiscoveryServiceMethodManager> managers = new List<DiscoveryServiceMethodManager>();
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(Path.Combine(DiscoveryManager.GetInstallLocation(), "PrinterData.xml"));
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("Could not read the discovery services from PrinterData.xml", ex);
                return managers;
            }

            foreach (XmlElement service in doc.SelectNodes("PrinterData/DiscoveryServices/DiscoveryService"))
            {
                try
                {
                    XmlNode arguments = service.SelectSingleNode("Arguments");
                    managers.Add(new DiscoveryServiceMethodManager(service.GetAttribute("Name"), Type.GetType(service.GetAttribute("Type"), true), arguments?.OuterXml));
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(string.Format("Discovery service {0}: type {1} cannot be loaded", service.GetAttribute("Name"), service.GetAttribute("Type")), ex);
                }
            }

            return managers;
        }
    }
}
