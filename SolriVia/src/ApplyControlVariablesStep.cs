/*
 * Turns each incoming work item into print-ready data, either by restoring a saved reprint from
 * its zip archive or by reading a new input file. For new files, the text, Excel or JSON data is
 * read into a DataTable and the configured printer, label-count and template columns are checked.
 * Rows are then expanded by copy count and split per printer and template into CSV files in the
 * work folder, and child work items are pushed to the Outlet. When reprints are enabled, a zip
 * archive of the per-child CSV text and counter values is written. Init must run first, because it
 * fills the fields that every later call reads. The three column-name fields are shared state: a
 * new-file run may rewrite them from a column index to a column name, and they are restored before
 * the next item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleChannels;
using SimpleChannels.Exceptions;
using System.Data;
using System.IO;
using DaEventViewerRuntime;
using PrintEngine.LabelProperties;
using PrintEngine.Common;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF;
using ZALVIRELCore;
using ExcelDataReader;
using TORVOVO.CommonData;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using LumenWorks.Framework.IO.Csv;
using SolriVia.Properties;
using SolriVia.Extensions;
using Newtonsoft.Json.Linq;

namespace SolriVia
{
    /// <summary>
    /// A pipeline step driven by ChannelStepBase. All per-channel settings come from Init, and the
    /// only state that changes across work items is the reprint counter and the temporarily
    /// rewritten column-name fields.
    /// </summary>
    class ApplyControlVariablesStep : ChannelStepBase
    {
        /// <summary>
        /// Path of the channel's template. It is the fallback when a row names no template, the
        /// folder that relative template names are resolved against, and the source of counters
        /// when no override exists.
        /// </summary>
        private string _defaultTemplateFileName;
        /// <summary>
        /// Delimiter used when Excel or JSON data is turned into CSV text, whether for child input
        /// files or for reprint archive entries.
        /// </summary>
        private readonly char _xlsxToCsvDefaultDelimiter = ',';
        /// <summary>
        /// Template override mappings. A non-empty collection turns on template override even
        /// without a template column, and it switches template lookup to treating row values as
        /// file paths.
        /// </summary>
        private DataMapping.TemplateOverrideFieldMaps _templateOverrideFieldMaps;
        /// <summary>
        /// Folder where the per-child and per-template CSV files are written.
        /// </summary>
        private string _internalWorkFolderPath;
        /// <summary>
        /// Configured label-count column. If the data has no header row, this is a 1-based column
        /// index as a string; ProcessWatchFolderData may replace it with the real column name for
        /// one item and then restores it.
        /// </summary>
        private string _labelCountColumnName;
        private string _printerColumnName;
        private string _defaultPrinterName;
        private int _defaultLabelCount;
        private string _templateColumnName;
        private string _defaultSampleFilePath;
        /// <summary>
        /// When true, every new input also produces a reprint zip archive through
        /// CreateReprintData.
        /// </summary>
        private bool _shouldGenerateReprints;
        /// <summary>
        /// Chosen in Init from the text adapter settings or the Excel adapter settings, depending
        /// on the sample file's extension. It controls both reading and writing of header rows.
        /// </summary>
        private bool _dataHasHeaderRow;
        /// <summary>
        /// Delimiter for reading text inputs and for writing child files that do not come from
        /// Excel.
        /// </summary>
        private char _inputFileDelimiter;
        private char? _inputFileEncapsulator;
        private string _channelName;
        /// <summary>
        /// Replaced with a fresh instance each time CreateCounterDictionaryForReprintData loads a
        /// template, so it only reflects the last template loaded.
        /// </summary>
        private CounterInTemplateXML _counterInTemplate;

        /// <summary>
        /// Counts reprint requests handled by this instance. Each value is used once to make
        /// restored reprint file names unique.
        /// </summary>
        private int _reprintCount;
        /// <summary>
        /// Guards the increment of _reprintCount, so concurrent reprint requests never get the same
        /// counter value.
        /// </summary>
        private readonly object _reprintLockObject = new object();
        /// <summary>
        /// Constructor
        /// </summary>
        public ApplyControlVariablesStep(string name, IWorkQueue inQueue, IWorkQueue outQueue)
            : base(name, Resources.ApplyControlVariablesStepReportName, inQueue, outQueue)
        {

        }

        /// <inheritdoc/>
        public override void Init(ChannelConfigBase channelConfigBase)
        {
            // The cast throws InvalidCastException if the step is given any other config type.
            var channelConfig = (ChannelConfig)channelConfigBase;
            _internalWorkFolderPath = channelConfig.InternalWorkFolderPath;
            _labelCountColumnName = channelConfig.LabelCountColumnName;
            _printerColumnName = channelConfig.PrinterColumnName;
            _defaultSampleFilePath = channelConfig.InputSampleFullPath;
            _defaultPrinterName = channelConfig.PrinterName;
            _defaultLabelCount = channelConfig.DefaultLabelCount;
            _templateColumnName = channelConfig.TemplateColumnName;
            _shouldGenerateReprints = channelConfig.ShouldGenerateReprints;

            // The sample file's extension picks which adapter supplies the header flag. Every
            // extension except .xls and .xlsx counts as text here.
            if (CheckInputPathExtension(channelConfig.InputSampleFullPath))
            {
                _dataHasHeaderRow = channelConfig.AdapterSettings.HasHeaderRow;
            }
            else
            {
                _dataHasHeaderRow = channelConfig.ExcelAdapterSettings.IsFirstRowHeader;
            }
            // Delimiter and encapsulator always come from the text adapter settings, even for
            // Excel channels. Excel data written back to CSV uses _xlsxToCsvDefaultDelimiter
            // instead.
            _inputFileDelimiter = channelConfig.AdapterSettings.Delimiter;
            _inputFileEncapsulator = channelConfig.AdapterSettings.Encapsulator;

            _defaultTemplateFileName = channelConfig.TemplateFullPath;
            _templateOverrideFieldMaps = channelConfig.TemplateOverrideFieldMaps;
            _channelName = channelConfig.ChannelName;
        }

        /// <inheritdoc/>
        protected override WorkItem ProcessWorkItem(WorkItem incomingItem)
        {
            // Fresh per item, so counter values gathered for one input never reach another input's
            // archive.
            Dictionary<Guid, List<string>> counterDictionary = new Dictionary<Guid, List<string>>();
            // Saved copies of the configured column names. ProcessWatchFolderData may overwrite
            // the fields with real column names, and the finally block below puts these back so
            // the next item starts from the configured values even after an exception.
            string labelCountColumnNameCache = _labelCountColumnName;
            string printerColumnNameCache = _printerColumnName;
            string templateColumnNameCache = _templateColumnName;
            // A reprint request bypasses file splitting. Its data is rebuilt from the saved
            // archive and the same item continues downstream.
            if (incomingItem.HasField("IsReprint") && incomingItem.GetField<bool>("IsReprint") == true)
            {
                // Unlike ProcessWatchFolderData, these flags ignore _templateOverrideFieldMaps.
                // Reprint template handling therefore depends on the template column alone.
                bool overridePrinterName = !String.IsNullOrEmpty(_printerColumnName);
                bool overrideDefaultTemplate = !String.IsNullOrEmpty(_templateColumnName);
                bool overrideLabelCopies = !String.IsNullOrEmpty(_labelCountColumnName);
                RestorePreviousDataFromReprintRequest(incomingItem, overridePrinterName, overrideDefaultTemplate, overrideLabelCopies);
                return incomingItem;
            }
            else
            {
                // Each new input gets a new reprint Guid. The reprint code is its last four
                // characters in upper case: the string form has 36 characters, so Substring(32, 4)
                // of a Guid ending in "…1a2b" gives "1A2B".
                Guid reprintGuid = Guid.NewGuid();
                string reprintCode = reprintGuid.ToString().Substring(reprintGuid.ToString().Length - 4, 4).ToUpper();

                // When both fields are present, the file path wins and EplanJsonData is ignored.
                bool isInputDataFilePath = incomingItem.TryGetField<string>("InputDataFilePath", out string inputDataPath);
                bool isEplanData = incomingItem.TryGetField<string>("EplanJsonData", out string jsonDataPath);

                if (!isInputDataFilePath && !isEplanData)
                {
                    throw new ChannelRuntimeException(Resources.InputFileErrorMessage);
                }
                else if (isInputDataFilePath)
                {
                    try
                    {
                        // Returns either the same item or null (after its children went to the
                        // Outlet). The finally block restores the column fields in both cases.
                        return ProcessWatchFolderData(incomingItem, inputDataPath, reprintGuid, reprintCode, counterDictionary, labelCountColumnNameCache, printerColumnNameCache, templateColumnNameCache);
                    }
                    finally
                    {
                        _labelCountColumnName = labelCountColumnNameCache;
                        _printerColumnName = printerColumnNameCache;
                        _templateColumnName = templateColumnNameCache;
                    }
                }
                else if (isEplanData)
                {
                    // EPLAN JSON items pass through unchanged; no reprint fields are added here.
                    return incomingItem;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Decides how to split one input file and returns what the caller should pass on. There
        /// are four outcomes: the item itself when no control column is set, the item itself with a
        /// template override when only the template is controlled, or null after pushing child
        /// items for the printer-only, printer-plus-template and label-count-only cases.
        /// </summary>
        private WorkItem ProcessWatchFolderData(WorkItem incomingItem, string inputDataPath, Guid reprintGuid, string reprintCode, Dictionary<Guid, List<string>> counterDictionary, string labelCountColumnNameCache, string printerColumnNameCache, string templateColumnNameCache)
        {
            // Read file
            bool overridePrinterName = !string.IsNullOrEmpty(_printerColumnName);
            bool overrideLabelCopies = !string.IsNullOrEmpty(_labelCountColumnName);
            // The template mode is also switched on by a non-empty mapping list alone, without a
            // template column.
            bool overrideDefaultTemplate = !string.IsNullOrEmpty(_templateColumnName) || _templateOverrideFieldMaps.Count > 0;
            // True for every extension except .xls and .xlsx, so .json and .txt files are read by
            // the CSV reader in the branches below.
            bool isFilePathEndingAsCsv = CheckInputPathExtension(inputDataPath);

            // No control column is configured, so the file is not parsed for splitting. At most it
            // is copied into the reprint archive, and the item moves on as a single job.
            if (!overridePrinterName && !overrideLabelCopies && !overrideDefaultTemplate)
            {
                if (_shouldGenerateReprints)
                {
                    // JSON input becomes a one-row table first, then comma-separated text, so the
                    // archive always holds CSV-shaped entries.
                    if (String.Equals(Path.GetExtension(inputDataPath), ".json", StringComparison.OrdinalIgnoreCase))
                    {
                        string jsonCsvData = ReadJsonFile(incomingItem.GetField<string>("InputDataFilePath")).DataTableToCsvStringFormat(_xlsxToCsvDefaultDelimiter.ToString(), _dataHasHeaderRow);
                        CreateReprintData(incomingItem, reprintGuid, new string[] { _defaultPrinterName }, new string[] { jsonCsvData });
                    }
                    else if (isFilePathEndingAsCsv)
                    {
                        // Text input is stored verbatim, with its own delimiter, as entry 0.csv.
                        string csvData = File.ReadAllText(incomingItem.GetField<string>("InputDataFilePath"));
                        CreateReprintData(incomingItem, reprintGuid, new string[] { _defaultPrinterName }, new string[] { csvData });
                    }
                    else
                    {
                        string excelCsvData = ReadExcelFile(incomingItem.GetField<string>("InputDataFilePath")).DataTableToCsvStringFormat(_xlsxToCsvDefaultDelimiter.ToString(), _dataHasHeaderRow);
                        CreateReprintData(incomingItem, reprintGuid, new string[] { _defaultPrinterName }, new string[] { excelCsvData });
                    }
                }

                // The index is 0 because the single data set was stored as entry 0.csv in the
                // archive.
                incomingItem.SetField("ReprintGuid", reprintGuid);
                incomingItem.SetField("ReprintIndex", (uint)0);
                incomingItem.SetField("ReprintCode", reprintCode);
                return incomingItem;
            }

            DataTable table = new DataTable();
            DataTable withoutEncapsulation = null;
            // CSV input is read twice. The first table keeps the values used later, and the second
            // table supplies cleaner column names plus the control-column values copied in by the
            // Validate methods.
            if (isFilePathEndingAsCsv)
            {
                (table, withoutEncapsulation) = ReadCsvFile(inputDataPath);
                // Zip pairs columns by position and stops at the shorter table, so extra columns
                // in either read keep their own names.
                foreach (var (c, d) in table.Columns.OfType<DataColumn>().Zip(withoutEncapsulation.Columns.OfType<DataColumn>(), (v, e) => (v, e)))
                {
                    c.ColumnName = d.ColumnName; //update column name to withoutEncapsulation for column name without double quote
                }
            }
            else
            {
                table = ReadExcelFile(inputDataPath);
            }

            // Each check throws ChannelRuntimeException when the column is missing or its index is
            // invalid. For headed CSV data, each check also overwrites that one column in table
            // with the second read's values.
            if (overridePrinterName)
            {
                ValidatePrinterNameColumn(table, withoutEncapsulation);
            }

            if (overrideLabelCopies)
            {
                ValidateLabelCountColumn(table, withoutEncapsulation);
            }

            if (overrideDefaultTemplate)
            {
                ValidateTemplateOverrideColumn(table, withoutEncapsulation);
            }

            //If there is no header row and extension is not CSV, then the _labelCountColumnName will only contain the column index
            //In this case, correct _labelCountColumnName to contain the input column name
            if (!CheckInputPathExtension(inputDataPath) && !_dataHasHeaderRow)
            {
                // The validators have already ensured the string parses and is not above the
                // column count. For example, "3" becomes the generated name of the third column,
                // so later lookups by name work.
                if (!string.IsNullOrEmpty(_labelCountColumnName))
                {
                    _labelCountColumnName = table.Columns[int.Parse(_labelCountColumnName) - 1].ColumnName;
                }
                if (!string.IsNullOrEmpty(_printerColumnName))
                {
                    _printerColumnName = table.Columns[int.Parse(_printerColumnName) - 1].ColumnName;
                }
                if (!string.IsNullOrEmpty(_templateColumnName))
                {
                    _templateColumnName = table.Columns[int.Parse(_templateColumnName) - 1].ColumnName;
                }
            }

            // Stays the original table unless label-count expansion builds a new one. Later
            // branches mix processedTable and table on purpose, as noted below.
            DataTable processedTable = table;
            if (overrideLabelCopies)
            {
                // The expanded table's row count becomes NumberOfLabelCopies.
                // CreateTemplateOverrideItem later walks such a table in steps of each row's
                // count, so it expects a row with count N to appear as N consecutive rows.
                processedTable = table.CreateDataTableWithCopies(_labelCountColumnName, _defaultLabelCount);
                incomingItem.SetField("ColumnCountValid", overrideLabelCopies);
                incomingItem.SetField("NumberOfLabelCopies", processedTable.Rows.Count);
            }
            else
            {
                incomingItem.SetField("NumberOfLabelCopies", _defaultLabelCount);
            }
            // csvPath keeps a "{0}" slot before the extension for a per-child suffix. For example,
            // input orders.csv gives <work folder>\orders{0}.csv, which becomes orders0.csv for
            // the first child.
            string extension = Path.GetExtension(inputDataPath);
            string csvPath = Path.Combine(_internalWorkFolderPath, Path.GetFileNameWithoutExtension(inputDataPath) + "{0}" + extension);

            // Template override without a printer column: the item is not split into children.
            // Instead, each distinct template gets its own CSV file listed in the override, and
            // the item itself is returned.
            if (overrideDefaultTemplate && !overridePrinterName)
            {
                // A non-empty mapping list makes row values be treated as template paths rather
                // than as names inside the default template's folder.
                bool useSelectedTemplateFilepathList = _templateOverrideFieldMaps != null && _templateOverrideFieldMaps.Count > 0;
                // Build the default template override here to give to the WorkItem
                DefaultTemplateOverride defaultTemplateOverride = CreateTemplateOverride(processedTable, csvPath, useSelectedTemplateFilepathList: useSelectedTemplateFilepathList);
                List<string> inputFileList = new List<string>();
                foreach (var kvp in defaultTemplateOverride)
                {
                    inputFileList.Add(kvp.Value.InputFile);
                }
                incomingItem.SetField("TemplateOverridePaths", inputFileList);
                incomingItem.SetField("DefaultTemplateOverride", defaultTemplateOverride);

                //Create Sample Data for Reprint Directory
                if (_shouldGenerateReprints)
                {
                    // The archive gets the table before copy expansion, written with the input
                    // delimiter, as a single entry for the default printer.
                    string reprintTable = Extensions.DataTableExtensions.ToString(table, _inputFileDelimiter, _dataHasHeaderRow);
                    CreateReprintData(incomingItem, reprintGuid, new string[] { _defaultPrinterName }, new string[] { reprintTable });
                }

                incomingItem.SetField("ReprintGuid", reprintGuid);
                incomingItem.SetField("ReprintIndex", (uint)0);
                incomingItem.SetField("ReprintCode", reprintCode);

                // Restored here as well as in the caller's finally block. The values are the same,
                // so the double restore is harmless.
                _labelCountColumnName = labelCountColumnNameCache;
                _printerColumnName = printerColumnNameCache;
                _templateColumnName = templateColumnNameCache;

                return incomingItem;
            }

            // Both lists receive the same children. Each child's "ChildWorkItems" field points at
            // the shared second list, so once the loop ends every child sees all of its siblings.
            List<WorkItem> workItems = new List<WorkItem>();
            List<WorkItem> childWorkItemsForParent = new List<WorkItem>();
            // Used both as the file-name suffix and as the reprint index. Index i matches archive
            // entry i.csv because CreateReprintData writes csvData in list order.
            int iFileCounter = 0;
            // Printer column only: one child per distinct printer value, each printing just that
            // printer's rows.
            if (overridePrinterName && !overrideDefaultTemplate)
            {
                // Translation:
                // If the printer name is set as a control variable, create child WorkItems for each printer 
                //   and associate the proper table to print with that printer.
                PopulateBlankPrinterNameDataTableCells(processedTable);
                // Blank cells were filled with the default printer just above, so every row
                // belongs to some printer group.
                List<string> printerNamesInDataFile = processedTable.AsEnumerable().Select(x => (string)x[_printerColumnName]).Distinct().ToList();
                List<string> temporaryFilesForReprintPurposes = new List<string>();
                foreach (string printerName in printerNamesInDataFile)
                {
                    uint reprintIndex = (uint)(iFileCounter);
                    string localizedCsvPath = String.Format(csvPath, iFileCounter++);
                    DataTable childDataTable = CreateChildDataTable(processedTable, _printerColumnName, printerName);
                    // The returned path is kept because Excel-named paths are rewritten to .csv
                    // when written.
                    localizedCsvPath = WriteToTempFileForDataProcessing(localizedCsvPath, childDataTable);

                    if (_shouldGenerateReprints)
                    {
                        // The archive stores the text exactly as written for the child, so a
                        // reprint feeds identical data.
                        string writtenFile = System.IO.File.ReadAllText(localizedCsvPath);
                        temporaryFilesForReprintPurposes.Add(writtenFile);
                    }

                    WorkItem childWorkItem = CreateChildWorkItem(
                        printerName,
                        incomingItem,
                        localizedCsvPath,
                        reprintGuid,
                        reprintIndex,
                        reprintCode
                        );

                    childWorkItem.SetField("ChildWorkItems", childWorkItemsForParent);
                    workItems.Add(childWorkItem);
                    childWorkItemsForParent.Add(childWorkItem);
                }
                if (_shouldGenerateReprints)
                {
                    // Printer names and CSV texts are passed in the same order, so PrinterNames[i]
                    // pairs with i.csv.
                    CreateReprintData(incomingItem, reprintGuid, printerNamesInDataFile.ToArray(), temporaryFilesForReprintPurposes.ToArray());
                }
            }
            else if (overrideDefaultTemplate)
            {
                PopulateBlankPrinterNameDataTableCells(processedTable);
                List<string> printerNamesInDataFile = processedTable.AsEnumerable().Select(x => (string)x[_printerColumnName]).Distinct().ToList();
                List<string> temporaryFilesForReprintPurposes = new List<string>();
                foreach (string printerName in printerNamesInDataFile)
                {
                    uint reprintIndex = (uint)(iFileCounter);
                    // The copy-expanded rows feed the template override, because
                    // CreateTemplateOverrideItem steps through them by label count.
                    DataTable childDataTable = CreateChildDataTable(processedTable, _printerColumnName, printerName);
                    bool useSelectedTemplateFilepathList = _templateOverrideFieldMaps != null && _templateOverrideFieldMaps.Count > 0;
                    // Build the default template override here to give to the WorkItem
                    DefaultTemplateOverride defaultTemplateOverride = CreateTemplateOverride(childDataTable, csvPath, useSelectedTemplateFilepathList: useSelectedTemplateFilepathList);
                    // Counter values are collected across every printer's templates into one
                    // dictionary. The first values seen for a scheme id are kept.
                    foreach (var kvp in defaultTemplateOverride)
                    {
                        string templateFileName = kvp.Value.TemplateFile;
                        counterDictionary = CreateCounterDictionaryForReprintData(templateFileName, counterDictionary);
                    }
                    List<string> inputFileList = new List<string>();
                    foreach (var kvp in defaultTemplateOverride)
                    {
                        inputFileList.Add(kvp.Value.InputFile);
                    }
                    // Set on the parent just before CreateChildWorkItem copies the parent's
                    // fields. Each child therefore carries its own printer's override, while the
                    // parent ends up with the last printer's.
                    incomingItem.SetField("TemplateOverridePaths", inputFileList);
                    incomingItem.SetField("DefaultTemplateOverride", defaultTemplateOverride);

                    // The child's own input file and its archive entry are cut from the unexpanded
                    // table, so the reprint data holds each row once.
                    DataTable childProcessedTable = CreateChildDataTable(table, _printerColumnName, printerName);

                    string localizedCsvPath = String.Format(csvPath, iFileCounter++);
                    localizedCsvPath = WriteToTempFileForDataProcessing(localizedCsvPath, childProcessedTable);

                    if (_shouldGenerateReprints)
                    {
                        string writtenFile = File.ReadAllText(localizedCsvPath);
                        temporaryFilesForReprintPurposes.Add(writtenFile);
                    }

                    WorkItem childWorkItem = CreateChildWorkItem(
                      printerName,
                      incomingItem,
                      localizedCsvPath,
                      reprintGuid,
                      reprintIndex,
                      reprintCode
                      );

                    childWorkItem.SetField("ChildWorkItems", childWorkItemsForParent);
                    workItems.Add(childWorkItem);
                    childWorkItemsForParent.Add(childWorkItem);

                }
                if (_shouldGenerateReprints)
                {
                    // The gathered dictionary is passed in because the parent's override now only
                    // reflects the last printer. Without it, CreateReprintData would rebuild
                    // counters from that override alone.
                    CreateReprintData(incomingItem, reprintGuid, printerNamesInDataFile.ToArray(), temporaryFilesForReprintPurposes.ToArray(), counterDictionary);
                }
            }
            else
            {
                // Since there is not a printer ID field defined, create 1 WorkItem and set it to the contents of the first line item
                string localizedCsvPath = String.Format(csvPath, iFileCounter++);
                localizedCsvPath = WriteToTempFileForDataProcessing(localizedCsvPath, processedTable);
                WorkItem childWorkItem = CreateChildWorkItem(
                _defaultPrinterName,
                incomingItem,
                localizedCsvPath,
                reprintGuid,
                (uint)0,
                reprintCode
                );
                childWorkItem.SetField("ChildWorkItems", childWorkItemsForParent);
                workItems.Add(childWorkItem);
                childWorkItemsForParent.Add(childWorkItem);
                if (_shouldGenerateReprints)
                {
                    string csvText = File.ReadAllText(localizedCsvPath);
                    CreateReprintData(incomingItem, reprintGuid, new string[] { _defaultPrinterName }, new string[] { csvText });
                }
            }

            // Throws if any child's override uses template files from more than one label part.
            ValidateChildWorkItemsForMultiPrinterScenarios(workItems);

            // The parent is marked as such and lists its children. Returning null below means this
            // method hands back no item, only the children pushed to the Outlet.
            incomingItem.SetField("ChildWorkItems", workItems);
            incomingItem.SetField("WorkItemType", WorkItemType.Parent);
            incomingItem.SetField("ReprintCode", reprintCode);
            foreach (WorkItem childWorkItem in workItems)
            {
                Outlet.Put(childWorkItem);
            }
            _labelCountColumnName = labelCountColumnNameCache;
            _printerColumnName = printerColumnNameCache;
            _templateColumnName = templateColumnNameCache;

            return null;
        }
        /// <summary>
        /// Rows whose printer cell is null, empty or DBNull (DBNull's text is empty) get the
        /// default printer name. The column ends read-only whatever its earlier state.
        /// </summary>
        private void PopulateBlankPrinterNameDataTableCells(DataTable table)
        {
            // Since we are grouping by printer names, this is not considered a valid printer name grouping.
            // Populate with Default printer name if there is not already a set printer name value.
            table.Columns[_printerColumnName].ReadOnly = false; // need this to update the values in the table.
            foreach (DataRow row in table.Rows)
            {
                if (String.IsNullOrEmpty(row[_printerColumnName].ToString()))
                {
                    row[_printerColumnName] = _defaultPrinterName;
                }
            }
            table.Columns[_printerColumnName].ReadOnly = true;
        }
        /// <summary>
        /// With a header row, the named column must exist. For CSV input, its values are replaced
        /// row by row from the second read, matched by row position, so both reads must have the
        /// same number of rows. Without a header row, the setting must parse as an integer not
        /// greater than the column count: "4" passes with 4 columns, and "5" throws.
        /// </summary>
        private void ValidateLabelCountColumn(DataTable table, DataTable withoutEncapsulation)
        {
            DataColumnCollection tableColumns = table.Columns;
            if (this._dataHasHeaderRow)
            {
                if (tableColumns.Contains(this._labelCountColumnName))
                {
                    if (withoutEncapsulation != null)
                    {
                        bool isReadOnly = tableColumns[this._labelCountColumnName].ReadOnly;
                        tableColumns[this._labelCountColumnName].ReadOnly = false; //Set Read Only to False when editing
                        for (int counter = 0; counter < table.Rows.Count; counter++)
                        {
                            table.Rows[counter][this._labelCountColumnName] = withoutEncapsulation.Rows[counter][this._labelCountColumnName]; // Update column value from withoutEncapsulation 
                        }
                        tableColumns[this._labelCountColumnName].ReadOnly = isReadOnly; //Revert back Readonly
                    }
                }
                else
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidLabelCountHeaderFormat, _labelCountColumnName));
                }
            }
            else
            {
                if (!int.TryParse(_labelCountColumnName, out int labelCountIndex))
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidLabelCountColumnIndex, this._labelCountColumnName));
                }
                if (tableColumns.Count < labelCountIndex)
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_LabelCountColumnIndexOutOfRange, this._labelCountColumnName, tableColumns.Count));
                }
            }
        }
        /// <summary>
        /// Applies the same checks and value copying as ValidateLabelCountColumn to the printer
        /// column.
        /// </summary>
        private void ValidatePrinterNameColumn(DataTable table, DataTable withoutEncapsulation)
        {
            DataColumnCollection tableColumns = table.Columns;
            if (this._dataHasHeaderRow)
            {
                if (tableColumns.Contains(this._printerColumnName))
                {
                    if (withoutEncapsulation != null)
                    {
                        bool isReadOnly = tableColumns[this._printerColumnName].ReadOnly;
                        tableColumns[this._printerColumnName].ReadOnly = false; //Set Read Only to False when editing
                        for (int counter = 0; counter < table.Rows.Count; counter++)
                        {
                            table.Rows[counter][this._printerColumnName] = withoutEncapsulation.Rows[counter][this._printerColumnName]; // Update column value from withoutEncapsulation 
                        }
                        tableColumns[this._printerColumnName].ReadOnly = isReadOnly; //Revert back Readonly
                    }
                }
                else
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidPrinterHeaderFormat, _printerColumnName));
                }
            }
            else
            {
                if (!int.TryParse(_printerColumnName, out int printerNameIndex))
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidPrinterNameColumnIndex, this._printerColumnName));
                }
                if (tableColumns.Count < printerNameIndex)
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_PrinterNameColumnIndexOutOfRange, this._printerColumnName, tableColumns.Count));
                }
            }
        }
        /// <summary>
        /// Applies the same checks and value copying as ValidateLabelCountColumn to the template
        /// column.
        /// </summary>
        private void ValidateTemplateOverrideColumn(DataTable table, DataTable withoutEncapsulation)
        {
            DataColumnCollection tableColumns = table.Columns;
            if (this._dataHasHeaderRow)
            {
                if (tableColumns.Contains(this._templateColumnName))
                {
                    if (withoutEncapsulation != null)
                    {
                        bool isReadOnly = tableColumns[this._templateColumnName].ReadOnly;
                        tableColumns[this._templateColumnName].ReadOnly = false; //Set Read Only to False when editing
                        for (int counter = 0; counter < table.Rows.Count; counter++)
                        {
                            table.Rows[counter][this._templateColumnName] = withoutEncapsulation.Rows[counter][this._templateColumnName]; // Update column value from withoutEncapsulation 
                        }
                        tableColumns[this._templateColumnName].ReadOnly = isReadOnly; //Revert back Readonly
                    }
                }
                else
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidTemplateOverrideHeaderFormat, _templateColumnName));
                }
            }
            else
            {
                if (!int.TryParse(_templateColumnName, out int templateOverrideIndex))
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_InvalidTemplateOverrideColumnIndex, this._templateColumnName));
                }
                if (tableColumns.Count < templateOverrideIndex)
                {
                    throw new ChannelRuntimeException(String.Format(Resources.ApplyControlVariableStep_TemplateOverrideColumnIndexOutOfRange, this._templateColumnName, tableColumns.Count));
                }
            }
        }

        /// <summary>
        /// For each child, reads the header of every distinct existing template file in its
        /// override. Files that are not found are skipped. If the part ids found within one child
        /// differ, a configuration exception is thrown; the set starts empty for each child, so
        /// different children may use different parts.
        /// </summary>
        private void ValidateChildWorkItemsForMultiPrinterScenarios(List<WorkItem> childWorkItemsForParent)
        {
            foreach (WorkItem childWorkItem in childWorkItemsForParent)
            {
                HashSet<string> uniquePaths = new HashSet<string>();
                DefaultTemplateOverride defaultTempalteOverride = childWorkItem.GetField("DefaultTemplateOverride") as DefaultTemplateOverride;
                if (defaultTempalteOverride != null)
                {
                    foreach (var pair in defaultTempalteOverride)
                    {
                        uniquePaths.Add(pair.Value.TemplateFile);
                    }
                }

                HashSet<Guid> partUIDs = new HashSet<Guid>();
                foreach (string path in uniquePaths)
                {
                    if (File.Exists(path))
                    {
                        using (FileStream stream = File.OpenRead(path))
                        {
                            Dictionary<string, string> headerData;

                            UdfSerializer udfSerializer = new UdfSerializer();

                            try
                            {
                                headerData = udfSerializer.GetHeaderData(stream);
                            }
                            catch (Exception e) when (e is EndOfStreamException || e is InvalidFileFormatException)
                            {
                                // Truncated or unrecognised template files are reported as
                                // ArgumentException with the bad-template message.
                                throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, e);
                            }

                            if (headerData != null && headerData.ContainsKey("PartInfo"))
                            {
                                // this part is pre-6.5 CU3 Part, don't think will happen post 6.5 CU3 but not expect to hurt
                                LabelPartInfo labelPartInfo = null;
                                try
                                {
                                    labelPartInfo = LabelPartInfo.CreateFromBasicData(headerData["PartInfo"]);
                                }
                                catch (Exception ex)
                                {
                                    throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, ex);
                                }
                                if (labelPartInfo != null)
                                {
                                    // A second distinct id makes the set's count 2 and stops
                                    // processing.
                                    partUIDs.Add(labelPartInfo.Id);
                                    if (partUIDs.Count > 1)
                                    {
                                        throw new ChannelConfigurationException(string.Format(Resources.GenerateDesignFileStep_TemplateOverridePartInfoMismatchErrorMessage, path, _channelName));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read a CSV File
        /// </summary>
        /// <param name="inputDataPath"></param>
        /// <returns></returns>
        private (DataTable withEncapsulation, DataTable withoutEncapsulation) ReadCsvFile(string inputDataPath)
        {
            // Returns two tables from the same file. The first reader passes
            // Constants.NullEncapsulator as the quote character, '"' as escape and '#' as comment,
            // and trims only unquoted values. The second reader uses the library defaults. Reprint
            // restoring uses only the first table.
            DataTable csvTable;
            DataTable csvTableWithoutEncapsulation;
            try
            {
                using (CsvReader csv = new CsvReader(new StreamReader(inputDataPath), _dataHasHeaderRow, _inputFileDelimiter, Constants.NullEncapsulator, '"', '#', LumenWorks.Framework.IO.Csv.ValueTrimmingOptions.UnquotedOnly))
                {
                    csv.DuplicateHeaderEncountered += (s, e) =>
                    {
                        // Renames repeated headers so DataTable accepts them: a second "Qty"
                        // header at index 3 becomes "Qty_3".
                        e.HeaderName = string.Format("{0}_{1}", e.HeaderName, e.Index);
                    };
                    csvTable = csv.ToDataTable(); // will always include quoted delimiter as 1 delimiter
                }
                using (CsvReader csv = new CsvReader(new StreamReader(inputDataPath), _dataHasHeaderRow, _inputFileDelimiter))
                {
                    csv.DuplicateHeaderEncountered += (s, e) =>
                    {
                        e.HeaderName = string.Format("{0}_{1}", e.HeaderName, e.Index);
                    };
                    csvTableWithoutEncapsulation = csv.ToDataTable();
                }
            }
            catch (Exception ex)
            {
                // Any failure from either read becomes a ChannelRuntimeException whose message is
                // the formatted text followed by the original exception's message.
                throw new ChannelRuntimeException(String.Format(Resources.FilterStepInputFileReadError, inputDataPath) + ex.Message);
            }
            return (csvTable, csvTableWithoutEncapsulation);
        }
        /// <summary>
        /// Builds a one-row, all-string table from the root JSON object's properties. Names are
        /// converted by the helper, and when two keys convert to the same column name only the
        /// first is kept. fieldMap maps each column back to its JSON key so the helper can fill the
        /// row.
        /// </summary>
        private DataTable ReadJsonFile(string inputDataPath)
        {
            // create table
            DataTable csvTable = new DataTable("JsonData");
            try
            {
                // load json rootnode
                JObject json = DataAdaptersCommonHelper.LoadJsonDataElement(inputDataPath);

                //Extract Field Name and RowData 
                Dictionary<string, string> fieldMap = new Dictionary<string, string>();
                foreach (var dataField in json.Properties())
                {
                    // Get the original JSON key name and value's data type before morphing the name
                    string fieldName = dataField.Name;
                    string columnName = DataAdaptersCommonHelper.EplanDataCamelCaseToNormal(fieldName);
                    // Avoid Duplicates
                    if (!csvTable.Columns.Contains(columnName))
                    {
                        csvTable.Columns.Add(columnName, typeof(string));
                        fieldMap[columnName] = fieldName;
                    }
                }

                var insertRow = DataAdaptersCommonHelper.CreateDataRowFromJson(json, csvTable, fieldMap);
                csvTable.Rows.Add(insertRow);
            }
            catch (Exception ex)
            {
                throw new ChannelRuntimeException(String.Format(Resources.FilterStepInputFileReadError, inputDataPath) + ex.Message);
            }
            return csvTable;
        }
        /// <summary>
        /// Read a XLS or XLSX file
        /// </summary>
        /// <param name="inputDataPath"></param>
        /// <returns></returns>
        private DataTable ReadExcelFile(string inputDataPath)
        {
            // Only the first sheet of the data set is used. FileShare.ReadWrite lets the file be
            // read while another process still has it open for writing.
            DataTable excelTable;
            try
            {
                using (var stream = File.Open(inputDataPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        excelTable = DataAdaptersCommonHelper.GetFormattedDataSetFromReader(reader, _dataHasHeaderRow).Tables[0];
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ChannelRuntimeException(String.Format(Resources.FilterStepInputFileReadError, inputDataPath) + ex.Message);
            }
            return excelTable;
        }
        /// <summary>
        /// Creates a child table based on the parent table with only the rows belonging to a given group
        /// </summary>
        /// <param name="parentTable"></param>
        /// <param name="columnName"></param>
        /// <param name="groupingValue"></param>
        /// <returns></returns>
        private DataTable CreateChildDataTable(DataTable parentTable, string columnName, string groupingValue)
        {
            // Case-insensitive match. CopyToDataTable throws InvalidOperationException when no row
            // matches, and the cast fails on a DBNull cell.
            return parentTable.AsEnumerable().Where(x => String.Equals((string)x[columnName], groupingValue, StringComparison.OrdinalIgnoreCase)).CopyToDataTable();
        }
        /// <summary>
        /// Creates a child WorkItem with the proper fields to print a CSV file
        /// </summary>
        /// <param name="uniquePrinterName"></param>
        /// <param name="incomingItem"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private WorkItem CreateChildWorkItem(string uniquePrinterName, WorkItem incomingItem, string fileName, Guid reprintGuid, uint reprintIndex, string reprintCode)
        {
            // Copies every parent field to the child. WorkItemType is switched to Child only if
            // the parent carries that field, and InputDataFilePath is replaced with the child's
            // own file.
            WorkItem childWorkItem = new WorkItem();
            foreach (string fieldName in incomingItem.FieldNames)
            {
                switch (fieldName)
                {
                    case "WorkItemType":
                        {
                            childWorkItem.SetField("WorkItemType", WorkItemType.Child);
                            break;
                        }
                    case "InputDataFilePath":
                        {
                            childWorkItem.SetField(fieldName, fileName);
                            break;
                        }
                    default:
                        {
                            childWorkItem.SetField(fieldName, incomingItem.GetField(fieldName));
                            break;
                        }
                }
            }
            childWorkItem.SetField("ChildWorkItemPrintedSuccesfully", false);
            // A whitespace-only name falls back to the default printer. A null name would throw on
            // Trim.
            if (!String.IsNullOrEmpty(uniquePrinterName.Trim()))
            {
                childWorkItem.SetField("ChildWorkItemPrinterName", uniquePrinterName);
            }
            else
            {
                childWorkItem.SetField("ChildWorkItemPrinterName", this._defaultPrinterName);
            }
            childWorkItem.SetField("ParentWorkItem", incomingItem);
            childWorkItem.SetField("ReprintGuid", reprintGuid);
            childWorkItem.SetField("ReprintIndex", reprintIndex);
            childWorkItem.SetField("ReprintCode", reprintCode);

            return childWorkItem;
        }
        /// <summary>
        /// Loads the template, after resolving its extension, and records the current value of
        /// every counter in each serialized-counter data scheme under the scheme id. Ids already
        /// present keep their first values. A blank name returns the dictionary unchanged, and the
        /// same instance is always returned.
        /// </summary>
        private Dictionary<Guid, List<string>> CreateCounterDictionaryForReprintData(string templateFileName, Dictionary<Guid, List<string>> counterDictionary)
        {
            if (!(string.IsNullOrWhiteSpace(templateFileName)))
            {
                templateFileName = UpdateTemplateFileExtension(templateFileName);
                LabelDesignFile designFile = LabelDesignFile.Load(templateFileName);

                _counterInTemplate = new CounterInTemplateXML();
                _counterInTemplate.LoadDifferentFileTypeWithCounterInXMLFile(designFile);
                if (designFile.UdfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Any())
                {
                    foreach (UdfDataScheme s in designFile.UdfDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).ToList())
                    {
                        SerializedCounterDataAdapter counterAdapter = s.DataAdapter as SerializedCounterDataAdapter;
                        List<string> counters = new List<string>();
                        foreach (var counter in counterAdapter.Counters)
                        {
                            counters.Add(counter.CurrentValue);
                        }
                        if (!(counterDictionary.ContainsKey(s.SchemeId)))
                        {
                            counterDictionary.Add(s.SchemeId, counters);
                        }
                    }
                }
            }
            return counterDictionary;
        }
        /// <summary>
        /// Creates zip file to store reprint data for print job
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="reprintGuid"></param>
        /// <param name="printerNames"></param>
        /// <param name="csvData"></param>
        /// <param name="counterDictionary"></param>
        private void CreateReprintData(WorkItem workItem, Guid reprintGuid, string[] printerNames, string[] csvData, Dictionary<Guid, List<string>> counterDictionary = null)
        {
            // When no dictionary is passed, counters come from the item's override templates or,
            // without an override, from the default template.
            workItem.TryGetField("DefaultTemplateOverride", out DefaultTemplateOverride defaultTemplateOverride);
            if (counterDictionary == null)
            {
                counterDictionary = new Dictionary<Guid, List<string>>();
                if (defaultTemplateOverride == null)
                {
                    counterDictionary = CreateCounterDictionaryForReprintData(_defaultTemplateFileName, counterDictionary);
                }
                else
                {
                    foreach (var kvp in defaultTemplateOverride)
                    {
                        string templateFileName = kvp.Value.TemplateFile;
                        counterDictionary = CreateCounterDictionaryForReprintData(templateFileName, counterDictionary);
                    }
                }
            }
            // The archive records the original input file name and creation time, not the child
            // file names.
            string inputFileName = Path.GetFileName(workItem.GetField<string>("InputDataFilePath"));
            DateTime createDateTime = workItem.GetField<DateTime>("CreateDateTime");
            string reprintFilePath = string.Format(workItem.GetField<string>("OutputReprintDataPathFormat"), reprintGuid);
            DaServiceSavedReprintDetails saveDetails = new DaServiceSavedReprintDetails(printerNames, inputFileName, createDateTime, counterDictionary);
            // Create mode opens with FileMode.CreateNew, so an existing file at the formatted path
            // makes this throw IOException.
            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(reprintFilePath, System.IO.Compression.ZipArchiveMode.Create))
            {
                using (var stream = archive.CreateEntry("reprintDetails.json").Open())
                using (var reprintDetails = new StreamWriter(stream, System.Text.Encoding.UTF8))
                {
                    var serializedData = DaServiceSavedReprintDetails.Serialize(saveDetails);
                    reprintDetails.Write(serializedData);
                }
                // Entries are named by position. Two printers give 0.csv and 1.csv, matching
                // PrinterNames[0] and PrinterNames[1] in reprintDetails.json.
                for (int i = 0; i < csvData.Length; i++)
                {
                    using (var fs = archive.CreateEntry(i.ToString() + ".csv").Open())
                    using (var contents = new StreamWriter(fs, System.Text.Encoding.UTF8))
                    {
                        // save file contents
                        contents.Write(csvData[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one stored data set from a reprint request. It reads the request JSON, opens
        /// the archive named by the request's Guid, picks the CSV entry by index, writes it to the
        /// reprint work folder, and sets the copy-count, template-override and reprint fields on
        /// the same work item.
        /// </summary>
        private void RestorePreviousDataFromReprintRequest(WorkItem workItem, bool overridePrinterName, bool overrideDefaultTemplate, bool overrideLabelCopies)
        {
            int reprintCounter;
            lock (_reprintLockObject)
            {
                // Taken under the lock so concurrent requests get distinct numbers for their
                // restored file names.
                reprintCounter = ++_reprintCount;
            }

            string reprintRequestFile = workItem.GetField<string>("InputDataFilePath");
            string preSerializedData = System.IO.File.ReadAllText(reprintRequestFile, System.Text.Encoding.UTF8);
            DaServiceReprintRequestInfo reprintRequestInfo = DaServiceReprintRequestInfo.Deserialize(preSerializedData);

            Guid reprintGuid = reprintRequestInfo.ReprintGuid;

            string printerName = reprintRequestInfo.PrinterName;
            uint reprintIndex = reprintRequestInfo.ReprintIndex;
            string reprintInnerCsvData = string.Empty;
            string inputReprintFilePath = string.Format(workItem.GetField<string>("InputReprintDataPathFormat"), reprintGuid);

            string oldOrigianlFileName = string.Empty;
            DateTime originalTimeOfPrint = DateTime.Now;
            Dictionary<Guid, List<string>> counterSchemeDictionary = new Dictionary<Guid, List<string>>();

            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.Open(inputReprintFilePath, System.IO.Compression.ZipArchiveMode.Read))
            {
                // First throws InvalidOperationException when no entry has this name.
                var firstEntry = archive.Entries.First(entry => entry.Name == "reprintDetails.json");
                if (firstEntry != null)
                {
                    using (var stream = firstEntry.Open())
                    using (var delimitedData = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        DaServiceSavedReprintDetails des = DaServiceSavedReprintDetails.Deserialize(delimitedData.ReadToEnd());

                        if (overrideDefaultTemplate && overridePrinterName)
                        {
                            // When both printer and template are controlled, the index is found
                            // again by exact, case-sensitive printer name. A name that is not
                            // found gives -1, which Convert.ToUInt32 rejects with
                            // OverflowException.
                            reprintIndex = Convert.ToUInt32(des.PrinterNames.ToList().FindIndex(x => String.Equals(x, printerName)));
                        }

                        printerName = des.PrinterNames[reprintIndex];
                        oldOrigianlFileName = des.OriginalFileName;
                        originalTimeOfPrint = des.OriginalDateTimeOfPrint;
                        counterSchemeDictionary = des.CounterSchemes;
                    }
                }
                // The entry name depends on the index chosen above. For example, index 1 reads
                // 1.csv.
                var secondEntry = archive.Entries.First(entry => entry.Name == (reprintIndex.ToString() + ".csv"));
                if (secondEntry != null)
                {
                    using (var stream = secondEntry.Open())
                    using (var delimitedData = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        reprintInnerCsvData = delimitedData.ReadToEnd();
                    }
                }
            }

            // Reprint Data to Work folder
            string inputDataFilePath = Path.Combine(workItem.GetField<string>("ReprintWorkFolder"), string.Format("{0}.{1}.{2}.{3}.csv.dar", reprintRequestInfo.ReprintGuid, reprintCounter, reprintRequestInfo.ReprintCode, reprintIndex.ToString()));
            System.IO.File.WriteAllText(inputDataFilePath, reprintInnerCsvData);

            // Write to log
            string reprintLogMessage = string.Format(Resources.ReprintDataGeneratedFormat, reprintRequestInfo.ReprintGuid, reprintRequestFile, reprintRequestInfo.ChannelNumber);
            Registrar.GetInstance().Log.Info(0, reprintLogMessage);

            // Read with the channel's header setting. The column-name fields are used as
            // configured here, without index-to-name conversion.
            DataTable reprintTable = ReadCsvFile(inputDataFilePath).withEncapsulation;
            if (overrideLabelCopies)
            {
                string[] labelCopiesIndex = reprintTable.AsEnumerable().Select(r => r.Field<string>(_labelCountColumnName)).ToArray();
                workItem.SetField("ColumnCountValid", overrideLabelCopies);
                workItem.SetField("LabelCopiesIndex", labelCopiesIndex);
                try
                {
                    // If any count fails to parse, the exception is discarded and
                    // NumberOfLabelCopies is not set by this step.
                    workItem.SetField("NumberOfLabelCopies", labelCopiesIndex.Sum(x => int.Parse(x)));
                }
                catch
                {

                }
            }
            else
            {
                workItem.SetField("NumberOfLabelCopies", _defaultLabelCount);
                workItem.SetField("CopyCount", _defaultLabelCount);
            }
            if (overrideDefaultTemplate)
            {
                bool useSelectedTemplateFilepathList = _templateOverrideFieldMaps != null && _templateOverrideFieldMaps.Count > 0;
                var extension = ".csv.dar";
                // Strips both extensions: "<guid>.7.1A2B.0.csv.dar" becomes "<guid>.7.1A2B.0",
                // which gets a "{0}" slot before ".csv.dar" for the per-template files.
                var originalFileName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(inputDataFilePath));
                var newExtension = Path.Combine(_internalWorkFolderPath, originalFileName + "{0}" + extension);
                // Build the default template override here to give to the WorkItem
                DefaultTemplateOverride defaultTemplateOverride = CreateTemplateOverride(reprintTable, newExtension, useSelectedTemplateFilepathList: useSelectedTemplateFilepathList, isReprint: true);
                List<string> inputFileList = new List<string>();
                foreach (var kvp in defaultTemplateOverride)
                {
                    inputFileList.Add(kvp.Value.InputFile);
                }
                workItem.SetField("TemplateOverridePaths", inputFileList);
                workItem.SetField("DefaultTemplateOverride", defaultTemplateOverride);
            }

            workItem.SetField("InputDataFilePath", inputDataFilePath);

            // Reprint fields
            workItem.SetField("ReprintGuid", reprintRequestInfo.ReprintGuid);
            // This stores the index from the request, even when a different index was looked up by
            // printer name above.
            workItem.SetField("ReprintIndex", reprintRequestInfo.ReprintIndex);
            workItem.SetField("ReprintCode", reprintRequestInfo.ReprintCode);
            if (overridePrinterName)
            {
                workItem.SetField("ReprintPrinterName", printerName);
            }
            workItem.SetField("ReprintOriginalFileName", oldOrigianlFileName);
            workItem.SetField("ReprintOriginalDateTimeOfPrint", originalTimeOfPrint);
            workItem.SetField("ReprintRequestPath", reprintRequestFile);
            workItem.SetField("CounterSchemeDictionary", counterSchemeDictionary);
        }

        /// <summary>
        /// Passes every row's template value, in row order and with repeats, to the override's
        /// constructor. It then adds one item per distinct value, ignoring case. For rows "A", "b",
        /// "a", items "A" (number 0) and "b" (number 1) are created, and the "a" row is grouped
        /// with "A" because CreateChildDataTable also ignores case.
        /// </summary>
        private DefaultTemplateOverride CreateTemplateOverride(DataTable table, string csvPath, bool useSelectedTemplateFilepathList = false, bool isReprint = false)
        {
            List<string> distinctNames = table.AsEnumerable().Select(x => (string)x[_templateColumnName]).ToList();
            DefaultTemplateOverride templateOverride = new DefaultTemplateOverride(distinctNames);
            IEnumerable<string> distinctUniqueNames = distinctNames.Distinct(StringComparer.CurrentCultureIgnoreCase);
            int count = 0;
            foreach (string uniqueTemplateName in distinctUniqueNames)
            {
                templateOverride[uniqueTemplateName] = CreateTemplateOverrideItem(uniqueTemplateName, table, csvPath, count, useSelectedTemplateFilepathList: useSelectedTemplateFilepathList, isReprint: isReprint);
                count++;
            }
            return templateOverride;
        }
        /// <summary>
        /// Resolves the template file, then writes the rows of this template's group to a new CSV
        /// file and returns the template, file, printer and per-row copy counts. In folder mode,
        /// the name is joined to the default template's folder and must stay inside it, so a name
        /// such as "..\x.bwt" throws.
        /// </summary>
        private TemplateOverrideItem CreateTemplateOverrideItem(string uniqueTemplateName, DataTable table, string baseCsvName, int distinctAssignmentNum, bool useSelectedTemplateFilepathList = false, bool isReprint = false)
        {
            string newTemplateName;
            if (useSelectedTemplateFilepathList)
            {
                if (string.IsNullOrWhiteSpace(uniqueTemplateName))
                {
                    newTemplateName = UpdateTemplateFileExtension(_defaultTemplateFileName);
                }
                else
                {
                    newTemplateName = UpdateTemplateFileExtension(uniqueTemplateName);
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(uniqueTemplateName))
                {
                    newTemplateName = this._defaultTemplateFileName;
                }
                else
                {
                    string templateFolder = Path.GetDirectoryName(this._defaultTemplateFileName);
                    string fileName = templateFolder + "\\" + uniqueTemplateName;
                    if (!IsPathInsideFolder(templateFolder, fileName))
                    {
                        throw new ArgumentException(Resources.ErrorMessageBadTemplateFile);
                    }
                    newTemplateName = UpdateTemplateFileExtension(fileName);
                }
            }
            DataTable printerGroupTable = this.CreateChildDataTable(table, this._templateColumnName, uniqueTemplateName);

            string printerName = null;
            if (!string.IsNullOrEmpty(this._printerColumnName))
            {
                // The group's first row decides the printer, with an empty value giving the
                // default printer.
                string sPrinterName = printerGroupTable.AsEnumerable().Select(x => (string)x[this._printerColumnName]).FirstOrDefault();
                printerName = string.IsNullOrEmpty(sPrinterName) ? _defaultPrinterName : sPrinterName;
            }

            List<string> labelCopies = new List<string>(printerGroupTable.Rows.Count);
            if (!string.IsNullOrEmpty(this._labelCountColumnName))
            {
                // Steps over expanded rows by each row's count, so one entry is recorded per
                // source row. With counts 2 and 3, i visits 0 and 2 and stops at 5, giving ["2",
                // "3"]. A non-numeric count uses the default count for both the entry and the
                // step.
                for (int i = 0; i < printerGroupTable.Rows.Count; )
                {
                    string labelCount = printerGroupTable.Rows[i][_labelCountColumnName].ToString();
                    string labelCopyCount = int.TryParse(labelCount, out int tempLabelCount) ? labelCount : _defaultLabelCount.ToString();
                    labelCopies.Add(labelCopyCount.ToString());
                    if (isReprint)
                    {
                        // for reprint scenarios, our CSV only contains one line
                        i++;
                    }
                    else
                    {
                        i += System.Convert.ToInt32(labelCopyCount);
                    }

                }
            }

            // Builds a time stamp for the file name. With a year ending in 5, day 42 and time
            // 13:05:09, preUnique is "542130509". Template "Label.bwt" with number 1 then gives
            // suffix "Label-5421305091".
            char lastDigitOfYear = DateTime.Now.Year.ToString()[DateTime.Now.Year.ToString().Length - 1];
            string dayOfYear = DateTime.Now.DayOfYear.ToString();
            string preUnique = lastDigitOfYear.ToString() + dayOfYear + DateTime.Now.ToString("HHmmss");
            string suffix = Path.GetFileNameWithoutExtension(uniqueTemplateName) + "-" + preUnique + distinctAssignmentNum.ToString();

            string newInputFile = String.Format(baseCsvName, (suffix));
            // A blank template value has no file name to reuse, so the suffix starts with
            // "default" instead.
            if (string.IsNullOrWhiteSpace(uniqueTemplateName))
            {
                newInputFile = String.Format(baseCsvName, ("default" + "-" + preUnique + distinctAssignmentNum.ToString()));
            }

            newInputFile = WriteToTempFileForDataProcessing(newInputFile, printerGroupTable);

            return new TemplateOverrideItem
            {
                TemplateFile = newTemplateName,
                InputFile = newInputFile,
                Printer = printerName,
                LabelCopiesList = labelCopies
            };
        }

        /// <summary>
        /// The trailing separator stops prefix matches on sibling folders: folder "C:\T" becomes
        /// "C:\T\", so "C:\T2\x.bwt" is rejected. ".." segments are resolved before the comparison.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string filePath)
        {
            string fullFolder = Path.GetFullPath(folder + "\\");
            string fullFile = Path.GetFullPath(filePath);
            return fullFile.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false only for .xls and .xlsx. Every other extension, including .json, .dar or
        /// none, is treated as delimited text.
        /// </summary>
        private bool CheckInputPathExtension(string inputDataPath)
        {
            if (String.Equals(Path.GetExtension(inputDataPath), ".txt", StringComparison.OrdinalIgnoreCase)
                || String.Equals(Path.GetExtension(inputDataPath), ".csv", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (String.Equals(Path.GetExtension(inputDataPath), ".xlsx", StringComparison.OrdinalIgnoreCase)
                || String.Equals(Path.GetExtension(inputDataPath), ".xls", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the path actually written. An Excel-named path such as "&lt;work
        /// folder&gt;\book0.xlsx" becomes "book0.csv" with commas. Every other extension keeps its
        /// name and uses the input delimiter.
        /// </summary>
        private string WriteToTempFileForDataProcessing(string fileName, DataTable table)
        {
            switch (Path.GetExtension(fileName.ToLower()))
            {
                case ".xls":
                case ".xlsx":
                    fileName = Path.ChangeExtension(fileName, ".csv");
                    table.WriteDataTableToCSVFile(fileName, _xlsxToCsvDefaultDelimiter, this._dataHasHeaderRow);
                    break;
                case ".dar":
                case ".csv":
                case ".txt":
                default:
                    table.WriteDataTableToCSVFile(fileName, _inputFileDelimiter, this._dataHasHeaderRow);
                    break;
            };

            return fileName;
        }

        /// <summary>
        /// Returns the path unchanged when the file exists. Otherwise it tries the same name with
        /// .bwt, then .l6t. If neither exists, it returns the path with its extension in lower
        /// case, so "Label.BWT" becomes "Label.bwt" even though no such file was found.
        /// </summary>
        private string UpdateTemplateFileExtension(string filePath)
        {
            string updatedTemplateFileName = filePath;

            if (File.Exists(filePath))
            {
                return updatedTemplateFileName;
            }
            else
            {
                if (File.Exists(updatedTemplateFileName = System.IO.Path.ChangeExtension(filePath, ".bwt")))
                {
                    return updatedTemplateFileName;
                }
                else if (File.Exists(updatedTemplateFileName = System.IO.Path.ChangeExtension(filePath, ".l6t")))
                {
                    return updatedTemplateFileName;
                }
                else
                {
                    return System.IO.Path.ChangeExtension(filePath, System.IO.Path.GetExtension(filePath).ToLower());
                }
            }
        }
    }

}
