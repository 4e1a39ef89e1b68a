/*
 * Turns a print audit into the header row and the value row of an exported report table, both as
 * string arrays. The two arrays are parallel: entry i of the headers labels entry i of the values.
 * The table builders place each entry in the cell with the same index.
 */
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Properties;

namespace TELRALOR.Common.Extensions
{
    public static class IPrintAuditExtensions
    {
        /// <summary>
        /// 17 localized headers. The order must match ToValuesArray exactly; for example, the label
        /// roll header pairs with LabelSupplyId. Adding or moving a header means changing both
        /// arrays and the table's column count.
        /// </summary>
        public static string[] ToHeadersArray(this IPrintAudit a) => new[]
        {
            Resources.ExportReportTablePrintJob,
            Resources.ExportReportTableQty,
            Resources.ExportReportTableMode,
            Resources.ExportReportTableKCartridgePrice,
            Resources.ExportReportTableCMYCartridgePrice,
            Resources.ExportReportTableLabelSupplyPrice,
            Resources.ExportReportTableLabelCostPerPrint,
            Resources.ExportReportLabelRoll,
            Resources.ExportReportTableTimePerPrint,
            Resources.ExportReportTableTotalLengthOrCount,
            Resources.ExportReportTableRemainingTotalLengthOrCount,
            Resources.ExportReportTableLabelRollDimension,
            Resources.ExportReportTableKCartridgeCostPerPrint,
            Resources.ExportReportTablePrintPerFullKCartridge,
            Resources.ExportReportTableCMYCartridgeCostPerPrint,
            Resources.ExportReportTablePrintPerFullCMYCartridge,
            Resources.ExportReportTableTotalCost
        };

        /// <summary>
        /// Values are copied as they are, and entries may be null; BuildTableValueRows prints a
        /// null as an empty cell.
        /// </summary>
        public static string[] ToValuesArray(this IPrintAudit audit) => new[]
        {
            audit.PrintJob,
            audit.Quantity,
            audit.Mode,
            audit.KPrice,
            audit.CmyPrice,
            audit.LabelSupplyPrice,
            audit.LabelCostPerPrint,
            audit.LabelSupplyId,
            audit.LabelTimePerPrint,
            audit.LabelLengthOrCount,
            audit.LabelRemaining,
            audit.Dimensions,
            audit.KCostPerPrint,
            audit.KFullCount,
            audit.CmyCostPerPrint,
            audit.CmyFullCount,
            audit.TotalCost
        };
    }
}
