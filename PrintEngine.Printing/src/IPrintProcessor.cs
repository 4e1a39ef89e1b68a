// Written for the build: the print-processor contract (implemented by PrintEngine.Printing.Direct's
// Type1DirectPrintProcessor, created by PrintProcessorFactory; called by LabelPreview,
// TORVOVO.BatchPrint.App, TORVOVO.Common.Components and TORVOVO.ManageParts.App).
using System;
using System.Collections.Generic;
using System.IO;
using PrintEngine.Common;
using PrintEngine.PrinterServices;
using PrintEngine.UDF;

namespace PrintEngine.Printing
{
    public delegate void PrintStatusEventHandler(object sender, EventArgs e);

    /// <summary>Raised once a print started by PrintAsync has ended.</summary>
    public delegate void PrintCompletedEventHandler(object sender, bool cancelled);

    public interface IPrintProcessor
    {
        event PrintStatusEventHandler PrintStatusChanged;

        event PrintCompletedEventHandler PrintCompleted;

        Guid ProcessorTypeId { get; }

        PrintProcessorType PrintProcessorType { get; }

        bool IsPrinting { get; }

        bool IsPrintJobComplete { get; set; }

        bool PrinterLowMemoryThresholdExceeded { get; set; }

        void PrintAsync(PrintOptions options, Region region);

        PrintJobErrors Print(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions);

        void CancelAsync();

        void PrintToPrinterAsVELMENIXFile(PrintOptions options, Stream velmenixFileStream);

        PrintJobErrors CreateThePrintJob(PrintOptions options, Region region, IBidirectionalInformation bidiInfo);

        PrintJobErrors CreateThePrintJob(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions);

        List<PrintPageLayout> GetPrintPageLayoutList();

        bool GetLabelLocationFromThePrintJob(int nLabelIndex, bool bUseAccumulativeLength, ref float xLoc, ref float yLoc);

        void GetPrintJobSize(ref double fPrintJobWidth, ref double fPrintJobLength);
    }
}
