namespace TELRALOR.Common.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the texts in Resources.resx; TranslationService reads the same
    /// resources by key.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ??= new ResourceManager("TELRALOR.Common.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string ExportReportLabelRoll => ResourceManager.GetString("ExportReportLabelRoll", resourceCulture);

        internal static string ExportReportTableCMYCartridgeCostPerPrint => ResourceManager.GetString("ExportReportTableCMYCartridgeCostPerPrint", resourceCulture);

        internal static string ExportReportTableCMYCartridgePrice => ResourceManager.GetString("ExportReportTableCMYCartridgePrice", resourceCulture);

        internal static string ExportReportTableKCartridgeCostPerPrint => ResourceManager.GetString("ExportReportTableKCartridgeCostPerPrint", resourceCulture);

        internal static string ExportReportTableKCartridgePrice => ResourceManager.GetString("ExportReportTableKCartridgePrice", resourceCulture);

        internal static string ExportReportTableLabelCostPerPrint => ResourceManager.GetString("ExportReportTableLabelCostPerPrint", resourceCulture);

        internal static string ExportReportTableLabelRollDimension => ResourceManager.GetString("ExportReportTableLabelRollDimension", resourceCulture);

        internal static string ExportReportTableLabelSupplyPrice => ResourceManager.GetString("ExportReportTableLabelSupplyPrice", resourceCulture);

        internal static string ExportReportTableMode => ResourceManager.GetString("ExportReportTableMode", resourceCulture);

        internal static string ExportReportTablePrintJob => ResourceManager.GetString("ExportReportTablePrintJob", resourceCulture);

        internal static string ExportReportTablePrintPerFullCMYCartridge => ResourceManager.GetString("ExportReportTablePrintPerFullCMYCartridge", resourceCulture);

        internal static string ExportReportTablePrintPerFullKCartridge => ResourceManager.GetString("ExportReportTablePrintPerFullKCartridge", resourceCulture);

        internal static string ExportReportTableQty => ResourceManager.GetString("ExportReportTableQty", resourceCulture);

        internal static string ExportReportTableRemainingTotalLengthOrCount => ResourceManager.GetString("ExportReportTableRemainingTotalLengthOrCount", resourceCulture);

        internal static string ExportReportTableTimePerPrint => ResourceManager.GetString("ExportReportTableTimePerPrint", resourceCulture);

        internal static string ExportReportTableTotalCost => ResourceManager.GetString("ExportReportTableTotalCost", resourceCulture);

        internal static string ExportReportTableTotalLengthOrCount => ResourceManager.GetString("ExportReportTableTotalLengthOrCount", resourceCulture);
    }
}
