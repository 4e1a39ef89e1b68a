using TORVOVO.Presentation;
using PrintEngine.PrinterServices;
using System.Collections.Generic;

namespace TELRALOR.Common.Interfaces.PrinterCommunications;

/// <summary>
/// Finds printers on USB and the network and maps names to printer objects.
/// </summary>
public interface IPrinterServicesWrapper
{
   #region Properties

   /// <summary>
   /// A set, so the same printer is not listed twice.
   /// </summary>
   public HashSet<PrinterComboBoxModel> PrinterList { get; set; }

   #endregion Properties

   /// <summary>
   /// Checks the local USB ports and network IPs for connected printers.
   /// </summary>
   void CheckInstalledPrinters();

   /// <summary>
   /// Retrieves the IPrinter object that corresponds to the given printer name.
   /// </summary>
   /// <param name="printerName">The printer name.</param>
   /// <returns>The IPrinter object that corresponds to the given printer name.</returns>
   IPrinter GetPrinterByName(string printerName);

   /// <summary>
   /// Discovers any printers on the network with UDP broadcasting.
   /// </summary>
   /// <returns>True if previously found printers still exist; otherwise, false.</returns>
   bool StartGettingPrinterEnumerationHints();
}
