/*
 * Configures the mapping step for file-based sources. From a file path, or from the file path and
 * header flag stored in a scheme's adapter, it sets the step's DataSourceType, Database and
 * IsFirstRowHeader according to the file's extension. Excel extensions are tested first, then
 * text, then JSON, and because the text test accepts every extension that is neither Excel nor
 * JSON, each path lands in one of the three branches. The base class's parameterless SetupScheme
 * and single-argument SetupSelectionForScheme throw NotSupportedException, so callers use the
 * overloads that take an EditMappingsViewModel.
 */
using TORVOVO.DataPipeline.App.DataMapping;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using System;
using System.IO;
using System.Linq;

namespace TORVOVO.DataPipeline.App
{
    public class SpreadsheetDataSourceViewModel : DataSourceViewModel
    {
        private static readonly string[] TextExtensions = new[] { ".txt", ".csv", ".tab" };
        private static readonly string[] ExcelExtensions = new[] { ".xls", ".xlsx" };
        private static readonly string[] JsonExtensions = new[] { ".json" };

        public SpreadsheetDataSourceViewModel()
        {
        }

        /// <summary>
        /// Returns true after setting up the step; for example "orders.XLSX" selects Excel,
        /// "list.dat" or a name with no extension selects text, and "feed.json" selects JSON.
        /// </summary>
        public bool SetupScheme(EditMappingsViewModel EditMappingsViewModel, string SampleFilePath, bool isFirstRowHeader)
        {
            if (IsExcelFile(SampleFilePath))
            {
                SetupExcel(EditMappingsViewModel, SampleFilePath, isFirstRowHeader);
                return true;
            }
            else if (IsTextFile(SampleFilePath))
            {
                SetupText(EditMappingsViewModel, SampleFilePath, isFirstRowHeader);
                return true;
            }
            else if (IsJsonFile(SampleFilePath))
            {
                SetupJson(EditMappingsViewModel, SampleFilePath, isFirstRowHeader);
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool SetupScheme()
        {
            throw new NotSupportedException();
        }

        internal override void SetupSelectionForScheme(UdfDataScheme scheme)
        {
            throw new NotSupportedException();
        }

        internal void SetupSelectionForScheme(EditMappingsViewModel EditMappingsViewModel, UdfDataScheme scheme)
        {
            // Edits on this scheme are made with ShouldTriggerIOMessages off, and the finally
            // block turns the flag back on even when setup throws.
            var model = EditMappingsViewModel.Scheme;
            try
            {
                var adapter = scheme.DataAdapter as DatabaseAdapterBase;
                if (adapter == null)
                {
                    // Only DatabaseAdapterBase carries the file path and header flag read below,
                    // so other adapters are rejected.
                    throw new ArgumentException("Adapter must be a DatabaseAdapterBase");
                }
                if (model != null)
                    model.ShouldTriggerIOMessages = false;

                if (IsExcelFile(adapter.DatabaseFile))
                {
                    SetupExcel(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
                else if (IsTextFile(adapter.DatabaseFile))
                {
                    SetupText(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
                else if (IsJsonFile(adapter.DatabaseFile))
                {
                    SetupJson(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
            }
            finally
            {
                // Sets true instead of restoring a saved value, so the flag is on after the call
                // whatever it was before.
                if (model != null)
                    model.ShouldTriggerIOMessages = true;
            }
        }

        /// <summary>
        /// Works like the scheme overload, but reads the adapter from the step's own scheme instead
        /// of a passed one.
        /// </summary>
        internal void SetupSelectionForScheme(EditMappingsViewModel EditMappingsViewModel)
        {
            var model = EditMappingsViewModel.Scheme;
            try
            {
                var adapter = model.UdfDataScheme.DataAdapter as DatabaseAdapterBase;
                if (adapter == null)
                {
                    throw new ArgumentException("Adapter must be a DatabaseAdapterBase");
                }
                if (model != null)
                    model.ShouldTriggerIOMessages = false;

                if (IsExcelFile(adapter.DatabaseFile))
                {
                    SetupExcel(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
                else if (IsTextFile(adapter.DatabaseFile))
                {
                    SetupText(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
                else if (IsJsonFile(adapter.DatabaseFile))
                {
                    SetupJson(EditMappingsViewModel, adapter.DatabaseFile, adapter.IsFirstRowHeader);
                }
            }
            finally
            {
                if (model != null)
                    model.ShouldTriggerIOMessages = true;
            }
        }


        public override string FormatDataSourceLocation(DatabaseAdapterBase adapter)
        {
            // Shows only the file name; for example a Database file of "C:\Data\orders.xlsx" gives
            // "orders.xlsx".
            return Path.GetFileName(adapter.DatabaseFile);
        }

        public override bool IsSupportedDataAdapter(Guid typeId)
        {
            // Accepts the three Excel adapter type ids and the delimited text one.
            return typeId == DataBindingConstants.ExcelAdapterTypeId || typeId == DataBindingConstants.ExcelDataReaderAdapterTypeId ||
                typeId == DataBindingConstants.AdvancedExcelDataReaderAdapterTypeId || typeId == DataBindingConstants.DelimitedTextFileAdapterTypeId;
        }

        private void SetupExcel(EditMappingsViewModel step, string file, bool isFirstRowHeader)
        {
            step.DataSourceType = DatabaseType.Excel;
            step.Database = file;
            step.IsFirstRowHeader = isFirstRowHeader;
        }

        private void SetupText(EditMappingsViewModel step, string file, bool isFirstRowHeader = true)
        {
            step.DataSourceType = DatabaseType.Text;
            step.Database = file;
            step.IsFirstRowHeader = isFirstRowHeader;
        }

        private void SetupJson(EditMappingsViewModel step, string file, bool isFirstRowHeader)
        {
            step.DataSourceType = DatabaseType.Json;
            step.Database = file;
            step.IsFirstRowHeader = isFirstRowHeader;
        }

        private bool IsExcelFile(string file)
        {
            var ext = Path.GetExtension(file);
            // Compares case-insensitively, so ".XLS" matches; Path.GetExtension includes the
            // leading dot, as the table entries do.
            return ExcelExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsTextFile(string file)
        {
            var ext = Path.GetExtension(file);
            // Text means neither Excel nor JSON, so files without an extension also count as text.
            return !ExcelExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase))
                && !JsonExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsJsonFile(string file)
        {
            var ext = Path.GetExtension(file);
            return JsonExtensions.Any(x => string.Equals(x, ext, StringComparison.OrdinalIgnoreCase));
        }

    }
}
