/*
 * Decides whether a network-discovered printer belongs to this model and, if it does, copies the
 * model's capabilities onto it. A match can come from the driver name passed in or from the
 * advertised printer name, and both are tested case-insensitively.
 */
namespace PrintersDiscovery
{
   using System;
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;

   internal class NetworkDirectPrintDiscoveryInfo : DirectPrintDiscoveryInfoBase
   {
      internal NetworkDirectPrintDiscoveryInfo(string driverName, string internalName, bool isAeppPrinter, PiclSupportType piclSupportType, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool getBidirectionalData, string substringIdentfier, BidiQueryProtocol? bidiQueryProtocol, bool useDirect2d, bool hasPrintEngineSupport, bool supportsCopiesAndCollating, bool isAnalyticsCapable, string minimumVersionCanUpload)
          : base(driverName, internalName, isAeppPrinter, piclSupportType, isPiclLitePrinter, isBcsUsbPrinter, getBidirectionalData, bidiQueryProtocol, useDirect2d, hasPrintEngineSupport, supportsCopiesAndCollating, isAnalyticsCapable, minimumVersionCanUpload)
      {
         SubstringIdentifier = substringIdentfier;
      }

      internal string SubstringIdentifier { get; private set; }
      internal override bool FillInDirectPrinterData(DirectPrinterData dpd, string driverName = null)
      {
         if (!dpd.IsNetworkPrinter)
         {
            return false;
         }

         if (null == driverName)
         {
            driverName = String.Empty;
         }

         // Without an identifier no substring test is possible, so the model never matches, even
         // when its DriverName equals driverName.
         if (string.IsNullOrEmpty(SubstringIdentifier))
         {
            return false;
         }

         // m is true when driverName equals DriverName ignoring case; failing that, it is true
         // when driverName contains SubstringIdentifier. For identifier "ABC", the driver name
         // "xabc 200" matches.
         var m = false;
         if (!string.IsNullOrWhiteSpace(DriverName))
         {
            m = string.Equals(driverName, DriverName, StringComparison.OrdinalIgnoreCase);
         }
         if (!m)
         {
            m = driverName.ToUpperInvariant().Contains(SubstringIdentifier.ToUpperInvariant());
         }
         //compare substring with the advertised printer name.
         var s = dpd.Enumed_PrinterName.Replace(@"\032", " ");
         // The advertised name first has the four-character sequence \032 replaced by a space, so
         // "Label\032Printer" is tested as "Label Printer". Either this test or m is enough to
         // continue.
         if (!s.ToUpperInvariant().Contains(SubstringIdentifier.ToUpperInvariant()) && !m)
         {
            return false;
         }

         // dpd.DriverName gets this model's DriverName rather than the driverName argument, and
         // any USB port name is cleared.
         dpd.UsbPortNumber = "";
         dpd.InternalPrinterName = InternalName;
         dpd.DriverName = DriverName;
         dpd.SupportsColor = false;
         dpd.IsAeppPrinter = IsAeppPrinter;
         dpd.PiclSupportType = PiclSupportType;
         dpd.IsPiclLitePrinter = IsPiclLitePrinter;
         dpd.IsBcsUsbPrinter = IsBcsUsbPrinter;
         dpd.GetBidirectionalData = GetBidirectionalData;
         dpd.BidiQueryProtocol = BidiQueryProtocol;
         dpd.UseDirect2d = UseDirect2d;
         dpd.HasPrintEngineSupport = HasPrintEngineSupport;
         dpd.IsAnalyticsCapable = IsAnalyticsCapable;
         dpd.MinimumVersionCanUpload = MinimumVersionCanUpload;
         return true;
      }
   }
}
