using System;
using TELRALOR.Common.Interfaces.Data;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// One printed job in the history (table PrintAudits).
    /// </summary>
    public class PrintAudit : IPrintAudit
    {
        /// <summary>
        /// Key by EF naming convention. Left at 0 on new rows, so the database assigns it on
        /// insert.
        /// </summary>
        public long ID { get; set; }
        public string PrintJob { get; set; }
        /// <summary>
        /// Amounts and counts are kept as the strings supplied; nothing here parses them.
        /// </summary>
        public string Quantity { get; set; }
        public string Mode { get; set; }
        public string TotalCost { get; set; }
        public DateTime PrintDate { get; set; }
        /// <summary>
        /// Unique together with PrinterId; a null StartDate never conflicts.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public string PrinterId { get; set; }
        public string LabelSupplyId { get; set; }
        public string LabelSupplyPrice { get; set; }
        public string LabelCostPerPrint { get; set; }
        public string LabelTimePerPrint { get; set; }
        public string LabelLengthOrCount { get; set; }
        public string LabelRemaining { get; set; }
        public string Dimensions { get; set; }
        public bool IsContinuous { get; set; }
        public string KPrice { get; set; }
        public string KCostPerPrint { get; set; }
        public string KTimePerPrint { get; set; }
        public string KFullCount { get; set; }
        public string KRemaining { get; set; }
        public string CmyPrice { get; set; }
        public string CmyCostPerPrint { get; set; }
        public string CmyTimePerPrint { get; set; }
        public string CmyFullCount { get; set; }
        public string CmyRemaining { get; set; }

        /// <summary>
        /// A new, untracked row holding the values of <paramref name="source"/>.
        /// </summary>
        public static PrintAudit Clone(IPrintAudit source) => new PrintAudit
        {
            PrintJob = source.PrintJob,
            Quantity = source.Quantity,
            Mode = source.Mode,
            TotalCost = source.TotalCost,
            PrintDate = source.PrintDate,
            StartDate = source.StartDate,
            PrinterId = source.PrinterId,
            LabelSupplyId = source.LabelSupplyId,
            LabelSupplyPrice = source.LabelSupplyPrice,
            LabelCostPerPrint = source.LabelCostPerPrint,
            LabelTimePerPrint = source.LabelTimePerPrint,
            LabelLengthOrCount = source.LabelLengthOrCount,
            LabelRemaining = source.LabelRemaining,
            Dimensions = source.Dimensions,
            IsContinuous = source.IsContinuous,
            KPrice = source.KPrice,
            KCostPerPrint = source.KCostPerPrint,
            KTimePerPrint = source.KTimePerPrint,
            KFullCount = source.KFullCount,
            KRemaining = source.KRemaining,
            CmyPrice = source.CmyPrice,
            CmyCostPerPrint = source.CmyCostPerPrint,
            CmyTimePerPrint = source.CmyTimePerPrint,
            CmyFullCount = source.CmyFullCount,
            CmyRemaining = source.CmyRemaining
        };

        /// <summary>
        /// Shows StartDate when set, else PrintDate, in the culture's general short date and time
        /// format.
        /// </summary>
        public override string ToString() => $"print job {PrintJob} on {PrinterId} at {StartDate ?? PrintDate:g}";
    }
}
