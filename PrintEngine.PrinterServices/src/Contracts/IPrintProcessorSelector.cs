// Written for the build: picks the print processor for a region (implemented by PrintEngine.PrinterServices.DirectPrint's DirectPrintProcessorSelector).
using System;
using PrintEngine.UDF;

namespace PrintEngine.PrinterServices
{
    /// <summary>Picks the print processor for a region printed on a printer.</summary>
    public interface IPrintProcessorSelector
    {
        Guid GetPrintProcessorID(Region printRegion, IPrinter printer);
    }
}
