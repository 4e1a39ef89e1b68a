/*
 * Describes a manually entered network printer and defines value equality over four of its
 * properties, so instances can be compared or used as hash keys.
 */
namespace PrintersDiscovery
{
   using System;

   public class ManualPrinterDiscoveryData : IPrinterCommonData
   {
      private string _hostNameOrIpAddress;

      public string DriverName { get; set; }

      public string PrinterName { get; set; }

      public string PrintEngineVersion { get; set; }

      public string PrintEngineSupportedFonts { get; set; }

      public virtual string HostNameOrIpAddress
      {
         get
         {
            return this._hostNameOrIpAddress;
         }

         set
         {
            this._hostNameOrIpAddress = value;
         }
      }
      public string DisplayName { get; set; }

      /// <summary>
      /// Compares DriverName, PrinterName, HostNameOrIpAddress and DisplayName ordinally and
      /// case-sensitively. PrintEngineVersion and PrintEngineSupportedFonts are ignored, and two
      /// null values compare as equal.
      /// </summary>
      public override bool Equals(object obj)
      {
         if (null == obj || null == obj as ManualPrinterDiscoveryData)
         {
            return false;
         }
         else
         {
            ManualPrinterDiscoveryData printerToCompare = obj as ManualPrinterDiscoveryData;

            if (null != printerToCompare &&
                (0 == string.Compare(printerToCompare.DriverName, this.DriverName, StringComparison.Ordinal)) &&
                (0 == string.Compare(printerToCompare.PrinterName, this.PrinterName, StringComparison.Ordinal)) &&
                (0 == string.Compare(printerToCompare.HostNameOrIpAddress, this.HostNameOrIpAddress, StringComparison.Ordinal)) &&
                (0 == string.Compare(printerToCompare.DisplayName, this.DisplayName, StringComparison.Ordinal)))
            {
               return true;
            }
            else
            {
               return false;
            }
         }
      }

      public override int GetHashCode()
      {
         // Null properties concatenate as empty text, so equal objects always produce equal
         // strings. Different splits also collide, for example PrinterName "ab" with DriverName
         // "c" versus "a" with "bc".
         string itemsToHash = this.PrinterName + this.DriverName + this.HostNameOrIpAddress + this.DisplayName;
         return itemsToHash.GetHashCode();
      }
   }
}
