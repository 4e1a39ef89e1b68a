/*
 * Exposes a discovered direct-print printer through the PrinterNameWithContext overrides by
 * reading fields of the DirectPrinterData held as its context. The printer is always reported
 * online.
 */
namespace PrintersDiscovery
{
   using PrintEngine.Common.Framework.DiscoveryAndCommunication;

   public class PrinterNameWithDirectPrintContext : PrinterNameWithContext
   {
      public PrinterNameWithDirectPrintContext(string printerName, object context) : base(printerName, context) { }
      protected override string DriverNameForPrinter()
      {
         return this.DirectPrintContext.DriverName;
      }

      protected override bool IsPrinterOnline()
      {
         return true;
      }

      protected override string LocationForPrinter()
      {
         return this.DirectPrintContext.Location;
      }

      protected override string UserDefinedPrinterName()
      {
         return this.DirectPrintContext.UserDefinedPrinterName;
      }

      /// <summary>
      /// Uses as, so a context of any other type yields null, and the overrides above then throw
      /// NullReferenceException.
      /// </summary>
      public DirectPrinterData DirectPrintContext
      {
         get
         {
            return this.Context as DirectPrinterData;
         }
      }
   }
}
