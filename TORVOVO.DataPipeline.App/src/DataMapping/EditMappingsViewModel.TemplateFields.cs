/*
 * Loads a label template file into this view model, shows it in the template preview editor and
 * builds template-field mappings from its data-bound entities. LoadFieldNamesFromUdf deserializes
 * the file and updates counters. When the header carries PartInfo, it clones the design into a
 * preview, adjusts selectability and placeholder prompt text, and stores that preview on LabelFile
 * and any passed-in label file. RegisterMappings reads LabelFile.UDFDesign afterwards, so it sees
 * only what a successful load stored; its overload builds the mapping list for a template override
 * instead. DeclareControlVariables binds printer, copy-count and template control variables to
 * data columns by header name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Properties;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using TemplateShapes;
using log4net;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        #region public methods
        internal void LoadFieldNamesFromUdf(string filePath, bool clearMappings = true, LabelDesignFile passedInLabelFile = null)
        {
            // Clearing happens before the existence check, so a missing file with clearMappings
            // true still leaves all three mapping collections empty.
            if (clearMappings)
            {
                Mappings.Clear();
                IsColumnMapped.Clear();
                ControlVariableMappings.Clear();
            }
            
            // A missing file returns silently: no exception, no preview, and LabelFile keeps its
            // previous contents.
            if (!File.Exists(filePath)) { return; }

            using (var stream = File.OpenRead(filePath))
            {
                var deserializer = new UdfSerializer();
                Dictionary<string, string> headerData;
                Design design;
                UdfDataScheme[] dataSchemes;
                try
                {
                    // Only end-of-stream and invalid-format failures are rewrapped as
                    // ArgumentException with a user-facing message; any other exception from
                    // deserialization propagates unchanged.
                    design = deserializer.Deserialize(stream, out headerData);
                    // The predicate accepts every scheme; they are captured here so they can be
                    // added to the preview clone further down.
                    dataSchemes = design.GetDataSchemes(x => true).ToArray();
                }
                catch (Exception e) when (e is EndOfStreamException or InvalidFileFormatException) {
                    throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, e);
                }

                List<EntityBase> entities;
                if (string.Equals(Path.GetExtension(filePath), ".bwt", StringComparison.OrdinalIgnoreCase))
                {
                    entities = design.Regions
                        .SelectMany(r => r.LabelEntities.GetNonContainerEntities())
                        .Where(e => e is IDataBoundEntity && !string.IsNullOrWhiteSpace(e.Name) && e.CanPrint && e.CanSelect)
                        .ToList();
                }
                else
                {
                    entities = design.Regions
                        .SelectMany(r => r.LabelEntities.GetNonContainerEntities())
                        .Where(e => e is IDataBoundEntity && e.CanPrint && e.CanSelect)
                        .ToList();
                }

                // These three steps work on the loaded design before it is cloned, so the preview
                // clone is taken from the updated design.
                SendTemplateCombinedFieldsInfoToGA(design);
                ResetCounterIfCounterInTemplateXmlNotExists(design);
                UpdateCountersInTemplate(design);

                // Without a header or a PartInfo entry no preview is built, LabelFile is not
                // updated and IsTemplateLoaded is left as it was.
                if (headerData is { } && headerData.ContainsKey("PartInfo"))
                {
                    // Any exception in this block is logged and swallowed, so the method carries
                    // on instead of failing the load.
                    try
                    {
                        var labelPartInfo = LabelPartInfo.CreateFromBasicData(headerData["PartInfo"]);
                        TORVOVO.Compatibility.ManipulateDesign.VerifyAndGenerateEndOfLabelContentsGraphicsMode(design);
                        TORVOVO.Compatibility.ManipulateDesign.ManipulateDesignToModelAssumptions(design, headerData, labelPartInfo);

                        if (labelPartInfo is not null)
                        {
                            // The colour type is changed only when the header names a FileFormat
                            // found in LabelMarkFileFormats and the part uses the right-reading
                            // mirror calibration type; it is then switched to the plain mirror
                            // calibration type.
                            if (headerData.ContainsKey("FileFormat") && LabelMarkFileFormats.Contains(headerData["FileFormat"]) && labelPartInfo.ColorType == ColorType.RightReadingMirrorImageColorCalibrationWhite)
                            {
                                labelPartInfo.ColorType = ColorType.MirrorImageColorCalibrationWhite;
                            }

                            _labelPartNumbers.Add(labelPartInfo.Name);

                            // The scheme array read from the original design is added to this
                            // clone, so the displayed and stored preview design carries those data
                            // schemes.
                            var templatePreviewDesign = (Design)design.Clone(true);
                            foreach (var scheme in dataSchemes)
                            {
                                templatePreviewDesign.AddDataScheme(scheme);
                            }

                            TemplatePreviewEditor.EditorSurface.Display(templatePreviewDesign, labelPartInfo);

                            // The editor control is created only in two cases: override list and
                            // multiple templates are both on, and the selected override's path
                            // equals this file exactly (case-sensitive); or neither option is on.
                            // Any other combination skips creation.
                            if ((UseSelectedTemplatesOverrideList)
                                && UseMultipleTemplates && SelectedTemplateOverrideModel != null
                                && SelectedTemplateOverrideModel.TemplateOverrideFilePath == filePath)
                            {
                                CreateEditorControl();
                            }
                            else if (!UseSelectedTemplatesOverrideList && !UseMultipleTemplates)
                            {
                                CreateEditorControl();
                            }

                            // Only the .l6t extension, compared case-insensitively, sets this flag
                            // for EntitiesHandler.
                            var isL6T = string.Equals(Path.GetExtension(filePath), ".l6t", StringComparison.OrdinalIgnoreCase);
                            EntitiesHandler(templatePreviewDesign, isL6T);

                            // Both checks run on the preview clone, so their changes to
                            // selectability, resizing and prompt text affect what is displayed and
                            // what is later stored in LabelFile.
                            CheckStaticShapes(templatePreviewDesign);
                            CheckPlaceholderTexts(templatePreviewDesign);

                            // The surface is set up after the design is displayed, and the first
                            // label surface is selected so the following lines can style it.
                            TemplatePreviewEditor.EditorSurface.AllowResizeLabelOnAutoSize = false;
                            TemplatePreviewEditor.EditorSurface.IsLineMode = templatePreviewDesign.IsLineMode();
                            TemplatePreviewEditor.EditorSurface.SelectFirstLabelSurface();
                            var selectedLabelSurfaces = TemplatePreviewEditor.EditorSurface.SelectedLabelSurfaces;
                            selectedLabelSurfaces?.SelectMany(item => item.Labels).ToArray();
                            var selectedSurface = TemplatePreviewEditor.EditorSurface.SelectedLabelSurfaces.FirstOrDefault();
                            selectedSurface.Background = new SolidColorBrush(TemplateBackground);
                            selectedSurface.ShowLabelNumber = false;
                            selectedSurface.ShowSelectionRectangle = false;
                            selectedSurface.ShowLabelCopiesSpinControl = false;
                            selectedSurface.Margin = new Thickness(10.0, 10.0, 0.0, 0.0);

                            //Update the data in the label file to the one we want to save.
                            LabelFile.FilePath = filePath;
                            // LabelFile and the optional passed-in file receive the same preview
                            // design instance that the editor shows, so later edits through any of
                            // them act on one object.
                            LabelFile.UDFDesign = templatePreviewDesign;
                            LabelFile.PartInfo = labelPartInfo;

                            if (passedInLabelFile is not null)
                            {
                                passedInLabelFile.FilePath = filePath;
                                passedInLabelFile.UDFDesign = templatePreviewDesign;
                                passedInLabelFile.PartInfo = labelPartInfo;
                            }

                            // Labels are written back to the UDF before IsTemplateLoaded is
                            // raised, so listeners reacting to the notification see the synced
                            // design.
                            TemplatePreviewEditor.EditorSurface.UpdateLabelsToUdf();
                            IsTemplateLoaded = true;
                            OnPropertyChanged(() => IsTemplateLoaded);
                        }
                        else
                        {
                            // A null part info is logged; the preview and LabelFile stay untouched
                            // in that case.
                            _logger?.Error("Error creating label part info from Header Part Info, LabelPartInfo returned null");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error("Exception thrown when getting partInfo from header data", ex);
                    }

                }

                if (string.Equals(Path.GetExtension(filePath), ".bwt", StringComparison.OrdinalIgnoreCase))
                {
                    entities = entities.Where(e => e.IsPlaceholderOrHasPickList()).ToList();
                }
                else if (string.Equals(Path.GetExtension(filePath), ".l6t", StringComparison.OrdinalIgnoreCase))
                {
                    entities = entities.Where(e => e.IsPlaceholderOrHasPickList()).ToList();
                }

                var mirroredRichTextEntities = entities.OfType<RichTextEntity>()
                    .Where(e => e.HasMirrorLinkedEntitiesKey())
                    .ToList();
                var removedMirroredEntityIds = new List<Guid>();
                foreach (var richTextEntity in mirroredRichTextEntities)
                {
                    if (!removedMirroredEntityIds.Contains(richTextEntity.ID))
                    {
                        foreach (var mirroredEntityId in richTextEntity.GetMirrorLinkedEntityIds())
                        {
                            entities.Remove(entities.FirstOrDefault(x => x.ID == mirroredEntityId));
                            removedMirroredEntityIds.Add(mirroredEntityId);
                        }
                    }
                }

                foreach (var barcode in entities.OfType<BarcodeEntity>().ToList())
                {
                    if (barcode.HumanReadableEntities != null && barcode.HumanReadableEntities.Count > 0)
                    {
                        foreach (var humanReadableId in barcode.HumanReadableEntities)
                        {
                            var humanReadableEntity = entities.FirstOrDefault(x => x.ID == humanReadableId);
                            if (humanReadableEntity is not null)
                            {
                                entities.Remove(humanReadableEntity);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one mapping per distinct placeholder or pick-list field of the loaded design,
        /// keeping mappings already present together with their data columns; does nothing until a
        /// design has been stored on LabelFile.
        /// </summary>
        internal void RegisterMappings()
        {
            if (LabelFile.UDFDesign == null) { return; }

            var entities = LabelFile.UDFDesign.Regions
                .SelectMany(r => r.LabelEntities.GetNonContainerEntities())
                .Where(e => e is IDataBoundEntity && e.CanPrint && e.CanSelect)
                .ToList();

            // For .l6t templates every entity is renamed to its ID string, so field names are GUID
            // text and the blank-name filter is not needed; other templates are queried again,
            // keeping only entities with non-blank names.
            if (string.Equals(Path.GetExtension(LabelFile.FilePath), ".l6t", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var entity in entities)
                {
                    entity.Name = entity.ID.ToString();
                }
            }
            else
            {
                entities = LabelFile.UDFDesign.Regions
                    .SelectMany(r => r.LabelEntities.GetNonContainerEntities())
                    .Where(e => e is IDataBoundEntity && !string.IsNullOrWhiteSpace(e.Name) && e.CanPrint && e.CanSelect)
                    .ToList();
            }

            // Only placeholder entities or entities with a pick list become template fields.
            entities = entities.Where(e => e.IsPlaceholderOrHasPickList()).ToList();

            var mappings = entities.Select(e => new MappedPairViewModel { TemplateFieldName = e.Name });
            // Duplicates are dropped by exact, case-sensitive field name, keeping the first
            // occurrence; entities named A, B, A yield the mappings A and B.
            var seenMappings = new Dictionary<string, MappedPairViewModel>();
            var uniqueMappings = new List<MappedPairViewModel>();

            foreach (var mapping in mappings)
            {
                if (!seenMappings.ContainsKey(mapping.TemplateFieldName))
                {
                    seenMappings[mapping.TemplateFieldName] = mapping;
                    uniqueMappings.Add(mapping);
                }
            }

            // Names already in Mappings are skipped, so reloading keeps existing pairs and their
            // selected columns; with Mappings holding B and new names A, B only A is added.
            var existingFieldNames = new HashSet<string>(Mappings.Select(m => m.TemplateFieldName));
            
            foreach (var mapping in uniqueMappings)
            {
                var fieldName = mapping.TemplateFieldName;
                if (!existingFieldNames.Contains(fieldName))
                {
                    Mappings.Add(mapping);
                    existingFieldNames.Add(fieldName);
                }
            }
        }

        /// <summary>
        /// Builds an override's mapping list from its own label file, taking the data column from
        /// any existing mapping with the same name (ordinal, case-sensitive) and returning the
        /// override's Mappings collection.
        /// </summary>
        internal ObservableCollection<MappedPairViewModel> RegisterMappings(TemplateOverrideViewModel templateOverrideViewModel)
        {
            // Get all placeholder or select mapping entities.
            var entities = templateOverrideViewModel.LabelFile?.UDFDesign?.Regions?
                .SelectMany(r => r.LabelEntities.GetNonContainerEntities())
                .Where(e => e is IDataBoundEntity && !string.IsNullOrWhiteSpace(e.Name) && e.CanPrint && e.CanSelect)
                .Where(x => x.IsPlaceholderOrHasPickList());

            // Build Mappings from entities
            var mappedPairs = entities?.Select(e => new MappedPairViewModel { TemplateFieldName = e.Name }) ?? Enumerable.Empty<MappedPairViewModel>();

            // seenMappings keeps the first entity per field name; the HashSet result decides
            // whether the override's mappings are replaced.
            var seenMappings = new Dictionary<string, MappedPairViewModel>();
            var uniqueMappings = new HashSet<MappedPairViewModel>();
            var noChangeDetected = true;

            foreach (var mappedPairViewModel in mappedPairs)
            {
                if (!seenMappings.ContainsKey(mappedPairViewModel.TemplateFieldName))
                {
                    mappedPairViewModel.DataColumn = templateOverrideViewModel.Mappings?
                        .FirstOrDefault(x => string.Equals(x.TemplateFieldName, mappedPairViewModel.TemplateFieldName))?.DataColumn;
                    seenMappings[mappedPairViewModel.TemplateFieldName] = mappedPairViewModel;
                    // The flag stays true only while every HashSet.Add succeeds; one false result
                    // leaves it false for the rest of the loop.
                    noChangeDetected &= uniqueMappings.Add(mappedPairViewModel);
                }
            }

            // Mappings is cleared and refilled only when no add was rejected; otherwise the
            // existing collection is returned as it was.
            if (noChangeDetected)
            {
                templateOverrideViewModel.Mappings.Clear();
                templateOverrideViewModel.Mappings.AddRange(uniqueMappings);
            }

            return templateOverrideViewModel.Mappings;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Creates fresh control-variable mappings and auto-binds them to columns whose header
        /// equals the configured column names exactly.
        /// </summary>
        private void DeclareControlVariables()
        {
            _printerControlMapping = new MappedPairViewModel { TemplateFieldName = Resources.EditMappingsControlVariablePrinterName };
            _labelCountMapping = new MappedPairViewModel { TemplateFieldName = Resources.EditMappingsControlVariableLabelCopies };

            _templateControlMapping = new MappedPairViewModel { TemplateFieldName = Resources.EditMappingsControlVariableTemplate };

            ControlVariableMappings.Add(_printerControlMapping);
            ControlVariableMappings.Add(_labelCountMapping);
            // The template mapping is listed only when per-row template override is enabled,
            // though its DataColumn is still bound below when a header matches.
            if (_enableTemplateOverrideByRow)
            {
                ControlVariableMappings.Add(_templateControlMapping);
            }

            // The else-if chain binds one column to at most one variable, checked in printer,
            // copy-count, template order; if several columns share a matching header, the last one
            // wins.
            foreach (var column in DataColumns)
            {
                if (column.ColumnHeader == PrinterColumnName)
                {
                    _printerControlMapping.DataColumn = column;
                    PrinterSelectedColumn = column;
                }
                else if (column.ColumnHeader == LabelCountColumnName)
                {
                    _labelCountMapping.DataColumn = column;
                    LabelCopiesSelectedColumn = column;
                }
                else if (column.ColumnHeader == TemplateColumnName)
                {
                    _templateControlMapping.DataColumn = column;
                    TemplateOverrideSelectedColumn = column;
                }
            }
        }

        /// <summary>
        /// Drops template overrides whose files no longer exist and, if any were found, clears the
        /// current template path and name and tells the user once.
        /// </summary>
        private void RemoveMissingTemplateFiles()
        {
            // The list is materialized first so the removals at the end do not change
            // TemplateOverrideModels while it is being enumerated; File.Exists also returns false
            // for null or empty paths, so those entries are removed too.
            var missingFiles = TemplateOverrideModels.Where(x => !File.Exists(x.TemplateOverrideFilePath)).ToList();

            if (missingFiles.Any())
            {
                TemplateFilePath = string.Empty;
                TemplateFileName = string.Empty;

                var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
                var message = new MessageViewModel(Resources.ErrorTemplateFileMissing, MessageBoxButton.OK,
                    MessageBoxImage.Error, null);
                // The message box is queued on the current dispatcher rather than shown inline, so
                // it appears after the current work completes; one message covers any number of
                // missing files.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    userInteraction.Show(message, Resources.DataPipeline_Title);
                }));
            }

            foreach (var model in missingFiles)
            {
                TemplateOverrideModels.Remove(model);
            }
        }

        /// <summary>
        /// Restores entities that exist by name in the original collection but not in the region,
        /// adding each at index 0 of the region and of its first label contents.
        /// </summary>
        private void PopulateSampleFileVisualCleanUp(EntityCollection originalCollection, PrintEngine.UDF.Region region)
        {
            List<EntityBase> missingEntities = new List<EntityBase>();
            // Only a count difference triggers the name comparison: original A, B, C against
            // region A, C re-adds B, while equal counts skip the check even if names differ.
            if (originalCollection.Count != region.LabelEntities.Count)
            {
                missingEntities = originalCollection.Where(item => region.LabelEntities.Any(e => item.Name == e.Name) == false).ToList();
            }

            foreach (EntityBase entity in missingEntities)
            {
                region.AddLabelEntity(entity, 0);
                region.LabelContents[0].LabelEntities.Add(entity);
            }
        }

        /// <summary>
        /// Flattens container entities in all given regions and materializes the result as an
        /// array.
        /// </summary>
        private IEnumerable<EntityBase> GetEntities(IEnumerable<PrintEngine.UDF.Region> regions)
        {
            return regions.SelectMany(region => region.LabelEntities.GetNonContainerEntities()).ToArray();
        }

        /// <summary>
        /// Set can select entities to false if they are static shapes without placeholder or PickList Entries.
        /// </summary>
        /// <param name="templateDesign"></param>
        private void CheckStaticShapes(Design templateDesign)
        {
            var entities = new List<EntityBase>();
            // Both template regions and regular regions are scanned.
            entities.AddRange(GetEntities(templateDesign.TemplateRegions));
            entities.AddRange(GetEntities(templateDesign.Regions));

            foreach (var entity in entities)
            {
                var removeEntity = false;
                // Only entities with dynamic properties can be locked; others keep their current
                // CanSelect value, and this method never sets CanSelect to true.
                if (entity is EntityWithDynamicProperties entityWithDynamicProperties)
                {
                    // A property counts only when its boolean key exists and is true; a missing
                    // key is treated as false.
                    var isPlaceHolder = entityWithDynamicProperties.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder) &&
                                            entityWithDynamicProperties.GetBoolProperty(DynamicPropertyConstants.Placeholder);
                    var hasPicklist = entityWithDynamicProperties.ContainsBooleanPropertyKey("HAS_PICKLIST") &&
                                          entityWithDynamicProperties.GetBoolProperty("HAS_PICKLIST");
                    removeEntity = !isPlaceHolder && !hasPicklist;
                }

                if (removeEntity)
                {
                    entity.CanSelect = false;
                }

                // Images and groups lose resizing whether or not they are placeholders.
                if (entity is ImageEntity or GroupEntity)
                {
                    entity.CanResize = false;
                }
            }
        }

        /// <summary>
        /// Add promptText if not provided. Prompt text should never be and empty string.
        /// Placeholder text should never be mapped.
        /// </summary>
        /// <param name="templateDesign"></param>
        private void CheckPlaceholderTexts(Design templateDesign)
        {
            // Placeholder text entities are gathered from both template regions and regular
            // regions; the type filter runs after the placeholder test.
            var placeholderTextsEntities = new List<RichTextEntity>();
            // check for rich text entities
            placeholderTextsEntities.AddRange(GetEntities(templateDesign.TemplateRegions)
                .Where(richText => IsPlaceholderText(richText, templateDesign)).OfType<RichTextEntity>().ToArray());

            placeholderTextsEntities.AddRange(GetEntities(templateDesign.Regions)
                .Where(richText => IsPlaceholderText(richText, templateDesign)).OfType<RichTextEntity>().ToArray());

            if (placeholderTextsEntities.Any() == false)
            {
                return;
            }
            // update prompt text with first value from pick list in the placeholder.
            placeholderTextsEntities = placeholderTextsEntities
                .Where(textEntity => string.IsNullOrEmpty(textEntity.Value.Text)).ToList();

            foreach (var placeHolderEntity in placeholderTextsEntities)
            {
                // The shape wraps a clone of the entity, not the entity itself.
                var placeHolder = new TemplateTextShape(placeHolderEntity.Clone(), 0);

                // A pick-list default is used only when there is no prompt text; the pick list is
                // keyed by UI culture name, for example "en-US", and the first entry is taken,
                // with null replaced by an empty string.
                if (string.IsNullOrEmpty(placeHolder.PromptText) && placeHolder.HasPickList)
                {
                    var pickList = placeHolder.PickList;

                    if (pickList.ContainsKey(CultureInfo.CurrentUICulture.Name))
                    {
                        var selections = pickList[CultureInfo.CurrentUICulture.Name];
                        if (selections != null && selections.Any())
                        {
                            var pickListDefaultText = selections.First() ?? string.Empty;
                            placeHolder.PromptText = pickListDefaultText;
                        }
                    }
                }
                // Each placeholder is prepared for a template run and its text cleared even when
                // no pick-list default was applied.
                placeHolder.UpdateForTemplateRun();
                placeHolder.RichTextEntity.Value.Text = string.Empty;
                placeHolder.CloseEditing();
            }
        }

        /// <summary>
        /// Date-time entities are never treated as placeholder text; otherwise the boolean
        /// Placeholder property must exist and be true.
        /// </summary>
        private static bool IsPlaceholderText(EntityBase entity, Design templateDesign)
        {
            if(entity.IsDateTimeEntity(templateDesign))
            {
                return false;
            }

            return entity is EntityWithDynamicProperties entityWithDynamicProperties &&
                entityWithDynamicProperties.ContainsBooleanPropertyKey(DynamicPropertyConstants.Placeholder) &&
                entityWithDynamicProperties.GetBoolProperty(DynamicPropertyConstants.Placeholder);
        }
        #endregion private methods
    }
}
