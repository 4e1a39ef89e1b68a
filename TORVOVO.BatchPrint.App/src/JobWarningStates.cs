// Written for the build: the supply warnings last shown for a print (part, printer, ribbon, manual
// substrate, cut, cartridge, colour mode). The same warnings twice in a row are not asked again.
namespace TORVOVO.BatchPrint.App
{
    public struct JobWarningStates
    {
        public JobWarningStates(bool isInvalidPartInstalled, bool printerNotAvailable, bool isInvalidRibbonInstalled, bool isFlashManualPartInstalled,
            bool isCutError, bool isCartridgeBidiNotAvailable, bool isColorModeMismatch)
        {
            IsInvalidPartInstalled = isInvalidPartInstalled;
            PrinterNotAvailable = printerNotAvailable;
            IsInvalidRibbonInstalled = isInvalidRibbonInstalled;
            IsFlashManualPartInstalled = isFlashManualPartInstalled;
            IsCutError = isCutError;
            IsCartridgeBidiNotAvailable = isCartridgeBidiNotAvailable;
            IsColorModeMismatch = isColorModeMismatch;
        }

        public bool IsInvalidPartInstalled { get; }
        public bool PrinterNotAvailable { get; }
        public bool IsInvalidRibbonInstalled { get; }
        public bool IsFlashManualPartInstalled { get; }
        public bool IsCutError { get; }
        public bool IsCartridgeBidiNotAvailable { get; }
        public bool IsColorModeMismatch { get; }
    }
}
