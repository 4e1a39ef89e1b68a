using log4net;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using PrintEngine.PrinterServices;
using System;
using System.IO;
using System.Linq;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Helpers for working with the external print utility application.
    /// </summary>
    public static class SyranexPrintUtilityHelper
    {
        #region Constants and readonly fields
        // Print utility path and arguments
        private const string SYRANEX_PRINT_UTILITY_PATH = @"C:\Program Files\Label Vendor\Label Print Utility\Label Print Utility.exe";
        /// <summary>
        /// Arguments to pass when launching the print utility.
        /// </summary>
        public const string SYRANEX_PRINT_UTILITY_ARGUMENTS = "/FromVELMENIX";
        #endregion

        /// <summary>
        /// Is the passed in printer name a valid print utility printer name?
        /// </summary>
        public static bool IsSyranexPrintUtilityPrinter(this string printerName)
        {
            // A blank name is rejected before the lookup in the known print utility printer names.
            return !string.IsNullOrWhiteSpace(printerName) && Printers.SyranexPrintUtilityPrinterNames.Contains(printerName);
        }

        /// <summary>
        /// Identifies if the print utility application is installed and will return its path
        /// </summary>
        public static (bool IsInstalled, string SyranexPrintUtilityPath) IsSyranexPrintUtilityInstalled()
        {
            // Only the fixed install location is checked. The path is returned even when the file
            // does not exist.
            return (File.Exists(SYRANEX_PRINT_UTILITY_PATH), SYRANEX_PRINT_UTILITY_PATH);
        }

    }
}
