/*
 * Builds the list of data-source entries shown for a design, one entry per distinct scheme, with
 * some schemes grouped under an existing entry. Excel schemes that share a file location, and
 * database schemes that share a database file, are attached to an existing entry as related
 * schemes rather than getting their own. InitializeControlFromDesign is the main entry point: it
 * gathers the design's schemes, skips the kinds not listed as data sources, trims table names, and
 * passes each scheme to AddDataSourceItemViewModel. After all schemes are added, it refreshes
 * every entry's UI properties. ClearItems and Dispose release each entry's state before the
 * collection is emptied or dropped.
 */
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Core.Design;
using TORVOVO.CommonData;
using PrintEngine.UDF.DataAdapters;

namespace TORVOVO.Common.Components
{
    public class DataSourceControlViewModel : IDisposable
    {
        private EditorControl _editorControl;
        public ObservableCollection<DataSourceItemViewModel> Items { get; private set; }
        public EditorControl EditorControl
        {
            get { return _editorControl; }
            set { _editorControl = value; }
        }

        public DataSourceControlViewModel()
        {
            Items = new ObservableCollection<DataSourceItemViewModel>();
        }

        /// <summary>
        /// Compares the adapter's exact runtime type, so a subclass of either adapter type returns
        /// null, as does any other adapter.
        /// </summary>
        public string GetSequenceTypeFromScheme(UdfDataScheme scheme = null)
        {
            if (scheme.DataAdapter.GetType().Equals(typeof(SerializedCounterDataAdapter)))
            {
                return "Counter";
            }
            if (scheme.DataAdapter.GetType().Equals(typeof(SerializedDataAdapter)))
            {
                return "Sequence";
            }
            return null;
        }

        /// <summary>
        /// adds a DataSourceItemViewModel to the ViewModel.Items colleciton
        /// </summary>
        /// <param name="design"></param>
        /// <param name="dataScheme"></param>
        public void AddDataSourceItemViewModel(Design design, UdfDataScheme dataScheme)
        {
            // When no editor id is set, one is inferred from the type id and written back onto the
            // scheme, so the grouping checks below can see it. Any other type id leaves the id
            // blank, and the scheme goes straight to the duplicate check.
            if (string.IsNullOrWhiteSpace(dataScheme.EditorId))
            {
                if (dataScheme.TypeId == BoundDataTypeGuids.SerializedData)
                {
                    dataScheme.EditorId = "Sequence";
                }
                else if (dataScheme.TypeId == BoundDataTypeGuids.DatabaseData)
                {
                    dataScheme.EditorId = "AdvancedImport";
                }
            }

            // Example: two ExcelImport schemes point at the same file. The first gets a new entry,
            // and the second is attached to that entry with no entry of its own.
            if (dataScheme.EditorId == "ExcelImport")
            {
                DataSourceItemViewModel dsiViewModel = GetMatchingExcelDataSource(dataScheme);
                if (dsiViewModel != null)
                {
                    dsiViewModel.AddRelatedDataScheme(dataScheme);
                    return;
                }
            }
            else if (dataScheme.EditorId == "AdvancedImport")
            {
                DataSourceItemViewModel dsiViewModel = GetMatchingAdvancedImportDataSource(dataScheme);
                if (dsiViewModel != null)
                {
                    dsiViewModel.AddRelatedDataScheme(dataScheme);
                    return;
                }
            }

            // A scheme whose SchemeId already matches an entry's DataScheme is ignored, so calling
            // this twice with the same scheme adds only one entry.
            if (!Items.Any(x => x.DataScheme?.SchemeId == dataScheme.SchemeId))
            {
                Items.Add(new DataSourceItemViewModel(this, design, dataScheme));
            }
        }

        public void RemoveDataSourceItemViewModel(DataSourceItemViewModel viewModel)
        {
            // Asking to remove an entry that isn't in the collection does nothing.
            DataSourceItemViewModel match = Items.FirstOrDefault(x => x == viewModel);
            if (match != null)
            {
                Items.Remove(match);
            }
        }

        public void ClearItems()
        {
            // Each entry's schemes are cleared before the entries themselves are removed from the
            // collection.
            foreach (DataSourceItemViewModel item in Items)
            {
                item.ClearSchemes();
            }
            Items.Clear();
        }

