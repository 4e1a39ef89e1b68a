/*
 * Builds an editor state object from the preview surface, and from the shape data is dropped on,
 * then runs the design through the preview manipulator. The result is pushed back into the label
 * file, the preview surface and, when an override list is in use, the selected template override.
 * Combined-field data schemes are refreshed and labels are synced to the UDF design around each
 * manipulation, and an undo entry is recorded last. Helpers seed column formats either from an
 * existing entity or from default font, rich text, entity and barcode properties. Other helpers
 * check template headers for design-only printers and reload template override designs from disk
 * so the selected override can be remapped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TORVOVO.Common.Components;
using TORVOVO.Common.Constants;
using TORVOVO.Core.DataModeling.Base;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Properties;
using TORVOVO.MEF.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Controls;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using TemplateShapes;
using TextOnCurve;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using SolriVia.DataMapping;
using SolriVia.Extensions;
using TORVOVO.Core.Services;
using RailTieShapes;
using Shapes;
using TORVOVO.Core;
using TORVOVO.DataPipeline.App.Data;

namespace TORVOVO.DataPipeline.App.DataMapping
{
    public partial class EditMappingsViewModel : ViewModel, IDragSourceController
    {
        /// <summary>
        /// Updates the editor state dto with the data of the shape the data is dropped on.
        /// </summary>
        /// <returns>false if the shape cannot receive the dropped data.</returns>
        private bool UpdateEditorStateDtoWithShape(ShapeBase shape, DragEventArgs dragEventArgs, ref EditorStateDto currentEditorState)
        {
            // Any exception below is wrapped with context and rethrown, so callers see one message
            // for every failure while the cause is kept as the inner exception.
            try
            {
                // A null shape is not an error: the state is left untouched and the method still
                // returns true.
                if (shape != null)
                {
                    // Decorators are removed before any check, so they are cleared even when the
                    // drop is refused.
                    shape.DeleteDecorators();
                    var canDropOnShape = true;
                    if (shape is RichTextShape)
                    {
                        // Date/time rich text is refused along with rich text whose data binding
                        // is off, and a non-printable rich text shape returns false at once.
                        var isDateTimeObject = shape.IsDateTimeObject(TemplatePreviewEditor.EditorSurface.LabelDesign);
                        canDropOnShape = shape.CanDataBind && !isDateTimeObject;
                        if (!shape.CanPrint)
                        {
                            return false;
                        }
                    }
                    else if (shape is StackedTextShape stackedTextShape)
                    {
                        // The line number comes from the drop point first. The hit test then
                        // narrows the stacked shape to the child under the pointer, and if the hit
                        // is still a stacked shape, the child for that line is used; for example,
                        // a drop on the second line picks that line's text shape.
                        currentEditorState.LineNumber = stackedTextShape.GetLineNumberByLocation(dragEventArgs.GetPosition(stackedTextShape));
                        shape = (ShapeBase)stackedTextShape.HitTestInShape(dragEventArgs.GetPosition(stackedTextShape));
                        if (shape is StackedTextShape hitStackedTextShape)
                        {
                            shape = hitStackedTextShape.GetTextShape(currentEditorState.LineNumber);
                        }
                        currentEditorState.SelectedEntityIds = new List<Guid> {shape.LabelEntity.ID};
                    }
                    else if (shape is BarcodeShape)
                    {
                        // A barcode must be unlocked, printable, bindable and selectable. Shape
                        // types with no branch here keep canDropOnShape true.
                        canDropOnShape = !shape.IsLocked && shape.CanPrint && shape.CanDataBind && shape.CanSelect;
                    }

                    if (!canDropOnShape)
                    {
                        return false;
                    }

                    // Template text shapes that carry a pick list refuse drops, even when every
                    // earlier check passed.
                    if (shape is TemplateTextShape templateTextShape && templateTextShape.HasPickList)
                    {
                        return false;
                    }

                    currentEditorState.IsDroppingOnEntity = true;
                    currentEditorState.SelectedEntityIds = new List<Guid> {shape.LabelEntity.ID};
                    // The region index is the region's position in its owning design's region
                    // list; IndexOf gives -1 if the region is not in that list.
                    currentEditorState.SelectedRegionIndex = shape.Region.OwnerDesign.Regions.ToList().IndexOf(shape.Region);
                    // Only the shape's own label surface is targeted, as a one-item list.
                    currentEditorState.LabelSurfaceNumbers = new List<int> {shape.OwnerLabelNumber};
                }
            }
            catch (Exception ex)
            {
                throw new Exception("While updating label editor state data transfer object with shape data, exception", ex);
            }

            return true;
        }

        private void AddAppSpecificInfoKeysToEditorState(EditorStateDto editorStateDto)
        {
            // Two optional keys are set for the manipulator: the zone-layout flag when the part
            // info reports the zone name prefix, and the alternate color type when the surface
            // uses it. CheckDesignEntitiesForUnsupportedGraphics returns early unless the
            // ColorType key is present.
            if (editorStateDto.EditorPartInfo.HasTreetopZoneNamePrefix())
            {
                editorStateDto.ApplicationSpecificInfo.Add("LayoutAcrossStandardPartZones", true);
            }

            if (TemplatePreviewEditor.EditorSurface.SelectionProperties.LabelProperties.ColorType == ColorType.Alternate)
            {
                editorStateDto.ApplicationSpecificInfo.Add("ColorType", ColorType.Alternate);
            }
        }

        /// <summary>
        /// Initialize editor state dto object. Ctor parameters can be used to customize dto instance.
        /// </summary>
        /// <returns></returns>
        private EditorStateDto InitializeEditorStateDto()
        {

            // Seeds the dto from the preview surface. Callers then fill in selection, barcode
            // types and app-specific keys before handing it to ManipulateDesignInPreview.
            return new EditorStateDto
            {
                MaximumLabelsSupported = TemplatePreviewEditor.EditorSurface.MaximumSupportedLabels,
                IsLineMode = TemplatePreviewEditor.EditorSurface.IsLineMode,
                CurrentEditorProperties = TemplatePreviewEditor.EditorSurface.DefaultProperties,
                EditorPartInfo = TemplatePreviewEditor.EditorSurface.PartInfo,
                IsConsumingTemplate = true//Data Pipeline is also processing template(s), meaning that it will consume the template(s) that will be created here,
            };
        }


        private void OnEndManipulateDesign(object sender, EventArgs e)
        {
            // The null-conditional with ?? false skips the combined-field refresh when the surface
            // is missing or reports no combined fields.
            if (TemplatePreviewEditor.EditorSurface?.LabelContainsCombinedFields() ?? false)
            {
                //Combined fields need to always have the updated design
                foreach (var combinedFieldDataScheme in TemplatePreviewEditor.EditorSurface.LabelDesign.GetDataSchemes(x => x.DataAdapter is PrintEngine.UDF.Databinding.CombinedFields.MultiSchemeAdapter).ToList())
                {
                    (combinedFieldDataScheme.DataAdapter as PrintEngine.UDF.Databinding.CombinedFields.MultiSchemeAdapter)
                        .RefreshCombinedFieldsData();
                    // Each combined-field scheme has its adapter data refreshed first and then its
                    // design data recomputed against the current design. The scheme list is
                    // materialized with ToList before the loop.
                    combinedFieldDataScheme.RefreshDesignData(TemplatePreviewEditor.EditorSurface.LabelDesign);
                }
                // After all schemes are refreshed, the surface reapplies combined fields from the
                // applied source data.
                TemplatePreviewEditor.EditorSurface.RefreshCombinedFieldsWhenSourceDataIsApplied();
            }

            // Labels are synced to the UDF design whether or not combined fields were present.
            TemplatePreviewEditor.EditorSurface.UpdateLabelsToUdf();
        }

        /// <summary>
        /// saves changes to the dropped shapes with label editor.
        /// </summary>
        private void OnBeginManipulateDesign(object sender, System.EventArgs e)
        {
            // Builds state for a manipulation started from the current selection rather than from
            // a drop, passing an empty array of supported barcode types.
            var currentEditorState = InitializeEditorStateDto();
            currentEditorState.SupportedBarcodeTypes = new BarcodeType[0];
            // Only the first selected entity is used. With nothing selected, the dto keeps its
            // initial IsDroppingOnEntity and selection values.
            var selectedEntity = TemplatePreviewEditor.EditorSurface.GetSelectedEntities().FirstOrDefault();
            if (selectedEntity != null)
            {
                currentEditorState.IsDroppingOnEntity = true;
                currentEditorState.SelectedEntityIds = new List<Guid> {selectedEntity.ID};
                currentEditorState.SelectedRegionIndex = LabelFile.UDFDesign.Regions.IndexOf(selectedEntity.ParentRegion);
                // First throws if the surface reports no selected label surface numbers while an
                // entity is selected.
                currentEditorState.LabelSurfaceNumbers = new List<int> {TemplatePreviewEditor.EditorSurface.SelectedLabelSurfaceNumbers.First()};
                if (selectedEntity is RichTextEntity richTextEntity)
                {
                    // For rich text, the entity's own line number is carried so the manipulator
                    // targets that line.
                    currentEditorState.LineNumber  = richTextEntity.LineNumber;
                }
            }

            AddAppSpecificInfoKeysToEditorState(currentEditorState);

            
            // ManipulateDesignInPreview returns the new design plus an undo history. The history's
            // NewDataScheme feeds the graphics check, and the history itself is recorded as an
            // undo item at the end.
            var newDesign = ManipulateDesignInPreview(LabelFile.UDFDesign, currentEditorState, null, out var history);
            //This condition is added to avoid unncessary check in case of the line mode
            if(!TemplatePreviewEditor.EditorSurface.IsLineMode)
            {
                // The unsupported-graphics check runs only when the surface is not in line mode.
                CheckDesignEntitiesForUnsupportedGraphics(newDesign, history.NewDataScheme, currentEditorState);
            }
            
            //This condition is added specifically for the Edit Mappings.
            //It is to synchronize the labelFiles between the main design file and the Selected
            //TemplateOverrideModel so that the layouts will always be the same.
            if (UseSelectedTemplatesOverrideList && SelectedTemplateOverrideModel != null)
            {
                // The selected override receives the same design object as the main label file.
                SelectedTemplateOverrideModel.LabelFile.UDFDesign = newDesign;
            }

            // The label file and the preview surface are given the same new design object.
            LabelFile.UDFDesign = newDesign;

            TemplatePreviewEditor.EditorSurface.LabelDesign = newDesign;

            // Labels are synced only when the dto allows it; the combined-field refresh below runs
            // either way.
            if (currentEditorState.CanUpdateLabelsToUdf)
            {
                TemplatePreviewEditor.EditorSurface.UpdateLabelsToUdf();
            }

            TemplatePreviewEditor.EditorSurface.RefreshCombinedFieldsWhenSourceDataIsApplied();
            
            // The undo entry is added last, after the design has been applied everywhere.
            AddHistoryItemFromExtension(history);
        }

        /// <summary>
        /// Applies a design in the same order as the end of OnBeginManipulateDesign, but it always
        /// syncs labels and does not touch the template override. Failures are rethrown wrapped
        /// with context.
        /// </summary>
        private void UpdateLabelEditorWithNewDesign(Design design, UndoHistoryDto history)
        {
            try
            {
                LabelFile.UDFDesign = design;

                TemplatePreviewEditor.EditorSurface.LabelDesign = design;

                TemplatePreviewEditor.EditorSurface.UpdateLabelsToUdf();

                TemplatePreviewEditor.EditorSurface.RefreshCombinedFieldsWhenSourceDataIsApplied();
            }
            catch (Exception ex)
            {
                throw new Exception("While updating label editor with new design, exception", ex);
            }
        }

        private static bool IsLayoutAcrossTerminalStripZones(EditorStateDto dto)
        {
            bool value = false;
            // Returns true only when the key exists and holds a boxed bool equal to true. A
            // missing key or a value of another type gives false.
            if (dto.ApplicationSpecificInfo.TryGetValue("LayoutAcrossTerminalStripZones", out var layoutAcrossTerminalStripZones)
                && layoutAcrossTerminalStripZones is bool)
            {
                value = (bool)layoutAcrossTerminalStripZones;
            }

            return value;
        }

        /// <summary>
        /// Checks the graphics in the design entities for entities such as
        /// PolyPolyLineEntity and image entities to create a warning for the user.
        /// </summary>
        /// <param name="design">Design whose entities are to be checked.</param>
        /// <param name="udfDataScheme">Scheme of the design.</param>
        /// <param name="editorStateDto"></param>
        private static void CheckDesignEntitiesForUnsupportedGraphics(Design design, UdfDataScheme udfDataScheme, EditorStateDto editorStateDto)
        {
            
            // The check runs only for alternate color designs. The ColorType key must exist and
            // equal Alternate, the design and scheme must be non-null, and an AlternateColorSetId
            // must be present and parse as a Guid; if any condition fails, the method returns
            // without a warning.
            if (!editorStateDto.ApplicationSpecificInfo.ContainsKey("ColorType"))
            {
                return;
            }
            if (design == null || udfDataScheme == null)
            {
                return;
            }

            if ((ColorType) editorStateDto.ApplicationSpecificInfo["ColorType"] != ColorType.Alternate || !editorStateDto.ApplicationSpecificInfo.ContainsKey("AlternateColorSetId"))
            {
                return;
            }
            string alternateColorSetIdString = (string)editorStateDto.ApplicationSpecificInfo["AlternateColorSetId"];
            Guid alternateColorGuid = Guid.Empty;
            if (Guid.TryParse(alternateColorSetIdString, out alternateColorGuid) == false)
            {
                return;
            }

            var doesDesignHaveUnsupportedEntity = false;

           
          
           AlternateColorHelper.GetAlternateColorSetById(alternateColorGuid).GetAllDisplayColors().ToList();
            var designEntites = new List<EntityBase>();
            // Collects the entities bound to the given scheme from every region, then keeps only
            // images, groups and poly-polylines for the color check.
            foreach (var region in design.Regions)
            {
                designEntites.AddRange(region.GetDataAllBoundEntites(udfDataScheme.SchemeId));
            }
            var listOfDesignEntites = designEntites.Where(e => e is ImageEntity || e is GroupEntity || e is PolyPolyLineEntity).ToList();

            if (listOfDesignEntites.Any())
            {
                foreach (var item in listOfDesignEntites)
                {
                    
                    var fileExtension = item is ImageEntity 
                       ? Path.GetExtension(((ImageEntity)item).FilePath)
                       : string.Empty;
                    // The loop stops at the first entity whose colors fall outside the alternate
                    // color set, so at most one warning is shown however many entities fail.
                    if (AlternateColorHelper.EntityContainsUnsupportedColors(item.ParentRegion, item, null, alternateColorGuid, false))
                        {
                            doesDesignHaveUnsupportedEntity = true;
                            break;
                        }
                    
                }
            }

            if (doesDesignHaveUnsupportedEntity)
            {
                // A single warning dialog with an OK button is shown through the user interaction
                // service.
                var message = new MessageViewModel(
                TORVOVO.Common.Components.Properties.Resources.ColorMismatchWarningMultiple_Message,
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
                BWServiceLocator.Current.GetUserInteractionService().Show(message, TORVOVO.Common.Components.Properties.Resources.ColorMismatchWarning_Title);
            }
        }

        private static void InitColumnFormat(ColumnFormat columnFormat, EntityBase entity)
        {
            // Copies the entity's type, properties, template object id, bounds (position plus
            // width and height) and rotation anchor into the column format.
            columnFormat.EntityTypeId = entity.TypeId;
            columnFormat.DefaultProperties = new PropertiesStorage();
            columnFormat.DefaultProperties.LoadFrom(entity);
            columnFormat.TemplateObjectId = entity.TemplateObjectId;
            columnFormat.EntityBounds = new Rect(entity.Position, new Size(entity.Width, entity.Height));
            columnFormat.RotationAnchor = entity.RotationAnchor;
            // Zone id and line number are copied only for rich text inside a zone container; for
            // other entities those fields are left as they were.
            if (entity is RichTextEntity richText && richText.Parent is ZoneContainerEntity zone)
            {
                columnFormat.ZoneId = zone.ZoneId;
                columnFormat.LineNumber = richText.LineNumber;
            }
        }

        private static void InitColumnNewFormat(ColumnFormat newFormat,
            DefaultProperties defaultProperies)
        {
            // With null defaults the method returns before touching newFormat, so newFormat's
            // existing DefaultProperties stay in place.
            var propertiesStorage = new PropertiesStorage();
            if (defaultProperies == null)
            {
               return;
            }

            // Single throws unless the fresh storage holds exactly one holder of each type looked
            // up here: font, rich text, entity and barcode.
            var defaultFontProperties = propertiesStorage.PropertyHolders.OfType<FontProperties>().Single();
            var fontProperties = defaultProperies.FontProperties;
            
            // Font settings are copied one at a time from the defaults into the new storage's font
            // holder.
            defaultFontProperties.FontSize = fontProperties.FontSize;
            defaultFontProperties.FontFamily = fontProperties.FontFamily;
            defaultFontProperties.Bold = fontProperties.Bold;
            defaultFontProperties.Italic = fontProperties.Italic;
            defaultFontProperties.Underline = fontProperties.Underline;
            defaultFontProperties.Color = fontProperties.Color;

            var defaultRichTextProperties = propertiesStorage.PropertyHolders.OfType<RichTextProperties>().Single();
            var richTextProperties = defaultProperies.RichTextProperties;

            defaultRichTextProperties.Underline6And9 = richTextProperties.Underline6And9;
            defaultRichTextProperties.HorizontalAlignment = richTextProperties.HorizontalAlignment;
            defaultRichTextProperties.LineSpacing = richTextProperties.LineSpacing;
            defaultRichTextProperties.ExpandCondensePercentage = richTextProperties.ExpandCondensePercentage;
            defaultRichTextProperties.AutoFit = richTextProperties.AutoFit;
            defaultRichTextProperties.TrimVerticalMargins = richTextProperties.TrimVerticalMargins;

            var defaultEntityProperties = propertiesStorage.PropertyHolders.OfType<LabelEntityProperties>().Single();
            var entityProperties = defaultProperies.LabelEntityProperties;

            defaultEntityProperties.BackColor = entityProperties.BackColor;
            defaultEntityProperties.ForeColor = entityProperties.ForeColor;
            defaultEntityProperties.BorderColor = entityProperties.BorderColor;

            var barcodeProperties = propertiesStorage.PropertyHolders.OfType<BarcodeProperties>().Single();
            var defaultBarcodeProperties = defaultProperies.BarcodeProperties;

            barcodeProperties.BarcodeType = defaultBarcodeProperties.BarcodeType;
            barcodeProperties.HumanReadableLocation = defaultBarcodeProperties.HumanReadableLocation;
            // Ratio, data matrix error correction, check digit algorithm and template are set to
            // fixed values here rather than taken from the defaults.
            barcodeProperties.Ratio = 2.0d;
            barcodeProperties.XYRatio = defaultBarcodeProperties.XYRatio;
            barcodeProperties.IsFitToFrame = defaultBarcodeProperties.IsFitToFrame;
            barcodeProperties.Density = defaultBarcodeProperties.Density;
            barcodeProperties.DmxErrorCorrection = DmxErrorCorrection.ECC200;
            barcodeProperties.CheckDigitAlgorithm = CheckDigitAlgorithm.None;
            barcodeProperties.Template = string.Empty;
            barcodeProperties.HumanReadableLocation = defaultBarcodeProperties.HumanReadableLocation;
            newFormat.DefaultProperties = propertiesStorage;
        }

        private static void InitColumnFormatLineMode(ColumnFormat columnFormat,
            DefaultProperties defaultProperies, int lineNumber)
        {
            // Line mode positions the column by line number only; the bounds are left as
            // InitColumnNewFormat set them.
            InitColumnNewFormat(columnFormat, defaultProperies);
            columnFormat.LineNumber = lineNumber;
        }

        private static void InitColumnFormatGraphicalMode(ColumnFormat columnFormat,
            DefaultProperties defaultProperies, Point position)
        {
            InitColumnNewFormat(columnFormat, defaultProperies);

            // Graphical mode places a 0.5 by 0.5 box with its corner at the given point.
            columnFormat.EntityBounds = new Rect(position.X, position.Y, 0.5, 0.5);
        }

        private bool IsDesignOnlyPrinter(string fileName)
        {
            
            // The file is opened before the try, so a missing or locked file throws to the caller.
            // Errors after opening are caught below.
            using (var templateStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    IUdfSerializer serializer = new UdfSerializer();
                    Dictionary<string, string> headerData;
                    try
                    {
                        // Only the header is read. A bad format becomes an ArgumentException,
                        // which the outer empty catch then absorbs, so the method returns false.
                        headerData = serializer.GetHeaderData(templateStream);
                    }
                    catch (InvalidFileFormatException ex)
                    {
                        throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, ex);
                    }

                    if (headerData.ContainsKey(HeaderKeyPrinterName))
                    {
                      
                        var printerName = headerData[HeaderKeyPrinterName];
                        // When the header's printer name is on the design-only list, a warning
                        // naming the printer is shown, an analytics event is tracked if that
                        // service exists, and true is returned.
                        if (_designOnlyPrinters.Contains(printerName))
                        {
                            string message = Resources.DesignOnlyPrinter_OpenTemplateFileWarningMessage;

                            var messageService = new MessageService(Resources.DataPipeline_Title);
                            if (messageService != null)
                            {
                                messageService.ShowWarning(null, string.Format(message, printerName));

                                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                                analyticsService?.TrackEvent("Data Pipeline. Design only file use attempt", "TRUE");
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // Reached when the header has no printer name, the printer is not design-only, or
            // reading the header failed.
            return false;
        }
        /// <summary>
        /// Runs the same check as the single-file overload on each file in turn. The first
        /// design-only file returns true, and a file whose header cannot be read is skipped.
        /// </summary>
        private bool IsDesignOnlyPrinter(string[] fileNames)
        {

            foreach (var fileName in fileNames)
            {
                // Each file is opened outside the try, so an open failure ends the whole loop with
                // an exception.
                using (var templateStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        IUdfSerializer serializer = new UdfSerializer();
                        Dictionary<string, string> headerData;
                        try
                        {
                            headerData = serializer.GetHeaderData(templateStream);
                        }
                        catch (InvalidFileFormatException ex)
                        {
                            throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, ex);
                        }

                        if (headerData.ContainsKey(HeaderKeyPrinterName))
                        {

                            var printerName = headerData[HeaderKeyPrinterName];
                            if (_designOnlyPrinters.Contains(printerName))
                            {
                                string message = Resources.DesignOnlyPrinter_OpenTemplateFileWarningMessage;

                                var messageService = new MessageService(Resources.DataPipeline_Title);
                                if (messageService != null)
                                {
                                    messageService.ShowWarning(null, string.Format(message, printerName));

                                    var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                                    analyticsService?.TrackEvent("Data Pipeline. Design only file use attempt", "TRUE");
                                    return true;
                                }
                            }
                        }
                        continue;
                    }
                    catch
                    {
                    }
                }
            }

            // False means no file in the array named a design-only printer; an empty array also
            // gives false.
            return false;
        }

        /// <summary>
        /// This function is used to set the actual labelDesignFile from the templateOverrideFilePath.
        /// Note that the templateOverridefilePath is only the FilePath and does not contain the design itself.
        /// </summary>
        /// <param name="viewModel"></param>
        private void SetActualLabelDesignFileForTemplateOverride(TemplateOverrideViewModel viewModel)
        {
            // A missing file leaves the model's design as it was.
            if (!File.Exists(viewModel.TemplateOverrideFilePath))
            {
                return;
            }
            using (Stream fs = File.OpenRead(viewModel.TemplateOverrideFilePath))
            {
                UdfSerializer serializer = new UdfSerializer();
                Dictionary<string, string> headerData;
                Design design;
                try
                {
                    // Only truncated or badly formatted files are turned into an
                    // ArgumentException; other deserialization errors propagate unchanged.
                    design = serializer.Deserialize(fs, out headerData);
                    
                }
                catch (Exception ex) when (ex is EndOfStreamException || ex is InvalidFileFormatException)
                {
                    throw new ArgumentException(Resources.ErrorMessageBadTemplateFile, ex);
                }

                // The model stores a clone made with Clone(true), not the deserialized object
                // itself.
                var tmpDesignFile = (Design)design.Clone(true);
                
                viewModel.LabelFile.UDFDesign = tmpDesignFile;
            }
        }

        private void MapAllFieldsForTemplateOverride()
        {
            //Below foreach loop is to get all the mapped fields in the the template override models
            //so that if there are any newly added fields in the Pipeline 1 then those fields 
            //will be added in the templateOverrideFile in the Pipeline2.
            foreach (var model in TemplateOverrideModels)
            {
                // Only the selected model is remapped; the other models in the list keep their
                // current mappings.
                if (model == SelectedTemplateOverrideModel)
                {
                    //in case external data source is not consumed before
                    if (model.LabelFile.UDFDesign == null)
                    {
                        // A model whose design was never loaded gets it from its override file
                        // before mappings are registered.
                        SetActualLabelDesignFileForTemplateOverride(model);
                    }
                    // Mappings are registered from the model first, then mapped fields are
                    // generated from its label file.
                    model.Mappings = RegisterMappings(model);
                    GenerateTemplateOverrideMappedFields(model.LabelFile);
                    if (string.Equals(model.TemplateOverrideFilePath, SelectedTemplateOverrideModel.TemplateOverrideFilePath))
                    {
                        SelectedTemplateOverrideModel = model;
                    }
                }
            }

            // The selected model's design is read again from its file, replacing whatever the loop
            // left, before field maps are built. A missing file keeps the current design.
            SetActualLabelDesignFileForTemplateOverride(SelectedTemplateOverrideModel);
            // The field map is built from the selected model's mappings, then the template
            // override field map. The sample template is filled using both, and the column image
            // is refreshed last.
            _TempFieldMap = GenerateFieldMapResult(SelectedTemplateOverrideModel.Mappings);
            TempTemplateOverrideFieldMaps = GenerateTemplateOverrideFieldMapResult();

            PopulateSampleFileTemplate(SelectedTemplateOverrideModel.LabelFile.UDFDesign, _TempFieldMap, SelectedTemplateOverrideModel.Mappings);
            UpdateColumnImage();

        }
    }
}
