using System;

namespace PrintEngine.Common
{
    /// <summary>
    /// Describes a print job error that may occur while printing a label.
    /// </summary>
    [Flags]
    public enum PrintJobErrors
    {
        /// <summary>No error occurred.</summary>
        NoError = 0,

        /// <summary>Device-dependent status information could not be retrieved from printer.</summary>
        NoBidiDataGotten = 1,

        /// <summary>Label is wider than the installed supply.</summary>
        LabelIsWiderThanInstalledSupply = 2,

        /// <summary>Label is longer than the installed supply.</summary>
        LabelIsLongerThanInstalledSupply = 4,

        /// <summary>The printer's driver is not installed on this system.</summary>
        PrinterDriverNotExists = 8,

        /// <summary>No printer was chosen for the job.</summary>
        NoPrinterSpecified = 16,

        /// <summary>The job was laid out, but some labels do not fit on the supply and are not printed.</summary>
        AllocationSuccessfulButLabelsLost = 32,

        // Other names the print processors use.
        None = NoError,
        WidthTooLarge = LabelIsWiderThanInstalledSupply,
        HeightTooLarge = LabelIsLongerThanInstalledSupply,
        /// <summary>The print page's (TORVOVO.Common.Components) name for a label wider than the installed part.</summary>
        InstalledPartTooSmall = LabelIsWiderThanInstalledSupply,
        /// <summary>Content longer than a panel of the installed ribbon.</summary>
        InstalledRibbonTooSmall = 64,
        /// <summary>Neither the installed part nor the installed ribbon fits the label.</summary>
        LabelRibbonMismatch = 128
    }
}
