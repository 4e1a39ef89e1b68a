using TELRALOR.Common.Objects.Calculator;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.Services
{
   /// <summary>
   /// Printer operations acting on SelectedPrinterInfo.
   /// </summary>
   public interface IPrintEngineService
   {
      #region Properties

      /// <summary>
      /// Changed only through UpdateSelectedPrinter.
      /// </summary>
      public PrinterInfo SelectedPrinterInfo { get; }
      public List<PrinterInfo> Printers { get; set; }

      #endregion Properties

      /// <summary>
      /// Aligns the printhead of the current printer.
      /// </summary>
      Task AlignPrintheadAsync();

      /// <summary>
      /// Cleans the printhead of the current printer.
      /// </summary>
      Task CleanPrintheadAsync();

      /// <summary>
      /// Return a pared down list of PrinterInfoModels.
      /// </summary>
      /// <returns>Enumerable of PrinterInfoModels.</returns>
      IEnumerable<PrinterInfoModelButton> EnumeratePrinterInfoModels();

      /// <summary>
      /// Prints the test label of the current printer.
      /// </summary>
      Task PrintTestLabelAsync(CancellationToken token);

      /// <summary>
      /// Retrieves the calculator inputs from the printer model and child models.
      /// </summary>
      /// <returns>The calculator inputs.</returns>
      Task<PrintCalculatorInputs> RetrieveCalculatorInputsAsync(PrintJobCompleteEventArgs args = null);      

      /// <summary>
      /// Update the SelectedPrinter with the info from the given printer.
      /// </summary>
      /// <param name="printerName">The selected printer name.</param>
      void UpdateSelectedPrinter(string printerName);

      /// <summary>
      /// Validates the selected printer for maintenance
      /// </summary>
      Task<bool> ValidateForMaintenanceAsync();

      /// <summary>
      /// Returns whether the printer accepted the command.
      /// </summary>
      Task<bool> PausePrintJobAsync();

      Task<bool> ResumePrintJobAsync();

      Task<bool> CancelPrintJobAsync();

      /// <summary>
      /// Sends the next page of an on demand job.
      /// </summary>
      Task<bool> PrintNextOnDemandPage();

      /// <summary>
      /// The callback builds the printer side path from the source path.
      /// </summary>
      Task UploadPrintLogAsync(string sourceFilePath, Func<string, string> buildDestinationFilePath);

      /// <summary>
      /// Current level of the given supply for the selected printer.
      /// </summary>
      int LevelTypeValue(LevelTypes level);
   }
}
