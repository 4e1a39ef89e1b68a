/*
 * Holds the fixed capabilities of one known printer model and lets a subclass decide whether a
 * discovered printer matches that model. All values are set once through the constructor and are
 * read-only afterwards. A matching subclass copies them onto the DirectPrinterData it was handed.
 */
namespace PrintersDiscovery
{
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;

   internal abstract class DirectPrintDiscoveryInfoBase
   {
      /// <summary>
      /// Returns true and fills dpd when the discovered printer matches this model. In both
      /// subclasses shown, a false return happens before any field of dpd is written.
      /// </summary>
      internal abstract bool FillInDirectPrinterData(DirectPrinterData dpd, string driverName = null);

      /// <summary>
      /// Stores each argument unchanged; none is validated, so null strings and a null
      /// BidiQueryProtocol are kept as given.
      /// </summary>
      protected DirectPrintDiscoveryInfoBase(string driverName, string internalName, bool isAeppPrinter, PiclSupportType piclSupportType, bool isPiclLitePrinter, bool isBcsUsbPrinter, bool getBidirectionalData, BidiQueryProtocol? bidiQueryProtocol, bool useDirect2d, bool hasPrintEngineSupport, bool supportsCopiesAndCollating, bool isAnalyticsCapable, string minmumVersionCanUpload)
      {
         DriverName = driverName;
         InternalName = internalName;
         IsAeppPrinter = isAeppPrinter;
         PiclSupportType = piclSupportType;
         IsPiclLitePrinter = isPiclLitePrinter;
         IsBcsUsbPrinter = isBcsUsbPrinter;
         GetBidirectionalData = getBidirectionalData;
         BidiQueryProtocol = bidiQueryProtocol;
         UseDirect2d = useDirect2d;
         HasPrintEngineSupport = hasPrintEngineSupport;
         SupportsCopiesAndCollating = supportsCopiesAndCollating;
         IsAnalyticsCapable = isAnalyticsCapable;
         MinimumVersionCanUpload = minmumVersionCanUpload;
      }

      internal string InternalName { get; private set; }
      internal string DriverName { get; private set; }
      internal bool IsAeppPrinter { get; private set; }
      internal bool SupportsCopiesAndCollating { get; private set; }
      internal bool IsAnalyticsCapable { get; private set; }
      internal string MinimumVersionCanUpload { get; private set; }
      internal bool HasPrintEngineSupport { get; private set; }
      internal bool UseDirect2d { get; private set; }
      internal PiclSupportType PiclSupportType { get; private set; }
      internal bool IsPiclLitePrinter { get; private set; }
      internal bool IsBcsUsbPrinter { get; private set; }
      internal bool GetBidirectionalData { get; private set; }
      internal BidiQueryProtocol? BidiQueryProtocol { get; private set; }
   }
}
