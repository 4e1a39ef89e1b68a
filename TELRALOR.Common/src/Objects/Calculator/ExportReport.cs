using System;
using System.Collections.Generic;
using System.Linq;
using TELRALOR.Common.Interfaces.Data;

namespace TELRALOR.Common.Objects.Calculator
{
    /// <summary>
    /// The print history of one printer over a date range, as written to a report.
    /// </summary>
    public class ExportReport
    {
        public string PrinterName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime CreatedDate { get; set; } = DateTime.Now;
        public IEnumerable<IPrintAudit> Audit { get; set; } = Enumerable.Empty<IPrintAudit>();

        /// <summary>
        /// The lines above the report's table, one per row.
        /// </summary>
        public string[] ToPdfHeader() => new[]
        {
            PrinterName ?? string.Empty,
            $"{StartDate:d} - {EndDate:d}",
            $"{CreatedDate:g}"
        };
    }
}
