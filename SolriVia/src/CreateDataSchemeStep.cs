/*
 * Turns a work item's input data into a loaded and validated data scheme. ProcessWorkItem passes
 * Parent items through and needs either a file path or inline JSON on the item. When a template
 * override is present, it builds one scheme per override entry and stores it on that entry.
 * Otherwise it builds a single scheme and stores it in the item's ImportDataScheme field. The
 * adapter is picked by source: inline JSON text, a .json file, an .xls or .xlsx file, or delimited
 * text for every other extension. Init replaces the constructor's text and Excel settings with the
 * channel's, so it should run before items are processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TORVOVO.CommonData;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.DataAdapters;
using SimpleChannels;
using SimpleChannels.Exceptions;

namespace SolriVia
{
    /// <summary>
    /// A channel step that creates a UDF Data Scheme with the incoming work item's input data file
    /// and stores this new data scheme on the work item for later use.
    /// </summary>
    public class CreateDataSchemeStep : ChannelStepBase
    {
        /// <summary>
        /// Delimited-text options; the constructor default is replaced in Init by the channel's
        /// AdapterSettings.
        /// </summary>
        private TextDelimitedAdapterSettings _settings;
        private AdvancedExcelDataReaderAdapter _excelDataReaderAdapterSetting;
        /// <summary>
        /// Set only in the constructor. CreateScheme reads none of its properties, so it serves
        /// only to select the JSON-file overload.
        /// </summary>
        private EPlanJsonDataAdapter _jsonDataAdapterSetting;
        private string _channelName;

        public CreateDataSchemeStep(string name, IWorkQueue inlet, IWorkQueue outlet)
            : base(name, Properties.Resources.CreateDataSchemeStepReportName, inlet, outlet)
        {
            _settings = new TextDelimitedAdapterSettings();
            _excelDataReaderAdapterSetting = new AdvancedExcelDataReaderAdapter();
            _jsonDataAdapterSetting = new EPlanJsonDataAdapter();
        }

        public override void Init(ChannelConfigBase channelConfigBase)
        {
            // A config of any other type makes this cast throw InvalidCastException.
            ChannelConfig config = (ChannelConfig)channelConfigBase;
            _channelName = config.ChannelName;
            _settings = config.AdapterSettings;
            _excelDataReaderAdapterSetting = config.ExcelAdapterSettings;
        }

        protected override WorkItem ProcessWorkItem(WorkItem incomingItem)
        {
            // Don't try to create a data scheme if the workitem is just a placeholder.
            WorkItemType workItemType;
            // A missing WorkItemType field counts as a regular item and goes on to scheme
            // creation.
            if (incomingItem.TryGetField("WorkItemType", out workItemType) && workItemType == WorkItemType.Parent)
            {
                return incomingItem; // pass through
            }

            string inputDataPath;
            bool foundInputDataFilePath = incomingItem.TryGetField("InputDataFilePath", out inputDataPath);
            string eplanJsonData;
            bool isEplanJsonDataPresent = incomingItem.TryGetField("EplanJsonData", out eplanJsonData);

            // Having either source is enough; when both are present, the inline JSON wins below.
            if (!foundInputDataFilePath && !isEplanJsonDataPresent)
            {
                throw new ChannelRuntimeException(Properties.Resources.InputFileErrorMessage);
            }

            DefaultTemplateOverride templateOverride;
            // On this path the item's own path and JSON are not used; each override entry supplies
            // its own InputFile.
            if (incomingItem.TryGetField("DefaultTemplateOverride", out templateOverride))
            {
                // Override value is present on item, and specifies post-import template files;
                // use the multi-data scheme creation
                return CreateDataSchemes(incomingItem, templateOverride);
            }
            else
            {
                // Example: an item with both "InputDataFilePath" and "EplanJsonData" builds its
                // scheme from the JSON text alone.
                if (isEplanJsonDataPresent)
                    return CreateDataScheme(incomingItem, null, eplanJsonData);
                else
                    return CreateDataScheme(incomingItem, inputDataPath, null);
            }
        }
        
        private WorkItem CreateDataScheme(WorkItem incomingItem, string inputDataPath, string eplanJsonData)
        {
            UdfDataScheme dataScheme;
            // An empty JSON string counts as absent, so the scheme is built from the file path.
            if (string.IsNullOrEmpty(eplanJsonData))
            {
                // The extension compare ignores case, so "DATA.JSON" also takes the JSON adapter.
                if (string.Equals(Path.GetExtension(inputDataPath), ".json", StringComparison.OrdinalIgnoreCase))
                {
                    dataScheme = CreateScheme(inputDataPath, _jsonDataAdapterSetting);
                }
                else
                {
                    if (CheckInputPathExtension(inputDataPath))
                    {
                        dataScheme = CreateScheme(inputDataPath, _settings);
                    }
                    else
                    {
                        dataScheme = CreateScheme(inputDataPath, _excelDataReaderAdapterSetting);
                    }
                }
            }
            else
            {
                dataScheme = CreateScheme(eplanJsonData, true);
            }
            // ValidateScheme reads ResultTable's row count, so the data must be loaded first.
            dataScheme.RefreshData(); // forces load of data
            // A failure here throws before the field is set, so the item leaves this step only
            // with a valid scheme.
            ValidateScheme(dataScheme); // throws

            incomingItem.SetField("ImportDataScheme", dataScheme, true);
            Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.CreateDataSchemeStep_DataFileProcessed,
                    _channelName, dataScheme.ResultTable.RowCount, Path.GetFileName(inputDataPath));
            return incomingItem;
        }
        private WorkItem CreateDataSchemes(WorkItem incomingItem, DefaultTemplateOverride templateOverride)
        {
            // Entries are handled in turn; the first one that fails validation throws, leaving
            // earlier entries with their schemes and later ones without.
            foreach (KeyValuePair<string, TemplateOverrideItem> kvp in templateOverride)
            {
                TemplateOverrideItem item = kvp.Value;
                UdfDataScheme dataScheme=null;
                // Same extension dispatch as CreateDataScheme, applied to each entry's file;
                // inline JSON is not an option here.
                if (string.Equals(Path.GetExtension(item.InputFile), ".json", StringComparison.OrdinalIgnoreCase))
                {
                    dataScheme = CreateScheme(item.InputFile, _jsonDataAdapterSetting);
                }
                else
                {
                    if (CheckInputPathExtension(item.InputFile))
                    {
                        dataScheme = CreateScheme(item.InputFile, _settings);
                    }
                    else
                    {
                        dataScheme = CreateScheme(item.InputFile, _excelDataReaderAdapterSetting);
                    }
                }
                
                dataScheme.RefreshData(); // forces load of data
                ValidateScheme(dataScheme); // throws
                item.DataScheme = dataScheme;
            }

            return incomingItem;
        }

        private static void ValidateScheme(UdfDataScheme dataScheme)
        {
            // Columns are checked before rows, so a table with neither reports the no-columns
            // error.
            if (!dataScheme.TableToUse.ColumnNames.Any())
            {
                throw new ChannelRuntimeException(Properties.Resources.ValidateSchemeNoColumnsError);
            }
            else if (dataScheme.ResultTable.RowCount < 1)
            {
                throw new ChannelRuntimeException(Properties.Resources.ValidateSchemeNoDataError);
            }
        }

        private static UdfDataScheme CreateScheme(string inputPath, TextDelimitedAdapterSettings settings)
        {
            var dataScheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
            // The configured delimiter is turned into a string, so a ',' setting becomes ",".
            // Date/time formatting is always turned off, whatever the settings say.
            dataScheme.DataAdapter = new DelimitedTextFileAdapter()
            {
                DatabaseFile = inputPath,
                IsFirstRowHeader = settings.HasHeaderRow,
                Delimiters = Convert.ToString(settings.Delimiter),
                Encapsulator = settings.Encapsulator,
                DisableDateTimeFormatting = true
            };

            // First() throws InvalidOperationException when the adapter reports no tables;
            // otherwise the first table is bound and later ones are ignored.
            dataScheme.TableToUse = dataScheme.GetTablesInformation().First();
            return dataScheme;
        }

        private static UdfDataScheme CreateScheme(string inputPath, AdvancedExcelDataReaderAdapter settings)
        {
            var dataScheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
            // A fresh adapter is built for each file, copying only the header flag and FileExists
            // from the configured instance.
            dataScheme.DataAdapter = new AdvancedExcelDataReaderAdapter()
            {
                DatabaseFile = inputPath,
                IsFirstRowHeader = settings.IsFirstRowHeader,
                FileExists = settings.FileExists
            };

            dataScheme.TableToUse = dataScheme.GetTablesInformation().First();
            return dataScheme;
        }
        private static UdfDataScheme CreateScheme(string inputPath, EPlanJsonDataAdapter settings)
        {
            var dataScheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
            // The settings argument is not read; the first row is always treated as the header.
            dataScheme.DataAdapter = new EPlanJsonDataAdapter
            {
                DatabaseFile = inputPath,
                IsFirstRowHeader = true
            };

            dataScheme.TableToUse = dataScheme.GetTablesInformation().First();
            return dataScheme;
        }

        /// <summary>
        /// The bool only tells this overload apart from the file-path one; its value is never read.
        /// </summary>
        private static UdfDataScheme CreateScheme(string eplanJsonData, bool workItemJsonData)
        {
            var dataScheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData);
            // The adapter reads the JSON text from EplanJsonData instead of from a file.
            dataScheme.DataAdapter = new EPlanJsonDataAdapter
            {
                EplanJsonData = eplanJsonData,
                IsFirstRowHeader = true
            };

            dataScheme.TableToUse = dataScheme.GetTablesInformation().First();
            return dataScheme;
        }

        private bool CheckInputPathExtension(string inputDataPath)
        {
            // Example: "orders.CSV" returns true here, so it goes to the delimited-text adapter.
            if (string.Equals(Path.GetExtension(inputDataPath), ".txt", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Path.GetExtension(inputDataPath), ".csv", StringComparison.OrdinalIgnoreCase) || 
                string.Equals(Path.GetExtension(inputDataPath), ".dar", StringComparison.OrdinalIgnoreCase)
                )
            {
                return true;
            }
            else if (string.Equals(Path.GetExtension(inputDataPath), ".xlsx", StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetExtension(inputDataPath), ".xls", StringComparison.OrdinalIgnoreCase)
                )
            {
                return false;
            }
          else
            {
                // Every other extension, or none at all, is read as delimited text. Example:
                // "orders.dat" ends here and gets the text adapter.
                return true;
            }
        }
    }
}