        /// <summary>
        /// loops through the data design in a design data field, adding the reports to the viewmodel
        /// </summary>
        /// <param name="design">the design with data defined</param>
        public void InitializeControlFromDesign(Design design)
        {
            if (design == null)
            {
                return;
            } 
            // The running application is resolved from the service locator, and its id decides
            // whether serialized counter schemes are kept.
            var application = BWServiceLocator.Current.GetInstance<ApplicationBase>();

            var schemes = design.GetAllDataSchemes();

            // PrintStation doesnt support Serialized Counters
            if (application.Id == ApplicationConstants.PRINTSTATION)
            {
                // The filter is lazy, so it is applied as the loop below enumerates the schemes.
                schemes = schemes.Where(x => x.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId);
            }

            foreach (UdfDataScheme udfDataScheme in schemes)
            {
                // Do not include the Date/Time data source
                if (udfDataScheme.TypeId == BoundDataTypeGuids.DateTimeData)
                {
                    continue;
                }

                // Do not include multi-scheme merging adapters (joins).
                if (udfDataScheme.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId)
                {
                    continue;
                }

                // Don't include the combine fields tool
                if (udfDataScheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                {
                    continue;
                }

                // Do not include GS1
                if (udfDataScheme.DataAdapter is Gs1GeneratedDataAdapter)
                {
                    continue;
                }

                // This changes the scheme's own table name, and TrimEnd strips every trailing '$':
                // "Sheet1$" becomes "Sheet1" and "A$$" becomes "A".
                if (udfDataScheme.TableToUse?.Name != null)
                {
                    udfDataScheme.TableToUse.Name = udfDataScheme.TableToUse.Name.TrimEnd('$');
                }

                this.AddDataSourceItemViewModel(design, udfDataScheme);
            }

            // The refresh runs only after the loop has added every scheme, so each entry also
            // reflects the related schemes grouped into it.
            foreach (DataSourceItemViewModel viewModel in Items)
            {
                viewModel.RefreshUIProperties();
            }
        }

        /// <summary>
        /// Returns the Excel Data Source with a matching excel file location as what is set in the passed in scheme
        /// </summary>
        /// <param name="schemeToCheck"></param>
        /// <returns></returns>
        private DataSourceItemViewModel GetMatchingExcelDataSource(UdfDataScheme schemeToCheck)
        {
            // A scheme without an Excel adapter gets null back, so the caller gives it its own
            // entry.
            var reverseExcelDataAdapter = schemeToCheck.DataAdapter as ExcelDataReaderAdapter;
            if (reverseExcelDataAdapter != null)
            {
                var excelDataConnections = Items.Where(x => x.DataScheme.EditorId == "ExcelImport");
                foreach (var excelDataConnection in excelDataConnections)
                {
                    ExcelDataReaderAdapter adapter = excelDataConnection.DataScheme?.DataAdapter as ExcelDataReaderAdapter;

                    if (adapter != null)
                    {
                        // The SchemeId check stops a scheme from matching its own entry, and the
                        // first entry with an equal FileLocation is returned.
                        if (excelDataConnection.DataScheme.SchemeId != schemeToCheck.SchemeId && adapter.FileLocation == reverseExcelDataAdapter.FileLocation)
                        {
                            return excelDataConnection;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the scheme which matched the passed in scheme for the selected ado net db file.
        /// </summary>
        /// <param name="schemeToCheck"></param>
        /// <returns></returns>
        private DataSourceItemViewModel GetMatchingAdvancedImportDataSource(UdfDataScheme schemeToCheck)
        {
            // A scheme without a DatabaseAdapterBase adapter gets null back, so the caller gives
            // it its own entry.
            DatabaseAdapterBase currentAdapter = schemeToCheck.DataAdapter as DatabaseAdapterBase;

            // If the DataAdapter isn't an ADO Net DataAdapter, we just return null
            if (currentAdapter != null)
            {
                var allBoundSchemes = Items.Where(x => x.DataScheme?.EditorId == "AdvancedImport");

                foreach (var schemeInList in allBoundSchemes)
                {
                    DatabaseAdapterBase loopAdapter = schemeInList.DataScheme?.DataAdapter as DatabaseAdapterBase;
                    if (loopAdapter != null)
                    {
                        // Same rule as the Excel lookup: another scheme's entry with an equal
                        // DatabaseFile is returned, and the first match wins.
                        if (schemeInList.DataScheme.SchemeId != schemeToCheck.SchemeId && loopAdapter.DatabaseFile == currentAdapter.DatabaseFile)
                        {
                            return schemeInList;
                        }
                    }
                }
            }

            return null;
        }
        public void Dispose()
        {
            // Entries are disposed first, then both references are cleared, and Items is null
            // afterwards, so the view model can't be used after this call.
            foreach (DataSourceItemViewModel viewModel in Items)
            {
                viewModel.Dispose();
            }
            this.EditorControl = null;
            this.Items = null;
        }
    }
}
