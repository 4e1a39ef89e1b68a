/*
 * Holds the text fields reported for one print job and offers parsed views of the status, render
 * time and page count; each parsed view returns Unknown or null when the text does not match.
 */
using System;
using System.Globalization;

namespace ME.MonitoringEngineShared
{
    public class PrintJobItem
    {
        public PrintJobItem(string internalName)
        {
            // New items start active; PrintJobsList marks one inactive on a failed record and then
            // removes it.
            IsActive = true;
            InternalName = internalName;
        }

        public string InternalName { get; private set; }

        public bool IsActive { get; set; }

        public bool IsPrintJobComplete { get; set; }

        public string Name { get; set; }

        public string ExternalJobStatus { get; set; }

        public PrintJobStatus ExternalJobStatusAsPrintJobStatus
        {
            get
            {
                // Matching is exact and case-sensitive, so any other text, including null, maps to
                // Unknown.
                switch (ExternalJobStatus)
                {
                    case "Print Pending":
                        return PrintJobStatus.PrintPending;
                    case "Print Complete":
                        return PrintJobStatus.PrintComplete;
                    case "Printing":
                        return PrintJobStatus.Printing;
                    case "Print Error":
                        return PrintJobStatus.PrintError;
                    default:
                        return PrintJobStatus.Unknown;
                }
            }
        }

        public string Creator { get; set; }

        public string ExternalId { get; set; }

        public int? JobId { get; set; }

        public string RenderedOn { get; set; }

        public DateTime? RenderedOnAsDateTime
        {
            get
            {
                DateTime result;
                // Accepts exactly fourteen digits in year, month, day, hour, minute, second order,
                // read as local time; null, empty or any other layout gives null.
                if (DateTime.TryParseExact(RenderedOn, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out result))
                {
                    return result;
                }
                return null;
            }
        }

        public string NumberOfPages { get; set; }

        public int? NumberrOfPagesAsInteger
        {
            get
            {
                int result;
                // For example "12" gives 12, while null, an empty string or "12 pages" gives null.
                if (int.TryParse(NumberOfPages, out result))
                {
                    return result;
                }
                return null;
            }
        }
    }
}
