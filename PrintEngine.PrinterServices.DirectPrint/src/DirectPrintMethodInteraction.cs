/*
 * Runs bidirectional queries against a direct-print printer through an Interface supplied by
 * SetDirectPrintInterface, and always picks the same print processor ID. When the Interface call
 * fails, both query methods add a formatted read/write error to the caller's error list and
 * rethrow, so callers get both the list entry and the exception. If SetDirectPrintInterface was
 * never called, the queries fail with a NullReferenceException that takes the same error path.
 */
using System;
using System.Collections.Generic;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework;
using PrintEngine.DirectPrintInterface;
using PrintEngine.Logging;
using PrintEngine.UDF;

namespace PrintEngine.PrinterServices.DirectPrint
{
    public class DirectPrintMethodInteraction : IPrintMethodInteraction
    {
        public DirectPrintMethodInteraction()
        {
            _directPrintInterface = null;
        }

        private Interface _directPrintInterface;
        public Interface DirectPrintInterface
        {
            get
            {
                return _directPrintInterface;
            }
        }

        /// <summary>
        /// This print method needs no setup or teardown for these queries; both calls do nothing.
        /// </summary>
        public void InitPrinterQueryForBidiVglData(IPrinter printer)
        {
        }

        public void TerminatePrinterQueryForBidiVglData(IPrinter printer)
        {
        }

        /// <summary>
        /// buffer stays null unless QueryPrinter sets it.
        /// </summary>
        public void QueryPrinterForBidiVglData(IPrinter printer, out byte[] buffer, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            buffer = null;

            // 1 only for drivers whose name starts with one particular prefix, compared
            // case-insensitively, and 0 for all others; the value is passed to QueryPrinter
            // unchanged.
            int printerSideResponse = 0;
            if (printer.PrinterInfo.DriverName.StartsWith("GLOBALMARK", StringComparison.OrdinalIgnoreCase))
            {
                printerSideResponse = 1;
            }

            try
            {
                _directPrintInterface.QueryPrinter(printer.PrinterInfo.Name, out buffer, printerSideResponse, printerCommunicationErrors, printer.PrinterInfo.DriverName);
            }
            catch (Exception exc)
            {
                string exceptionError = String.Format(Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonExceptionEx, printer.Name);
                printerCommunicationErrors.AddBidiDataError(exceptionError, exc);
                throw;
            }
        }

        /// <summary>
        /// bidiData is null when the returned object is not a T; the as cast does not throw, so a
        /// type mismatch is silent.
        /// </summary>
        public void QueryPrinterForBidiDataBasedOnPrinterType<T>(IPrinter printer, out T bidiData, List<PrinterCommunicationError> printerCommunicationErrors)
            where T : class
        {
            try
            {
                _directPrintInterface.QueryPrinterBasedOnPrinterType(printer.PrinterInfo.Name, out object reasonData, null, printerCommunicationErrors);
                try
                {
                    bidiData = reasonData as T;
                }
                catch (Exception exc)
                {
                    ProxyLogger.Instance.Debug(exc);
                    bidiData = null;
                }
            }
            catch (Exception exc)
            {
                string exceptionError = String.Format(Common.Framework.Properties.Resources.PrintEngineReadWriteErrorReasonExceptionEx, printer.Name);
                printerCommunicationErrors.AddBidiDataError(exceptionError, exc);
                throw;
            }
        }

        public void SetDirectPrintInterface(Interface dpi)
        {
            _directPrintInterface = dpi;
        }

        /// <summary>
        /// Returns a new selector on each call; the selector holds no state.
        /// </summary>
        public IPrintProcessorSelector GetPrintProcessorSelector()
        {
            return new DirectPrintProcessorSelector();
        }
    }

    public class DirectPrintProcessorSelector : IPrintProcessorSelector
    {
        /// <summary>
        /// Ignores both arguments: every region and printer maps to Type1DirectPrintProcessorID.
        /// </summary>
        public Guid GetPrintProcessorID(Region printRegion, IPrinter printer)
        {
            return Constants.Type1DirectPrintProcessorID;
        }
    }
}
