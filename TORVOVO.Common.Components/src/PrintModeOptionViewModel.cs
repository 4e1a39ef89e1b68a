// Written for the build: one print quality mode that the printer offers, as listed on the print
// page (PrintControl.PrintModeOptions) and in the batch print settings.
namespace TORVOVO.Common.Components
{
    public class PrintModeOptionViewModel
    {
        public PrintModeOptionViewModel(string printModeName)
        {
            OriginalPrintModeName = printModeName;
        }

        /// <summary>The mode name as the printer reports it; print options carry this name.</summary>
        public string OriginalPrintModeName { get; }

        public override string ToString()
        {
            return OriginalPrintModeName;
        }
    }
}
