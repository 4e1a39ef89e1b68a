// Written for the build: the kinds used by the printer info dialog (PrinterInfoModel,
// PrinterInfoCheckModel, PrinterInfoViewModel) and by the print page's printer-status analytics.
using System;

namespace TORVOVO.Common.Components
{
    public enum PrinterInfoStatusType
    {
        Unknown,
        Ready,
        Warning,
        Error,
        LostConnection
    }

    public enum PrinterInfoCheckType
    {
        Supply,
        Ribbon,
        Battery,
        BatteryCharging,
        Wireless
    }

    /// <summary>Where the printer info button sits: the editor or the print page.</summary>
    public enum PrinterInfoButtonControlLocation
    {
        Editor,
        PrintPage
    }

    /// <summary>
    /// A printer status (error or warning) reported to analytics; the print page keeps the last one
    /// sent so that a repeated status is reported once.
    /// </summary>
    public class PrinterInfoStatusAnalyticsData
    {
        public string PrinterName { get; set; }
        public string StatusTitle { get; set; }
        public PrinterInfoStatusType StatusType { get; set; }

        public bool HasPrinterInfoStatusAnalyticsDataChanged(PrinterInfoStatusAnalyticsData other)
        {
            if (other == null)
            {
                return false;
            }
            return !string.Equals(PrinterName, other.PrinterName, StringComparison.Ordinal)
                || !string.Equals(StatusTitle, other.StatusTitle, StringComparison.Ordinal)
                || StatusType != other.StatusType;
        }
    }
}
