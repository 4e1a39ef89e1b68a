/*
 * Presents a network printer's DirectPrinterData through two interfaces.
 * INetworkPrinterDiscoveryInfo's explicit members forward to fields of DirectPrintContext, and
 * IDiscoveredPrinterProperties turns some of those values into labelled properties. Explicit
 * implementations can only be reached through an interface reference, which is why the Properties
 * getter first assigns this to an INetworkPrinterDiscoveryInfo variable.
 */
namespace PrintersDiscovery
{
   using System.Collections.Generic;
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;
   using PrintEngine.Common.Framework.Properties;

   internal class PrinterNameWithNetworkContext : PrinterNameWithDirectPrintContext, INetworkPrinterDiscoveryInfo, IDiscoveredPrinterProperties
   {
      /// <summary>
      /// directPrinterData is stored as the base Context without a type check, so a value that is
      /// not DirectPrinterData makes each member below throw.
      /// </summary>
      internal PrinterNameWithNetworkContext(string printerName, object directPrinterData) : base(printerName, directPrinterData) { }

      #region INetworkPrinterDiscoveryInfo Members
      string INetworkPrinterDiscoveryInfo.PrinterName
      {
         get { return this.DirectPrintContext.PrinterName; }
      }
      string INetworkPrinterDiscoveryInfo.UserDefinedPrinterName
      {
         get { return this.DirectPrintContext.UserDefinedPrinterName; }
      }
      string INetworkPrinterDiscoveryInfo.NetworkServicePortionOfPrinterName
      {
         get { return this.DirectPrintContext.NetworkServicePortionOfPrinterName; }
      }
      string INetworkPrinterDiscoveryInfo.DriverName
      {
         get { return this.DirectPrintContext.DriverName; }
      }
      bool INetworkPrinterDiscoveryInfo.IsManual
      {
         get { return this.DirectPrintContext.IsManual; }
      }
      bool INetworkPrinterDiscoveryInfo.IsBonjour
      {
         get { return this.DirectPrintContext.IsBonjour; }
      }
      /// <summary>
      /// HostName is backed by HostNameOrIpAddress, so it may hold an IP address rather than a
      /// name.
      /// </summary>
      string INetworkPrinterDiscoveryInfo.HostName
      {
         get { return this.DirectPrintContext.HostNameOrIpAddress; }
      }
      PiclSupportType INetworkPrinterDiscoveryInfo.PiclSupportType
      {
         get { return this.DirectPrintContext.PiclSupportType; }
      }
      bool INetworkPrinterDiscoveryInfo.IsPiclLitePrinter
      {
         get { return this.DirectPrintContext.IsPiclLitePrinter; }
      }
      #endregion

      #region IDiscoveredPrinterProperties Members
      /// <summary>
      /// Builds a new three-item list on every read: provider, driver name and host, with labels
      /// taken from Resources.
      /// </summary>
      List<DiscoveredPrinterProperty> IDiscoveredPrinterProperties.Properties
      {
         get
         {
            string providerName;

            INetworkPrinterDiscoveryInfo value = this;

            // Any printer not flagged as Bonjour is labelled manual, whatever IsManual holds.
            if (value.IsBonjour)
            {
               providerName = Resources.PrinterPropertyLabelValueProviderNameBonjour;
            }
            else
            {
               providerName = Resources.PrinterPropertyLabelValueProviderNameManual;
            }

            string driver = value.DriverName;

            List<DiscoveredPrinterProperty> x = new List<DiscoveredPrinterProperty>()
                {
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelProviderName, providerName),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelDriverName, driver),
                    new DiscoveredPrinterProperty(Resources.PrinterPropertyLabelHostName, value.HostName),
                };

            return x;
         }
      }
      #endregion
   }
}
