/*
 * Decides whether a USB-discovered printer belongs to this model by comparing its VID and PID. On
 * a match, it copies the model's capabilities and a port name built from the USB port onto the
 * printer. The driverName argument takes no part in matching.
 */
namespace PrintersDiscovery
{
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;

   internal class UsbDirectPrintDiscoveryInfo : DirectPrintDiscoveryInfoBase
   {
      internal UsbDirectPrintDiscoveryInfo(string driverName, string internalName, bool isAeppPrinter, PiclSupportType piclSupportType, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool getBidirectionalData, string vid, string pid, BidiQueryProtocol? bidiQueryProtocol, bool useDirect2d, bool hasPrintEngineSupport, bool supportsCopiesAndCollating, bool isAnalyticsCapable, string minimumVersionCanUpload) : base(driverName, internalName, isAeppPrinter, piclSupportType, isPiclLitePrinter, isBcsUsbPrinter, getBidirectionalData, bidiQueryProtocol, useDirect2d, hasPrintEngineSupport, supportsCopiesAndCollating, isAnalyticsCapable, minimumVersionCanUpload)
      {
         VID = vid;
         PID = pid;
      }

      internal string VID { get; private set; }
      internal string PID { get; private set; }
      internal override bool FillInDirectPrinterData(DirectPrinterData dpd, string driverName = null)
      {
         if (!dpd.IsUsbPrinter)
         {
            return false;
         }

         string vidToMatch = dpd.USBVID;
         string pidToMatch = dpd.USBPID;
         string portNumber = dpd.USBPort;

         // A port is required as well as both IDs, because the port name set below is built from
         // it; any missing value means no match.
         if(string.IsNullOrEmpty(vidToMatch) || string.IsNullOrEmpty(pidToMatch) || string.IsNullOrEmpty(portNumber))
         {
            return false;
         }

         // String != is ordinal and case-sensitive, so VID "04B8" does not match "04b8". A null
         // VID on this model matches nothing, since vidToMatch is non-empty here.
         if(VID != vidToMatch || PID != pidToMatch)
         {
            return false;
         }            

         // dpd is changed only after every check passes, so a false return leaves it as it was.
         // The port padding below never truncates, so port "1234" gives "USB1234".
         dpd.InternalPrinterName = InternalName;
         dpd.DriverName = DriverName;
         // Prefix is prepended to the port padded to three digits, e.g. port "1" gives "USB001"; a two-digit port
         // "12" gives "USB012".
         dpd.UsbPortNumber = "USB" + portNumber.PadLeft(3, '0');
         dpd.IsAeppPrinter = IsAeppPrinter;
         // NeedsShortPacket is set only on this USB path; the network model does not touch it.
         dpd.NeedsShortPacket = true;
         dpd.SupportsColor = false;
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
