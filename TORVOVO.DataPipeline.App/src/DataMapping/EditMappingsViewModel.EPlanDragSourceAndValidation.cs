/*
 * Extends the mapping view model with E-Plan sample selection by category, removal of the mapping
 * behind the field selected in the template preview, the drag source that carries the selected
 * data column onto the preview, and the static validators and command factories used by the
 * dialog. A category change copies an embedded JSON resource to a temp file, sets
 * SampleFileFullPath and then rebuilds and re-registers Mappings so the preview follows the new
 * sample. Drag cursors live in _linkCursor and _noneCursor: StartDragDrop creates them,
 * GiveFeedback shows them, and QueryContinueDrag disposes them when the drop ends or is cancelled.
 * Deleting a field clears its data column either in every per-template override model or in the
 * shared Mappings, then pushes the emptied fields back to the editor surface.
 */
extern alias PrintEngine;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using SolriVia;
using SolriVia.Config;
using SolriVia.DataMapping;
using Microsoft.Win32;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme;
using TORVOVO.Common.Components.Enums;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.DataPipeline.App.Properties;
using Resources = TORVOVO.DataPipeline.App.Properties.Resources;
using TORVOVO.Presentation;
using DataElementTypeEnum = TORVOVO.Common.Components.Enums.DataElementTypeEnum;
using IDataObject = System.Windows.IDataObject;
using PrintEngine::PrintEngine.LabelEditor;
using PrintEngine::PrintEngine.LabelPartsDB;
using PrintEngine::PrintEngine.UDF;
using PrintEngine::PrintEngine.UDF.Databinding;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    /// <summary>
    /// Represents the data binding view.
    /// </summary>
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        #region EPlan Resources

        /// <summary>
        /// Populates the E-Plan sample categories.
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<EPlanSampleCategory, string>> PopulateEPlanSampleCategories()
        {
            // Pairs each category with its display text; None comes first with an empty string, so
            // the picker offers a blank entry that means no bundled sample.
            return new List<KeyValuePair<EPlanSampleCategory, string>>
            {
                new KeyValuePair<EPlanSampleCategory, string>(EPlanSampleCategory.None, string.Empty),
                new KeyValuePair<EPlanSampleCategory, string>(EPlanSampleCategory.RailsDucts,
                    Resources.EPlanSampleCategory_RailsDucts),
                new KeyValuePair<EPlanSampleCategory, string>(EPlanSampleCategory.Components,
                    Resources.EPlanSampleCategory_Components),
                new KeyValuePair<EPlanSampleCategory, string>(EPlanSampleCategory.Connections,
                    Resources.EPlanSampleCategory_Connections),
                new KeyValuePair<EPlanSampleCategory, string>(EPlanSampleCategory.Other,
                    Resources.EPlanSampleCategory_Other)
            };
        }

        /// <summary>
        /// Sets the initial directory.
        /// </summary>
        /// <param name="openDialog">The open dialog.</param>
        /// <param name="isPriorFile">if set to <c>true</c> [is prior file].</param>
        private void SetInitialBrowseDirectoryForEPlan(OpenFileDialog openDialog, bool isPriorFile)
        {
            // if the default directory exists, we set the initial directory to that path.
            if (Directory.Exists(_defaultFileLocation) && !isPriorFile)
            {
                // The default location wins only for a fresh browse, and the early return keeps
                // the prior-file branch from overriding it.
                openDialog.InitialDirectory = _defaultFileLocation;
                return;
            }

            // Reached for a prior file, or for a fresh browse whose default location is missing;
            // in that second case neither branch applies and the dialog keeps its own starting
            // folder.
            if (Directory.Exists(Path.GetDirectoryName(SampleFileFullPath)) & isPriorFile)
            {
                openDialog.InitialDirectory = Path.GetDirectoryName(SampleFileFullPath);
            }
        }

        /// <summary>
        /// Called when [e plan category changed].
        /// </summary>
        private void OnEPlanCategoryChanged()
        {
            // A category with a bundled resource gets that resource written to a temp file, which
            // becomes the sample path; other categories, including None, fall through to clearing
            // the current data.
            if (_ePlanSampleFileResources.TryGetValue(_ePlanSampleCategorySelected, out var resourceName))
            {
                SampleFileFullPath = GetTempFileForEmbeddedJson(resourceName);
            }
            else
            {
                if (IsIPAddressRoute)
                {
                    // The temp copy is named with Path.GetFileName(resourceName), so a path ending
                    // in one of the resource names is treated as a bundled sample and is dropped,
                    // while a user's own file is kept unless the category is None.
                    var isDefaultCustomSampleFile = _ePlanSampleFileResources.Values.Any(file =>
                        SampleFileFullPath.EndsWith(file, StringComparison.OrdinalIgnoreCase));
                    if (isDefaultCustomSampleFile || _ePlanSampleCategorySelected == EPlanSampleCategory.None)
                    {
                        SampleFileFullPath = string.Empty;
                    }
                }

                // With no bundled sample behind the category, existing column assignments and the
                // loaded flag are reset so stale data from the previous sample is not shown.
                ClearAllMappedFields();
                IsDataLoaded = false;
            }

            SampleFileName = Path.GetFileName(SampleFileFullPath);
            // The read command's can-execute is IsValidSampleFilePath, so it has to be re-queried
            // after the path changes here.
            ReadSampleFileCommand.RaiseCanExecuteChanged();
            // Existing mappings are thrown away and rebuilt from the template's field names, so
            // the field list stays the same but no field keeps a column from the previous sample.
            if (Mappings.Count >= 1)
            {
                Mappings.Clear();
                IsColumnMapped.Clear();
                LoadFieldNamesFromUdf(TemplateFilePath, true, null);
                RegisterMappings();
            }

            // RegisterMappings can run a second time here, after the rebuild above, when the new
            // sample path is valid; OnUpdateColumns then refreshes the available columns from that
            // file.
            if (IsValidSampleFilePath())
            {
                RegisterMappings();
                OnUpdateColumns();
            }
        }

        /// <summary>
        /// Gets the temporary file for embedded json.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        private string GetTempFileForEmbeddedJson(string resourceName)
        {
            using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null for an unknown name, so the missing
                // resource is reported as a FileNotFoundException rather than failing later on a
                // null stream.
                if (resourceStream == null)
                    throw new FileNotFoundException($"Embedded resource '{resourceName}' not found.");

                // The temp file takes the resource's name, and File.Create overwrites any existing
                // file, so choosing the same category again reuses and refreshes the same path.
                string tempPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(resourceName));
                using (FileStream fileStream = File.Create(tempPath))
                {
                    resourceStream.CopyTo(fileStream);
                }

                return tempPath;
            }
        }

        /// <summary>
        /// Validates the sample file is json for EPlan.
        /// </summary>
        private void ValidateSampleFileIsJsonForEPlan()
        {
            // Only the IP address route requires JSON; on any other route, or when the file is
            // already JSON, nothing changes.
            if (!(IsIPAddressRoute && !IsJsonFile(SampleFileFullPath)))
            {
                return;
            }

            var isFileNameExists = !string.IsNullOrEmpty(LastValidSampleFilePath);
            ShowInvalidFileTypeError(Resources.Error_JsonFileRequired, isFileNameExists);
            // Falls back to the last path that passed validation, or clears the path if there is
            // none. The flag passed to the error dialog tells it which of these two outcomes
            // applies.
            SampleFileFullPath = isFileNameExists ? LastValidSampleFilePath : string.Empty;
        }
        #endregion EPlan Resources
        #region Delete command

        /// <summary>
        /// Determines whether this instance [can delete object] the specified e.
        /// </summary>
        /// <returns></returns>
        private bool DeleteObject_CanExecute()
        {
            // Can execute when the first selected entity on the preview surface is not null, which
            // an empty selection does not give.
            if (TemplatePreviewEditor.EditorSurface.GetSelectedEntities().FirstOrDefault() != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes the object execute.
        /// </summary>
        protected void DeleteObject_Execute()
        {
            // Only the first selected entity is used; GetSameNamedEntityBases then supplies the
            // entities whose mappings and content are cleared below.
            var selectedEntity = TemplatePreviewEditor.EditorSurface.GetSelectedEntities().FirstOrDefault();
            var entityBases = GetSameNamedEntityBases(selectedEntity);
            // With multiple templates and an override list, each template keeps its own mappings,
            // so the field is unmapped in every override model instead of in the shared Mappings.
            if (UseSelectedTemplatesOverrideList && UseMultipleTemplates)
            {
                foreach (var entityBase in entityBases)
                {
                    if (entityBase is RichTextEntity textEntity)
                    {
                        foreach (var model in TemplateOverrideModels)
                        {
                            // The Select assigns null to DataColumn as a side effect, and ToList
                            // forces that to run, because a lazy LINQ query left unenumerated
                            // would clear nothing.
                            var filteredOutModels = model.Mappings
                                .Where(m => m.TemplateFieldName == textEntity.Name).Select(m => m.DataColumn = null)
                                .ToList();
                            // Each model's field map result is regenerated after its matching
                            // mappings are cleared, so every model's result reflects the removal.
                            GenerateFieldMapResult(model.Mappings);
                        }

                        textEntity.Value.Text = string.Empty;
                    }
                    else if (entityBase is BarcodeEntity barcodeEntity)
                    {
                        foreach (var model in TemplateOverrideModels)
                        {
                            var filteredOutModels = model.Mappings
                                .Where(m => m.TemplateFieldName == barcodeEntity.Name).Select(m => m.DataColumn = null)
                                .ToList();
                            GenerateFieldMapResult(model.Mappings);
                        }

                        // A barcode is not emptied; it gets back the cached template value stored
                        // under its trimmed name.
                        barcodeEntity.Value = CachedBarcodeTemplates.FirstOrDefault(e => e.Key == barcodeEntity.Name.Trim()).Value;

                        if (barcodeEntity.HasHumanReadableEntities())
                        {
                            // Human-readable text attached to the barcode is refreshed so it
                            // matches the restored value.
                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
                        }
                    }
                    else if (entityBase is ImageEntity imageEntity)
                    {
                        foreach (var model in TemplateOverrideModels)
                        {
                            var filteredOutModels = model.Mappings
                                .Where(m => m.TemplateFieldName == imageEntity.Name).Select(m => m.DataColumn = null)
                                .ToList();
                            GenerateFieldMapResult(model.Mappings);
                        }

                        imageEntity.Clear();
                    }
                }

                // The combined override field map is rebuilt once, after all models have been
                // updated.
                TempTemplateOverrideFieldMaps = GenerateTemplateOverrideFieldMapResult();
            }
            else
            {
                foreach (var entityBase in entityBases)
                {
                    if (entityBase is RichTextEntity textEntity)
                    {
                        // Same clear-by-side-effect as above, applied to the single shared
                        // Mappings collection; ToList again forces the assignments to run.
                        var filteredOutMappings = Mappings
                            .Where(m => m.TemplateFieldName == textEntity.Name).Select(m => m.DataColumn = null)
                            .ToList();
                        textEntity.Value.Text = string.Empty;
                    }
                    else if (entityBase is BarcodeEntity barcodeEntity)
                    {
                        var filteredOutMappings = Mappings
                            .Where(m => m.TemplateFieldName == barcodeEntity.Name).Select(m => m.DataColumn = null)
                            .ToList();
                        barcodeEntity.Value = CachedBarcodeTemplates.FirstOrDefault(e => e.Key == barcodeEntity.Name.Trim()).Value;

                        if (barcodeEntity.HasHumanReadableEntities())
                        {
                            BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(barcodeEntity);
                        }
                    }
                    else if (entityBase is ImageEntity imageEntity)
                    {
                        var filteredOutMappings = Mappings
                            .Where(m => m.TemplateFieldName == imageEntity.Name).Select(m => m.DataColumn = null)
                            .ToList();
                        imageEntity.Clear();
                    }
                }

                // In this branch one field map result is regenerated for the shared mappings after
                // all entities are processed.
                GenerateFieldMapResult();
            }

            // After the mappings change, the column image is refreshed, the edited labels are
            // written back to the UDF, and the view is redrawn.
            UpdateColumnImage();
            TemplatePreviewEditor.EditorSurface.UpdateLabelsToUdf();
            TemplatePreviewEditor.EditorSurface.RefreshView();
        }

        #endregion Delete command

        #region IDragSourceController

        /// <summary>
        /// Determines whether this instance [can start drag] the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        public bool CanStartDrag(object source)
        {
            // A drag can start only while a column is selected, since that column is what
            // StartDragDrop packs into the drag data.
            return SelectedColumn != null;
        }

        /// <summary>
        /// Packs the current Scheme, the selected column and an identifier into an
        /// ImportDataObject. The identifier depends on DataElementType: one fixed GUID for rich
        /// text, one for barcode, and a third for every other type. The effect offered is Move.
        /// </summary>
        public void StartDragDrop(object source, out IDataObject data, out DragDropEffects effect)
        {
            var column = SelectedColumn;
            var scheme = Scheme;
            string dataScheme;
            if (DataElementType == DataElementTypeEnum.RichTextBox)
            {
                dataScheme = "006A4243-C44E-47D3-86E4-690ADD99A87E";
            }
            else if (DataElementType ==DataElementTypeEnum.Barcode)
            {
               dataScheme = "CFBE4EB0-037B-11DE-8C30-0800200C9A66"; 
            }
            else
            {
                dataScheme = "9CA4BBBE-7CF5-441B-984D-BF378F122262";
            }

            var importDataObject = new ImportDataObject(scheme, column,new Guid(  dataScheme));

            // Custom cursors are built only when a preview visual exists; otherwise both fields
            // keep their current value and GiveFeedback leaves the cursors alone while they are
            // null.
            if (DragDropPreviewVisual != null)
            {
                _linkCursor = CursorHelper.CreateCursor(DragDropPreviewVisual, DragDropEffects.Link);
                _noneCursor = CursorHelper.CreateCursor(DragDropPreviewVisual, DragDropEffects.None);
            }

            data = new DataObject(importDataObject);
            effect = DragDropEffects.Move;
        }

        public void QueryContinueDrag(object source, QueryContinueDragEventArgs args)
        {
            // Cursor handles are released once the drag ends by drop or cancel; setting the fields
            // to null stops GiveFeedback from reusing disposed cursors.
            if (args.Action == DragAction.Drop || args.Action == DragAction.Cancel)
            {
                if (_linkCursor != null)
                {
                    _linkCursor.Dispose();
                    _linkCursor = null;
                }

                if (_noneCursor != null)
                {
                    _noneCursor.Dispose();
                    _noneCursor = null;
                }
            }
        }

        public void GiveFeedback(object source, GiveFeedbackEventArgs args)
        {
            // An effect of exactly None shows the none cursor. The Link check below cannot also
            // match then, so at most one custom cursor is set per call.
            if (args.Effects == DragDropEffects.None && _noneCursor != null)
            {
                args.UseDefaultCursors = false;
                Mouse.SetCursor(_noneCursor);
            }

            // HasFlag also matches combined effects that include Link, such as Link together with
            // Move.
            if (args.Effects.HasFlag(DragDropEffects.Link) && _linkCursor != null)
            {
                args.UseDefaultCursors = false;
                Mouse.SetCursor(_linkCursor);
            }

            // The event is marked handled for every effect; when neither custom cursor applies,
            // UseDefaultCursors is left as it was.
            args.Handled = true;
        }

        #endregion IDragSourceController

        /// <summary>
        /// Resets and releases the scheme, the data sources and the preview state. It also removes
        /// the two collection-changed handlers, so those collections no longer hold a reference to
        /// this view model through them.
        /// </summary>
        public void Dispose()
        {
            if (Scheme != null)
            {
                Scheme.ResetAll();
                SelectedTable = null;
                Scheme = null;
            }

            _spreadsheetDataSourceViewModel = null;
            AvailableColumns = null;
            DataColumns.Clear();
            DragDropPreviewVisual = null;

            // Stops the data preview from observing the scheme, which has just been reset and set
            // to null above.
            DataPreviewVisualState.Reset();

            _mappings.CollectionChanged -= Mappings_CollectionChanged;
            _templateOverrideViewModels.CollectionChanged -= TemplateOverrideViewModels_CollectionChanged;

            if (DataPreview != null)
            {
                DataPreview.StopObserveScheme();
            }
        }

        #region Verify Command Triggers

        #region Sample File

        /// <summary>
        /// Validates the custom delimiter.
        /// </summary>
        /// <param name="delimiter">The delimiter.</param>
        public static ValidationResult ValidateCustomDelimiter(string delimiter)
        {
            // Only null or empty fails, so a whitespace delimiter such as a single space passes.
            return !string.IsNullOrEmpty(delimiter)
                ? ValidationResult.Success
                : new ValidationResult(Resources.InputSettings_CustomDelimiter_EmptyDelimiter);
        }

        #endregion Sample File

        #region Template File

        /// <summary>
        /// Validates the input file path.
        /// </summary>
        public static ValidationResult ValidateFilePath(string filePath)
        {
            // Null, empty or whitespace-only paths fail with the empty-path message before any
            // file-system check is made.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return new ValidationResult(Resources.EditMappingsValidationEmptyFilePathText);
            }

            if (!File.Exists(filePath))
            {
                return new ValidationResult(Resources.EditMappingsValidationFileDoesNotExitsText);
            }

            return ValidationResult.Success;
        }

        #endregion Template File

        #region Mappings

        /// <summary>
        /// Validates the mappings.
        /// </summary>
        /// <param name="mappings">The input mappings.</param>
        public static ValidationResult ValidateMappings(ICollection<MappedPairViewModel> mappings)
        {
            // An empty collection means the template had no mappable fields, which gets its own
            // message, separate from fields that exist but are unmapped.
            if (mappings.Count == 0)
            {
                return new ValidationResult(
                    Resources.EditMappingsValidationNoMappableTemplateFieldsText);
            }

            // At least one mapping must have a column whose Index is above zero. For example,
            // mappings whose only assigned column has Index 0 fail with the not-mapped message.
            if (mappings.Any(p => p.DataColumn != null && p.DataColumn.Index > 0) == false)
            {
                return new ValidationResult(
                    Resources.EditMappingsValidationNoTemplateFieldsMappedToColumnText);
            }

            return ValidationResult.Success;
        }

        #endregion Mappings

        #endregion Verify Command Triggers

        #region Commands

        private DelegateCommand<IModalDialogContent> CreateSaveChangesCommand()
        {
            // Save uses CanSaveChanges as its guard, while the discard command below has no
            // can-execute check.
            return new DelegateCommand<IModalDialogContent>(OnSaveChanges, CanSaveChanges);
        }

        private static DelegateCommand<IModalDialogContent> CreateDiscardChangesCommand()
        {
            return new DelegateCommand<IModalDialogContent>(OnDiscardChanges);
        }

        private DelegateCommand CreateBrowseForSampleFileCommand()
        {
            return new DelegateCommand(OnBrowseForSampleFile);
        }

        private DelegateCommand CreateBrowseForTemplateFileCommand()
        {
            return new DelegateCommand(OnBrowseForTemplateFile);
        }

        private DelegateCommand CreateAddTemplateFileToOverrideListCommand()
        {
            return new DelegateCommand(AddTemplateFileToOverrideList);
        }

        private DelegateCommand CreateRefreshSelectedFileCommand()
        {
            return new DelegateCommand(RefreshSelectedFile);
        }

        private DelegateCommand CreateDeleteSampleFileCommand()
        {
            return new DelegateCommand(DeleteSampleFile);
        }

        private DelegateCommand CreateDeleteTemplateFileCommand()
        {
            return new DelegateCommand(DeleteTemplateFile);
        }

        private DelegateCommand<IModalDialogContent> CreateReadSampleFileCommand()
        {
            // Reading the sample is guarded by IsValidSampleFilePath, so callers that change the
            // path must raise CanExecuteChanged, as OnEPlanCategoryChanged does.
            return new DelegateCommand<IModalDialogContent>(OnReadSampleFile, IsValidSampleFilePath);
        }

        private DelegateCommand<IModalDialogContent> CreateReadTemplateFileCommand()
        {
            // Reading the template is guarded by IsValidTemplateFilePath in the same way.
            return new DelegateCommand<IModalDialogContent>(OnReadTemplateFile, IsValidTemplateFilePath);
        }

        private DelegateCommand CreateMapAllFieldsCommand()
        {
            return new DelegateCommand(MapAllFields);
        }

        private DelegateCommand CreateClearAllMappedFieldsCommand()
        {
            return new DelegateCommand(ClearAllMappedFields);
        }

        /// <summary>
        /// Called when [delimiter selection changed].
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnDelimiterSelectionChanged(object obj)
        {
            // Re-applies the delimiter currently held in SelectedDelimiter to the data.
            DelimiterSelectionForData(SelectedDelimiter);
        }
        #endregion Commands
    }
}
