/*
 * Handles the end of the mapping dialog, the data delimiter and sample-data columns, and
 * drag-and-drop onto the template preview. Saving reverts invalid file paths, builds the field-map
 * results, may show warnings that can cancel the save, sends analytics, and closes the dialog with
 * a true result. Loading a sample file builds a new DataImportScheme and a preview, then applies
 * the detected delimiter. That calls DelimiterSelectionForData, which rebuilds DataColumns and
 * rebinds existing mappings to them. A drop on the preview changes the design, updates the editor
 * and pushes undo items. It also sets _hasDragDropped, which TrackMappingMethod later reports.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.Windows.Media;
using Microsoft.WindowsAPICodePack.Shell;
using log4net;
using Microsoft.Win32;
using SolriVia.DataMapping;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Presentation;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using TORVOVO.Common.Components;
using TORVOVO.MEF.Contracts;
using PrintEngine.LabelEditor;
using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using Int32 = System.Int32;
using Point = System.Windows.Point;
using String = System.String;
using Label = PrintEngine.LabelEditor.Label;
using System.Windows.Media.Effects;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.Common.Components.Controls.LocationControl;
using TORVOVO.Core.Undo;
using PrintEngine.LabelEditor.CommandHistory;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        /// <summary>
        /// Sends one analytics event: "true" when the design has any data scheme whose adapter is a
        /// MultiSchemeAdapter, otherwise "false". When no analytics service is available, the
        /// null-conditional call sends nothing.
        /// </summary>
        internal void SendTemplateCombinedFieldsInfoToGA(Design design)
        {
            var dataSchemes = design.GetDataSchemes(s => s.DataAdapter is MultiSchemeAdapter);

            if (dataSchemes.Any())
            {
                BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Template. Combined field included", "true");
            }
            else
            {
                BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Template. Combined field included", "false");
            }
        }

        #region Event Handlers

        /// <summary>
        /// Closes the dialog with DialogResult false. A null content or a content without a dialog
        /// returns without doing anything.
        /// </summary>
        static void OnDiscardChanges(IModalDialogContent dlgContent)
        {
            if (dlgContent == null || dlgContent.Dialog == null)
                return;

            var dialog = dlgContent.Dialog;
            dialog.DialogResult = false;
            dialog.Close();
        }

        /// <summary>
        /// SetDataColumns numbers real columns from 1, so the Index &gt; 0 tests count only
        /// mappings bound to a column found in the table. Because &amp;&amp; binds tighter than ||,
        /// the return is true in three cases. The first is a single template with a mapping and no
        /// delimiter errors. The second is multiple templates with a mapping and a template column
        /// name. The third is any override tab with a mapping when a template column name is set.
        /// </summary>
        bool CanSaveChanges(IModalDialogContent view)
        {
            IEnumerable<string> errors = this.GetErrors(() => UserDefinedDelimiter);

            // Check if atleast one mapping was made
            bool canSave = Mappings.Any(m => (m.DataColumn != null && m.DataColumn.Index > 0));

            // Check if any TemplateOverride mapping was made
            bool canSaveTemplateOverrideMappings = TemplateOverrideModels.Any(c => c.Mappings.Any(m => (m.DataColumn != null && m.DataColumn.Index > 0))) 
                && !string.IsNullOrEmpty(TemplateColumnName);

            // check if atleast one mapping for both fieldmaps and templateoverride was made
            return (canSave && !UseMultipleTemplates && !errors.Any() || canSave && UseMultipleTemplates && !string.IsNullOrEmpty(TemplateColumnName)) || canSaveTemplateOverrideMappings;
        }

        /// <summary>
        /// Restores each path separately: a sample path that fails validation returns to
        /// LastValidSampleFilePath, and a template path that fails returns to
        /// LastValidTemplateFilePath. The inequality check skips assigning a value the property
        /// already holds.
        /// </summary>
        private void RevertInvalidFilePaths()
        {
            if (!IsValidSampleFilePath())
            {
                if(SampleFileFullPath != LastValidSampleFilePath)
                {
                    SampleFileFullPath = LastValidSampleFilePath;
                }
            }

            if (!IsValidTemplateFilePath())
            {
                if (TemplateFilePath != LastValidTemplateFilePath)
                {
                    TemplateFilePath = LastValidTemplateFilePath;
                }
            }
        }

        /// <summary>
        /// Paths are reverted before any result is generated, so the field maps are built from the
        /// last valid sample and template files.
        /// </summary>
        void OnSaveChanges(IModalDialogContent view)
        {
            if (view == null || view.Dialog == null)
                return;

            RevertInvalidFilePaths();

            if (!UseSelectedTemplatesOverrideList) //clear old settings for template override in case of update while editing
                TemplateOverrideModels.Clear();

            // The results are written before any warning is shown. If the user then cancels a
            // warning, Results.Map and the override maps already hold the new values, but the edit
            // dialog stays open.
            Results.Map = GenerateFieldMapResult();
            TempTemplateOverrideFieldMaps = GenerateTemplateOverrideFieldMapResult();
            Results.TemplateOverrideFieldMaps = TempTemplateOverrideFieldMaps;
            SetControlVariables();
            SetAdapterSettings();

            //   If we have no template override or printer override selected, we ask the user if this was intended - this could be a mistake. 

            if (!TemplateOverrideAndPrinterOverrideSupplyCheck())
            {
                // Shown when the override supply check fails. Only an explicit false from
                // ShowDialog stops the save; a null or true result falls through to analytics and
                // closing.
                var viewModel = new MissingPrinterNameWarningModel();
                var missingPrinterNameWarningDialog = new MissingPrinterNameWarningDialog()
                {
                    ViewModel = viewModel
                };
                var missingPrinterSettingsWarningDialog = ModalDialogHelper.CreateDialog(missingPrinterNameWarningDialog);
                missingPrinterSettingsWarningDialog.Title = Properties.Resources.DataPipeline_Title;
                var continueAfterMissingWarning = missingPrinterSettingsWarningDialog.ShowDialog();
                if (continueAfterMissingWarning == false)
                {
                    return;
                }
            }
            else

                // Check if any of the Template Override tabs have no mappings, and also check for placeholders mapped
                if (UseSelectedTemplatesOverrideList && (TemplateOverrideModels.Any(c => c.Mappings.Count == 0 || c.Mappings.Any(m => (m.DataColumn == null || m.DataColumn.Index <= 0)))))
                {
                    // Let the user know some of the Template Override fields have no data source or any of the placeholders mapped to a column
                    var viewModel = new UnmappedPlaceholderWarningModel();
                    // This check sits in the else branch, so it runs only when the supply check
                    // passed; at most one of the two warnings appears per save. It fires for an
                    // override tab with no mappings or any mapping without a real column (Index <=
                    // 0).
                    var unmappedPlaceholderWarningDialog = new UnmappedPlaceholderWarningDialog()
                    {
                        ViewModel = viewModel
                    };
                    var unmappedPlaceholderWarning = ModalDialogHelper.CreateDialog(unmappedPlaceholderWarningDialog);
                    unmappedPlaceholderWarning.Title = Properties.Resources.DataPipeline_Title;
                    var continueAfterWarning = unmappedPlaceholderWarning.ShowDialog();

                    // Check if the user wants to continue after the warning
                    if (continueAfterWarning == false)
                    {
                        return;
                    }
                }

            // Analytics are sent only after both warnings have been passed and before the dialog
            // closes, so a cancelled save reports nothing.
            var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            if (analyticsService != null)
            {
                SendAnalyticsOnSave(analyticsService);
            }

            // Setting DialogResult to true before Close lets the caller tell a save from a
            // discard.
            var dialog = view.Dialog;
            dialog.DialogResult = true;
            dialog.Close();
        }

        // Suppress exceptions happening in analytic reporting because abortin the flow 
        // breaks user experience
        [SuppressMessage("Usage", "CC0004:Catch block cannot be empty", Justification = "<Pending>")]
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "<Pending>")]
        private void SendAnalyticsOnSave(IAnalyticsService analyticsService)
        {
            // All events are sent inside one super event, which ends when the using block disposes
            // it. The order is: template count, template type, optional controls, mapping method,
            // label parts, then the channel GUID. An exception partway through drops the remaining
            // events.
            try
            {
                using (analyticsService.StartSuperEvent("Pipeline Mapping Complete Super Event"))
                {
                    TrackNumberOfTemplates(analyticsService);

                    TrackTemplateType(analyticsService);

                    TrackOptionalControlFields(analyticsService);

                    TrackMappingMethod(analyticsService);

                    TrackLabelPartsUsed(analyticsService);

                    analyticsService.TrackEvent("Config GUID", Config.ChannelConfig.ChannelGuid.ToString());
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends one event per entry in _labelPartNumbers, so duplicate part numbers produce
        /// duplicate events. An empty collection sends nothing.
        /// </summary>
        private void TrackLabelPartsUsed(IAnalyticsService analyticsService)
        {
            foreach (string labelPartNumber in _labelPartNumbers)
            {
                analyticsService.TrackEvent("Template. Label Part used", labelPartNumber);
            }
        }

        /// <summary>
        /// _hasDragDropped is set by a completed OnDragDrop. For example, a drop plus a field match
        /// yields "Combination", and only a match yields "Match fields".
        /// </summary>
        private void TrackMappingMethod(IAnalyticsService analyticsService)
        {
            string mappingMethod;
            if (_hasDragDropped && _hasMatchedFields)
            {
                mappingMethod = "Combination";
            }
            else if (_hasDragDropped)
            {
                mappingMethod = "Drag and drop";
            }
            else if (_hasMatchedFields)
            {
                mappingMethod = "Match fields";
            }
            else
            {
                //This shouldn't happen
                mappingMethod = string.Empty;
            }

            // The same method value is reported under one of two event names, chosen by
            // UseMultipleTemplates.
            var eventName = UseMultipleTemplates ? "Mapping method multiple templates" : "Mapping method single template";

            analyticsService.TrackEvent(eventName, mappingMethod);
        }

        /// <summary>
        /// Lists each control column that has a non-empty header, in the fixed order Template,
        /// Printer, Copies. For example, template and copies columns give "Template + Copies". No
        /// columns give "No controls".
        /// </summary>
        private void TrackOptionalControlFields(IAnalyticsService analyticsService)
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(TemplateOverrideSelectedColumn?.ColumnHeader))
            {
                result.Add("Template");
            }

            if (!string.IsNullOrEmpty(PrinterSelectedColumn?.ColumnHeader))
            {
                result.Add("Printer");
            }

            if (!string.IsNullOrEmpty(LabelCopiesSelectedColumn?.ColumnHeader))
            {
                result.Add("Copies");
            }
            var useParameter = result.Any() ? string.Join(" + ", result) : "No controls";

            analyticsService.TrackEvent("Mapping. Optional control fields", useParameter);
        }

        /// <summary>
        /// With a single template or a master override, the value is the extension of
        /// TemplateFileName. Otherwise it joins each override's extension with ", ". For example,
        /// two overrides with extensions ".a" and ".b" give ".a, .b". A file name without an
        /// extension adds an empty entry.
        /// </summary>
        private void TrackTemplateType(IAnalyticsService analyticsService)
        {
            string templateTypes = UseSingleTemplate || UseMasterTemplateOverride ?
                Path.GetExtension(TemplateFileName) :
                string.Join(", ",
                    TemplateOverrideModels.Select((TemplateOverrideViewModel tom) => Path.GetExtension(tom.TemplateOverrideFileName)));

            analyticsService.TrackEvent("Template. Type used", templateTypes);
        }

        /// <summary>
        /// Reports "1" for a single template, the override count when the selected list is used,
        /// and "Folder" in every other case.
        /// </summary>
        private void TrackNumberOfTemplates(IAnalyticsService analyticsService)
        {
            var numberOfTemplates = UseSingleTemplate ? "1" :
                        UseSelectedTemplatesOverrideList ? TemplateOverrideModels.Count.ToString() : "Folder";
            analyticsService.TrackEvent("Template. Number of templates", numberOfTemplates);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set the custom delimiter if nothing fits
        /// </summary>
        private void CustomDelimiter()
        {
            // Does nothing without a scheme or when delimiters are not supported. The first
            // delimiter type that matches the user text is kept only if it is comma, semicolon or
            // tab. Otherwise the custom entry takes the text (null becomes "") and is chosen. For
            // example, "|" selects the custom entry holding "|". The result is written to the
            // backing field, not through the SelectedDelimitType property.
            if (Scheme != null && SupportDataDelimiter)
            {
                DataDelimiterViewModel match = DelimitTypes.FirstOrDefault(x => x.MatchesDelimeter(UserDefinedDelimiter));

                if (match == null || !(match.MatchesDelimeter(",") || match.MatchesDelimeter(";") || match.MatchesDelimeter("\t")))
                {
                    if (UserDefinedDelimiter == null)
                    {
                        UserDefinedDelimiter = "";
                    }
                    _customDelimeter.Delimiter = UserDefinedDelimiter;
                    match = _customDelimeter;
                }
                _selectedDelimitType = match;
            }
        } //end of CustomDelimiter

        /// <summary>Select the data delimiter value</summary>
        private void DelimiterSelectionForData(DelimiterOption delimiterOption)
        {
            // CustomDelimiter runs first, so the custom entry holds the current user text. The
            // switch then sets the property. Tab, comma and semicolon select the matching
            // predefined entry. Any other option selects the first entry that allows a custom
            // delimiter. The cast in that branch requires that entry to be a
            // DataDelimiterCustomViewModel; a null from FirstOrDefault passes through the cast as
            // null.
            CustomDelimiter();

            switch (delimiterOption)
            {
                case DelimiterOption.Tab:
                    SelectedDelimitType = DelimitTypes.Where(x => x.MatchesDelimeter("\t")).FirstOrDefault();
                    break;
                case DelimiterOption.Comma:
                    SelectedDelimitType = DelimitTypes.Where(x => x.MatchesDelimeter(",")).FirstOrDefault();
                    break;
                case DelimiterOption.Semicolon:
                    SelectedDelimitType = DelimitTypes.Where(x => x.MatchesDelimeter(";")).FirstOrDefault();
                    break;
                default:
                    SelectedDelimitType = (DataDelimiterCustomViewModel)DelimitTypes.Where(x => x.AllowsCustomDelimiter).FirstOrDefault();
                    break;
            }

            // Columns are rebuilt after the selection so they reflect the new delimiter. The
            // mapping preview is refreshed only when field maps exist.
            SetDataColumns();

            UpdateColumnImage();
            if (FieldMapDtoCount > 0)
            {
                UpdateTemplateMappingsPreview();
            }
        }

        /// <summary>
        /// DataColumns always starts with a blank entry, even when there is no scheme or table and
        /// the method returns early. RefreshData runs before the columns are read. Each Index is
        /// the column's position in the first available table plus one. For example, the third
        /// column gets Index 3 and its records are read from position 2. A name not found there
        /// gets Index 0.
        /// </summary>
        private void SetDataColumns()
        {
            DataColumns.Clear();
            DataColumns.Add(new DataColumnViewModel() { ColumnHeader = "" });

            // Retrieve the columns and add them to the data columns collection

            if (Scheme == null || Scheme.UdfDataScheme.TableToUse == null)
            {
                return;
            }

            Scheme.UdfDataScheme.RefreshData();

            foreach (var col in Scheme.UdfDataScheme.Columns)
            {
                var dataColumn = new DataColumnViewModel() { ColumnHeader = col.Name, Index = Scheme.AvailableTablesInformation.FirstOrDefault().Columns.ToList().FindIndex(c => c.Name == col.Name) + 1 };

                for (var i = 0; i < Scheme.UdfDataScheme.ResultTable.RowCount; i++)
                {
                    var rich = Scheme.UdfDataScheme.ResultTable.GetRecord(dataColumn.Index - 1, i);
                    // Each record's text is trimmed in place before it is stored in the column's
                    // row data.
                    rich.Text = rich.Text.Trim();
                    dataColumn.ColumnsRowData.Add(rich);
                }

                DataColumns.Add(dataColumn);
            }

            // Mappings still point at column objects from before the Clear, so each is rebound by
            // Index to a new entry. When no entry has that Index, FirstOrDefault sets the mapping
            // to null.
            foreach (var mapping in Mappings)
            {
                if (mapping.DataColumn != null)
                    mapping.DataColumn = DataColumns.FirstOrDefault(x => x.Index == mapping.DataColumn.Index);
            }
        }

        /// <summary>Set the delimiter value to the EditMappingsViewModel</summary>
        private void SetDelimiter(char delimiter)
        {
            // Tab, comma and semicolon map to their options. Any other character becomes the
            // user-defined option with that character as its text; for example, '|' gives
            // UserDefined with "|". After the notifications, DelimiterSelectionForData applies the
            // option and rebuilds the columns.
            switch (delimiter)
            {
                case '\t':
                    _selectedDelimiter = DelimiterOption.Tab;
                    break;
                case ',':
                    _selectedDelimiter = DelimiterOption.Comma;
                    break;
                case ';':
                    _selectedDelimiter = DelimiterOption.Semicolon;
                    break;
                default:
                    _selectedDelimiter = DelimiterOption.UserDefined;
                    _userDefinedDelimiter = Convert.ToString(delimiter);
                    break;
            }
            // The fields are set directly, so the Other radio button and box are told which option and text are now used.
            OnPropertyChanged(() => SelectedDelimiter);
            OnPropertyChanged(() => UserDefinedDelimiter);
            DelimiterSelectionForData(_selectedDelimiter);
        }

        /// <summary>A ConvertersUpdate that updates the columns based on the new settings</summary>
        private void OnUpdateColumns()
        {
            // An invalid sample path leaves the current scheme and preview unchanged. Otherwise a
            // new scheme is created on every call, using CalculatedDelimiter as its delimiter.
            if (!IsValidSampleFilePath())
                return;

            Scheme = new DataImportScheme(ApplicationConstants.DATA_AUTOMATION) { Delimiter = CalculatedDelimiter.ToString() };
            var dataAdapterTypeId = Scheme.UdfDataScheme.DataAdapter.TypeId;

            // The spreadsheet view model is created only when none exists, so the instance is
            // reused across reloads.
            SpreadsheetDataSourceViewModel ??= new SpreadsheetDataSourceViewModel();
            var destinationVm = SpreadsheetDataSourceViewModel;

            var fileName = SampleFileFullPath;

            this.SampleFileName = Path.GetFileName(SampleFileFullPath);

            try
            {
                // When SetupScheme returns true, the scheme is marked new, the preview state is
                // reset and the first delimiter type is selected. A false result without an
                // exception still continues to build the preview below.
                var success = destinationVm.SetupScheme(this, SampleFileFullPath, IsFirstRowHeader);
                if (success)
                {
                    Scheme.IsNew = true; // Tells the spreadsheet to check the delimiter parameter
                    SpreadsheetDataSourceViewModel = destinationVm;
                    DataPreviewVisualState.Reset();
                    SelectedDelimitType = DelimitTypes.First();
                }
            }
            catch (Exception)
            {
                // On failure with an existing file that differs from the last valid one, the last
                // valid file is reloaded. Its scheme is set up first, then the template field
                // names and mappings, then the stored field map. A missing file is deleted through
                // DeleteSampleFile and the method returns. In every other failure the spreadsheet
                // view model is cleared and no new preview is built.
                if (File.Exists(SampleFileFullPath))
                {
                    if (LastValidSampleFilePath != SampleFileFullPath)
                    {
                        // Restore the previous valid data preview and mappings
                        SampleFileFullPath = LastValidSampleFilePath;
                        this.SampleFileName = Path.GetFileName(SampleFileFullPath);
                        if (!string.IsNullOrEmpty(SampleFileFullPath))
                        {
                            // The stored field map is copied to a local before reloading.
                            // LoadMappings and PopulateSampleFileTemplate run only when it is not
                            // null.
                            FieldMap tempFieldMap = _TempFieldMap;

                            destinationVm.SetupScheme(this, SampleFileFullPath, IsFirstRowHeader);

                            if (!string.IsNullOrEmpty(TemplateFilePath))
                            {
                                LoadFieldNamesFromUdf(TemplateFilePath, true);
                                RegisterMappings();

                                if (SelectedTemplateOverrideModel != null)
                                    RegisterMappings(SelectedTemplateOverrideModel);

                                if (tempFieldMap != null)
                                {
                                    LoadMappings(tempFieldMap, null);
                                    PopulateSampleFileTemplate(LabelFile.UDFDesign, tempFieldMap, null);
                                }

                                UpdateColumnImage();
                            }
                        }
                    }
                }
                else
                {
                    DeleteSampleFile();
                    return;
                }

                SpreadsheetDataSourceViewModel = null;


                return;
            }

            // Reached only after SetupScheme did not throw. The preview observes the scheme after
            // the data source is selected. SetDelimiter then applies the detected delimiter, which
            // also rebuilds the data columns.
            this.DataPreview = CreateDataPreview();

            SelectDataSourceForUI();

            DataPreview.StartObserveScheme();
            this.IsDataLoaded = true;

            SetDelimiter(CalculatedDelimiter);

            UpdateColumnImage();
            // This should be re-set, because if there is no header, datapreview needs to change to account for that change
            this.OnPropertyChanged(() => IsDataLoaded);
            this.OnPropertyChanged(() => DataPreview);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Convert.ToChar(string) succeeds only for a string of exactly one character, so "\""
        /// gives '"'. Null or any other length throws, is logged at debug level, and returns null.
        /// </summary>
        private char? StringToEncapsulationChar(string encapsulationString)
        {
            try
            {
                return Convert.ToChar(encapsulationString);
            }
            catch (Exception e)
            {
                _logger.Debug("StringToExapsulationChar: ", e);
                return null;
            }
        }

        /// <summary>
        /// For parts whose printer types include Laser, Inkjet or DotMatrix, or for continuous
        /// parts, label numbers and borders are hidden and the label auto-sizes. Then, for every
        /// part, shapes are deselected, the layout and view are refreshed, and the surface zooms to
        /// fit in both directions.
        /// </summary>
        protected virtual void CreateEditorControl()
        {
            PrintEngine.LabelPartsDB.LabelPartInfo partInfo = TemplatePreviewEditor.EditorSurface.PartInfo;
            if (partInfo.PrinterTypes.Any(p => p.Name == "Laser" || p.Name == "Inkjet" || p.Name == "DotMatrix") || partInfo.IsContinuous)
            {
                IEnumerable<LabelSurface> labelSurfaces = TemplatePreviewEditor.EditorSurface.GetLabelSurfaces();
                if (labelSurfaces != null)
                {
                    foreach (LabelSurface labelSurface in labelSurfaces)
                    {
                        labelSurface.ShowLabelNumber = false;
                        labelSurface.BorderThickness = 0;
                    }
                }
                TemplatePreviewEditor.EditorSurface.AutoSizeLabel = true;
            }

            Label[] labels = TemplatePreviewEditor.EditorSurface.SelectedLabelSurfaces?.SelectMany(item => item.Labels)?.ToArray();

            var shapes = labels?.SelectMany(label => label.GetShapes())?.ToArray();

            TemplatePreviewEditor.EditorSurface.DeselectAllShapes();
            TemplatePreviewEditor.EditorSurface.UpdateLayout();
            TemplatePreviewEditor.EditorSurface.RefreshView();

            TemplatePreviewEditor.EditorSurface.ZoomToFitWindow(ZoomToFitWindowDirection.Both);
        }

        /// <summary>
        /// Sets the editor surface up as a preview. Template editing, unlinking data-bound objects
        /// on double-click, text entity set editing, row copies, rulers, the copies spinner and the
        /// liner are all turned off.
        /// </summary>
        protected virtual void TemplatePreviewDefaults()
        {
            TemplatePreviewEditor.EditorSurface.IsEditingTemplate = false;
            TemplatePreviewEditor.EditorSurface.MinimumZoomFactor = MinimumZoomFactor;
            TemplatePreviewEditor.EditorSurface.Background = new SolidColorBrush(TemplateBackground);
            TemplatePreviewEditor.EditorSurface.CanUnlinkDataBoundObjectsOnDoubleClick = false;
            TemplatePreviewEditor.EditorSurface.CanEditTextEntitySet = false;
            TemplatePreviewEditor.EditorSurface.UseRowCopies = false;
            TemplatePreviewEditor.EditorSurface.ViewType = EditorSurfaceViewType.Normal;
            TemplatePreviewEditor.EditorSurface.ShowExtraBlankRow = false;
            TemplatePreviewEditor.SetRulerVisibility(Visibility.Collapsed);
            TemplatePreviewEditor.EditorSurface.DoQuickOpenTemplateTextBoxes = true;
            TemplatePreviewEditor.EditorSurface.LabelCopiesSpinControlVisible = false;
            TemplatePreviewEditor.IsRulerVisible = false;
            TemplatePreviewEditor.EditorSurface.ShowLiner = false;
        }

        /// <summary>
        /// Builds a pack-style path "/{assembly};component/{resource}" and resolves it against the
        /// base URI of a new Image. For example, assembly "Lib" and resource "img/a.png" give
        /// ".../Lib;component/img/a.png" relative to that base.
        /// </summary>
        private static string GetAssemblyResourcePackUri(Assembly assembly, string resName)
        {
            var baseUri = BaseUriHelper.GetBaseUri(new Image());

            string assemblyName = new AssemblyName(assembly.FullName).Name;

            string formatted = string.Format(CultureInfo.InvariantCulture, "/{0};component/{1}", assemblyName, resName);

            return Convert.ToString(new Uri(baseUri, formatted), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Protected virtual, so a derived class can return a different preview for the current
        /// scheme.
        /// </summary>
        protected virtual DataPreviewViewModel CreateDataPreview()
        {
            return new DataPreviewViewModel(Scheme);
        }

        /// <summary>
        /// When copies are not always applied, every value in the selected copies column must parse
        /// as an integer from 1 to 999. For example, "12" passes, while "0", "1000" and "3.5" fail.
        /// Any exception while reading the column returns false. An empty column, or copies always
        /// applied, returns true.
        /// </summary>
        private bool ValidateCopiesColumn()
        {
            if (IsRowCopiesAlways == false)
            {
                IReadOnlyList<string> values;
                try
                {
                    values = Scheme.GetColumnValues(SelectedRowCopiesColumn.Name);
                }
                catch
                {
                    return false;
                }
                
                foreach (var number in values)
                {
                    // Check if value is an integer with the range 1 - 999
                    if (!int.TryParse(number, out var value))
                    {
                        return false;
                    }
                    if (value < 1 || value > 999)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Steps run in order: build the editor state, add the target shape, change the design,
        /// check for unsupported graphics, update the editor, then push undo items. Only after all
        /// of them succeed is the drag-and-drop flag set and the event handled. Re-raising
        /// SaveCommand's can-execute lets CanSaveChanges see the new mapping. Any exception is
        /// logged at debug level, leaving the flag and the save state unchanged.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            try
            {
                EditorStateDto editorState = InitializeEditorStateDto();

                ShapeBase targetShape = sender as ShapeBase;
                if (!UpdateEditorStateDtoWithShape(targetShape, e, ref editorState))
                {
                    return;
                }

                var isSenderLabel = sender is Label;
                if (isSenderLabel)
                {
                    //Since we are dragging to a label directly, we have no way of getting the EditorSurface at the moment...
                    //We need this later for all operations, so we return here
                    return;
                }

                AddAppSpecificInfoKeysToEditorState(editorState);
                UndoHistoryDto historyInformation;
                Design udfDesign = ManipulateDesignInPreview(LabelFile.UDFDesign, editorState, e.Data, out historyInformation);

                CheckDesignEntitiesForUnsupportedGraphics(udfDesign, historyInformation.NewDataScheme, editorState);
                
                UpdateLabelEditorWithNewDesign(udfDesign, historyInformation);

                AddHistoryItemFromExtension(historyInformation);

                _hasDragDropped = true;
                e.Handled = true;
                SaveCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Debug("Exception after drag and drop operation", ex);
            }
        }

        /// <summary>
        /// A null history returns without pushing anything. All items are pushed inside one change
        /// block, in a fixed order: deletions, then creations, then the new data source.
        /// </summary>
        private void AddHistoryItemFromExtension(UndoHistoryDto historyInformation)
        {
            if (historyInformation == null)
                return;

            try
            {
                using (TemplatePreviewEditor.EditorSurface.DeclareChangeBlock())
                {
                    if (historyInformation.DeletedEntities != null)
                    {
                        var removedEntities = new List<DeletedEntity>();
                        foreach (var deletedEntity in historyInformation.DeletedEntities)
                        {
                            // A deleted entity under a wiremarked zone also records that zone's
                            // last original line number. Entities outside a zone store a null zone
                            // id.
                            var zoneParent = deletedEntity.Item1.Parent as ZoneContainerEntity;
                            int? originalLineNumber = null;
                            if (zoneParent != null && zoneParent.IsWiremarked) 
                            {
                                originalLineNumber = zoneParent.LineNumberOfLastOriginalText;
                            }
                            removedEntities.Add(new DeletedEntity(deletedEntity.Item1, deletedEntity.Item1.ParentRegion, deletedEntity.Item2, zoneParent?.ZoneId, originalLineNumber));

                        }

                        TemplatePreviewEditor.EditorSurface.PushUndoItem(new DeleteSelectionHistoryItem(removedEntities));
                    }

                    if (historyInformation.CreatedEntities != null)
                    {
                        var createdEntities = new List<CreatedEntity>();
                        foreach (var createdEntity in historyInformation.CreatedEntities)
                        {
                            var zoneParent = createdEntity.Item1.Parent as ZoneContainerEntity;
                            // Created entities record their parent region, the entity, the paired
                            // value and the zone id when the parent is a zone.
                            createdEntities.Add(new CreatedEntity(createdEntity.Item1.ParentRegion, createdEntity.Item1, createdEntity.Item2, zoneParent?.ZoneId));
                        }

                        TemplatePreviewEditor.EditorSurface.PushUndoItem(new CreateShapeHistoryItem(TemplatePreviewEditor.EditorSurface.IsLineMode, createdEntities));
                    }

                    if (historyInformation.NewDataScheme != null)
                    {
                        TemplatePreviewEditor.EditorSurface.PushUndoItem(
                            new AddDbDataSourceHistoryItem(TemplatePreviewEditor.EditorSurface.LabelDesign, historyInformation.NewDataScheme, historyInformation.OldDataScheme));
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure is wrapped with a message and rethrown, so OnDragDrop's catch logs
                // it and skips setting the drag-and-drop flag.
                throw new Exception("While adding dynamic graphics action to history stack, exception", exception);
            }
        }
        #endregion
    }
}
