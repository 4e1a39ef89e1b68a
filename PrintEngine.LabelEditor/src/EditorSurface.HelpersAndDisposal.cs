/*
 * Holds the editor surface's helper logic for spreading a property change from one edited shape to
 * its related entities. AreEntitiesRelated decides which entities count as linked.
 * UpdateBoundAndLinkedEntityProperties gives each related entity its own copy of the new
 * properties and keeps zone vertical alignment, positions, barcode sizes, autofit text and empty
 * line-mode lines consistent. It then records a single undo item and refreshes wiremarks or
 * shapes. Other helpers turn PartInfo media measurements into dot-based rectangles, build the
 * selected-label snapshot handed to SelectionProperties, and, in Dispose, detach every event
 * handler and release the edit box, the measure etalon and the label surfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The surface that displays the labels and can have labels added
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region 私有方法 - Private Methods

        /// <summary>
        /// Runs its tests in a fixed order, and the first one that applies decides the answer:
        /// mirror-linked ids, then copy-across-zones id, then copied-object id, then data binding.
        /// For data binding, both entities must share a scheme id and a data column. With
        /// isIncludeUnique false, an entity flagged IsUnique on either side never matches through
        /// binding. Example: two non-unique entities bound to the same scheme and the column "Name"
        /// return true, but if one of them is unique and isIncludeUnique is false the result is
        /// false.
        /// </summary>
        private static bool AreEntitiesRelated(
            EntityWithDynamicProperties entity,
            EntityWithDynamicProperties entityToCompare,
            bool isIncludeUnique)
        {
            if (entity == null || entityToCompare == null)
            {
                return false;
            }

            // Multiple selection of same related entities like underline or wire marked items
            if (entity != null && entityToCompare != null)
            {
                // Only entity's list of mirror-linked ids is searched for entityToCompare.ID, so
                // the check can succeed in one direction and fail in the other.
                if (entity.HasMirrorLinkedEntitiesKey()
                    && entityToCompare.HasMirrorLinkedEntitiesKey()
                    && entity.GetMirrorLinkedEntityIds().Contains(entityToCompare.ID))
                {
                    return true;
                }
            }

            // Linked shapes with copy across zones
            if (entityToCompare.IsEntityObjectCopyAcrossZones())
            {
                if (entityToCompare.GetAcrossZonesObjectCopyId() != entity.GetAcrossZonesObjectCopyId())
                {
                    return false;
                }

                return true;
            }

            // Linked shapes without copy across zones
            if (entityToCompare.IsEntityObjectCopied())
            {
                Guid entityToCompareId = Guid.Empty;
                Guid entityId = Guid.Empty;

                // Both entities' copied ids are read through out parameters and compared; equal
                // ids mean the two shapes came from the same copy operation.
                entityToCompare.GetObjectCopiedId(out entityToCompareId);
                entity.GetObjectCopiedId(out entityId);

                if (entityToCompareId != entityId)
                {
                    return false;
                }

                return true;
            }

            var datasource = entity as IDataBoundEntity;
            if (datasource != null)
            {
                // Unique data-bound entities are excluded from related-data matching unless the
                // caller explicitly asks to include them.
                if (!isIncludeUnique)
                {
                    if (datasource.IsUnique)
                    {
                        return false;
                    }
                }

                var dataEntityToCompare = entityToCompare as IDataBoundEntity;
                if (dataEntityToCompare != null)
                {
                    if (!isIncludeUnique)
                    {
                        if (dataEntityToCompare.IsUnique)
                        {
                            return false;
                        }
                    }

                    // A DataSchemeId equal to Guid.Empty never produces a match, so two entities
                    // without a data scheme are not treated as related just because their ids and
                    // columns are equal.
                    var relatedData = datasource.DataSchemeId != Guid.Empty && datasource.DataSchemeId == dataEntityToCompare.DataSchemeId && datasource.DataColumn == dataEntityToCompare.DataColumn;
                    if (relatedData)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Subscribed to PartInfo.PropertyChanged and detached again in Dispose; only a change of
        /// Height leads to a recheck of whether the default font size still fits.
        /// </summary>
        private void HandlePartInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height")
            {
                CheckIfDefaultFontSizeFits();
            }
        }

        /// <summary>
        /// Disposes the cached measure etalon and nulls the field so a later use creates a fresh
        /// one; a second call does nothing because of the null check.
        /// </summary>
        private void ResetMeasureEtalon()
        {
            if (_measureEtalon != null)
            {
                _measureEtalon.Dispose();
                _measureEtalon = null;
            }
        }

        /// <summary>
        /// Raises each paragraph's font size to the largest size among its runs, and sets the
        /// document font size to the largest value seen across paragraphs. Example: runs of 8 and
        /// 12 in the first paragraph and a single run of 10 in the second give paragraph sizes 12
        /// and 10 and a document size of 12. A paragraph without runs keeps its own size. The
        /// document maximum starts from the first paragraph's size as it was before it was
        /// overwritten.
        /// </summary>
        private void PrepareFontSizeInRichTextTemplate(RichTextEntity entity)
        {
            var document = entity.Value;

            double maxFontSize = document.Paragraphs.Count > 0
                ? document.Paragraphs[0].Font.Size
                : document.Font.Size;

            foreach (var paragraph in document.Paragraphs)
            {
                double maxRunFontSize = paragraph.Runs.Count > 0
                    ? paragraph.Runs[0].Font.Size
                    : paragraph.Font.Size;

                foreach (var run in paragraph.Runs)
                {
                    maxRunFontSize = Math.Max(run.Font.Size, maxRunFontSize);
                }

                paragraph.Font.Size = maxRunFontSize;

                maxFontSize = Math.Max(maxRunFontSize, maxFontSize);
            }

            document.Font.Size = maxFontSize;
        }

        /// <summary>
        /// Returns true only when the rich text vertical alignment differs between the before and
        /// after property sets and at least one zone-container sibling was newly added to
        /// relatedEntities. Missing composite or rich text properties, or a null alignment on
        /// either side, leave the list untouched and return false.
        /// </summary>
        private bool CheckPropertiesForVerticalAlignmentChange(
            ref List<EntityWithDynamicProperties> relatedEntities,
            IEntityProperties beforeProperties,
            IEntityProperties afterProperties)
        {
            bool result = false;

            if (beforeProperties == null || afterProperties == null)
            {
                return result;
            }

            var beforeCompositeProperties = beforeProperties as CompositeLabelEntityProperties;
            var afterCompositeProperties = afterProperties as CompositeLabelEntityProperties;

            if (beforeCompositeProperties == null || afterCompositeProperties == null)
            {
                return result;
            }

            // Get with a property-set type pulls that sub-set out of the composite; the explicit
            // cast expects a RichTextProperties or null.
            var richTextBeforeProperties = (RichTextProperties)beforeCompositeProperties.Get(typeof(RichTextProperties));
            var richTextAfterProperties = (RichTextProperties)afterCompositeProperties.Get(typeof(RichTextProperties));

            // A null VerticalAlignment means that side does not set an alignment, so no change can
            // be detected.
            if (richTextBeforeProperties == null ||
                richTextBeforeProperties.VerticalAlignment == null ||
                richTextAfterProperties == null ||
                richTextAfterProperties.VerticalAlignment == null)
            {
                return result;
            }

            var beforeVerticalAlignment = richTextBeforeProperties.VerticalAlignment.Value;
            var afterVerticalAlignment = richTextAfterProperties.VerticalAlignment.Value;

            if (beforeVerticalAlignment == afterVerticalAlignment)
            {
                return result;
            }

            // Iterates over a copy because relatedEntities grows inside the loop; enumerating the
            // list itself while adding would throw InvalidOperationException.
            foreach (EntityWithDynamicProperties entity in new System.Collections.Generic.List<PrintEngine.UDF.EntityWithDynamicProperties>(relatedEntities))
            {
                var parent = entity.Parent as ZoneContainerEntity;
                if (parent != null)
                {
                    // The typed foreach casts every LabelEntities item to RichTextEntity, so the
                    // container is expected to hold only text entities.
                    foreach (RichTextEntity zoneContainerEntity in parent.LabelEntities)
                    {
                        // The Contains check keeps each sibling in the list once, even when
                        // several related entities share the same zone container.
                        if (!relatedEntities.Contains(zoneContainerEntity))
                        {
                            relatedEntities.Add(zoneContainerEntity);
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Acts only on an entity whose text is empty and that was not generated by a wiremark.
        /// Each property set is cloned and its FontFamily, FontSize, AutoFit and VerticalAlignment
        /// are nulled before being applied. Only the clones are altered, so the caller's objects
        /// keep their values for use on other entities.
        /// </summary>
        private void ApplyFilteredTextPropertiesToEmptyLineModeEntity(FontProperties fontProperties, RichTextProperties richTextProperties, RichTextEntity textEntity)
        {
            if (textEntity == null)
            {
                return;
            }

            if (textEntity.Value.Text == string.Empty && !textEntity.IsWiremarkGenerated())
            {
                if (fontProperties != null)
                {
                    var fontPropertiesTemp = (FontProperties)fontProperties.Clone();
                    fontPropertiesTemp.FontFamily = null;
                    fontPropertiesTemp.FontSize = null;
                    fontPropertiesTemp.ApplyTo(textEntity);
                }
                
                if (richTextProperties != null)
                {
                    var richTextProperiesTemp = (RichTextProperties)richTextProperties.Clone();
                    richTextProperiesTemp.AutoFit = null;
                    richTextProperiesTemp.VerticalAlignment = null;
                    richTextProperiesTemp.ApplyTo(textEntity);
                }
            }
        }

        /// <summary>
        /// Composite variant used while propagating changes through zone containers. For an empty,
        /// non-wiremark-generated entity, a clone is applied after CanCut, CanPrint, FontFamily,
        /// FontSize, VerticalAlignment and AutoFit are nulled on it. Any other entity receives the
        /// full original set unchanged. A null argument makes the call do nothing.
        /// </summary>
        private void ApplyFilteredTextPropertiesToEmptyLineModeEntity(CompositeLabelEntityProperties compositeLabelEntityProperties, RichTextEntity textEntity)
        {
            if (compositeLabelEntityProperties == null || textEntity == null)
            {
                return;
            }

            if (textEntity.Value.Text == string.Empty && !textEntity.IsWiremarkGenerated())
            {
                var compositeLabelEntityPropertiesClone =
                    (CompositeLabelEntityProperties)compositeLabelEntityProperties.Clone();
                var entityProperties =
                    compositeLabelEntityPropertiesClone.Get(typeof(EntityProperties)) as EntityProperties;
                var fontProperties =
                    compositeLabelEntityPropertiesClone.Get(typeof(FontProperties)) as FontProperties;
                var richTextProperties =
                    compositeLabelEntityPropertiesClone.Get(typeof(RichTextProperties)) as RichTextProperties;

                if (entityProperties != null)
                {
                    entityProperties.CanCut = null;
                    entityProperties.CanPrint = null;
                }

                if (fontProperties != null)
                {
                    fontProperties.FontFamily = null;
                    fontProperties.FontSize = null;
                }

                if (richTextProperties != null)
                {
                    richTextProperties.VerticalAlignment = null;
                    richTextProperties.AutoFit = null;
                }

                compositeLabelEntityPropertiesClone.ApplyTo(textEntity);
            }
            else
            {
                compositeLabelEntityProperties.ApplyTo(textEntity);
            }
        }

        private void UpdateRichTextEntityDimensions(RichTextEntity textEntity, ITextRenderer renderer)
        {
            if (textEntity == null || renderer == null)
            {
                return;
            }

            // Metrics are refreshed first so that both the measuring branch and the shape refresh
            // below work from current text metrics.
            CommonTextHelper.UpdateTextEntityMetrics(textEntity);

            var textEntityShapes = GetShapesForEntity(textEntity);
            // An entity with no shapes on the surface is measured directly by the renderer;
            // otherwise its shapes are told to re-read the entity.
            if (textEntityShapes.Count() == 0 && renderer != null)
            {
                // Wrapping is switched off while measuring so the bounds give the unwrapped line
                // width; the dot bounds are converted to inches before being stored. Wrapping is
                // then set back to true, whatever it was before the call.
                textEntity.IsWrapText = false;
                Rect bounds = renderer.CalculateBounds(textEntity).DotsToInches();
                textEntity.RenderedWidthInLinemode = bounds.Width;
                textEntity.Height = bounds.Height;
                textEntity.IsWrapText = true;
            }
            else
            {
                // Each shape is cast to ShapeBase, so shapes of this entity are expected to derive
                // from it.
                foreach (IShape shape in textEntityShapes)
                {
                    ((ShapeBase)shape).OnLabelEntityPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns the web-width template rectangle in dots, placed at the offset of label 0. For
        /// both orientations the same sum is used: PartInfo.Height plus twice UnPrintableTop for
        /// continuous media, or PartInfo.Height plus GapVertical plus twice MarginTop otherwise.
        /// Horizontal output puts this sum on the height axis and WebWidth on the width axis; other
        /// orientations swap the two axes.
        /// </summary>
        internal Rect GetWebWidthRect()
        {
            bool useHorizontalPrintAreaConfiguration = PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal;

            var totalLabelWidthInThousandthInch =
                useHorizontalPrintAreaConfiguration ? PartInfo.Height : PartInfo.Width;

            var totalLabelHeightInThousandthInch =
                useHorizontalPrintAreaConfiguration ? PartInfo.Width : PartInfo.Height;

            double templateWidthInThousandthInch = 0;
            double templateHeightInThousandthInch = 0;

            // Continuous media has no gaps between labels, so only the unprintable edge counts on
            // each side. Example for horizontal output: Height 5000 and UnPrintableTop 250 give a
            // template height of 5500, and WebWidth becomes the width.
            if (PartInfo.IsContinuous)
            {
                var unprintableTopInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.UnPrintableTop : PartInfo.UnPrintableLeft;

                var unprintableLeftInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.UnPrintableLeft : PartInfo.UnPrintableTop;

                if (useHorizontalPrintAreaConfiguration)
                {
                    templateHeightInThousandthInch = totalLabelWidthInThousandthInch + 2 * unprintableTopInThousandthInch;
                    templateWidthInThousandthInch = PartInfo.WebWidth;
                }
                else
                {
                    templateWidthInThousandthInch = totalLabelHeightInThousandthInch + 2 * unprintableLeftInThousandthInch;
                    templateHeightInThousandthInch = PartInfo.WebWidth;
                }
            }
            else
            {
                var marginTopInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.MarginTop : PartInfo.MarginLeft;

                var marginLeftInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.MarginLeft : PartInfo.MarginTop;

                var gapVerticalInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.GapVertical : PartInfo.GapHorizontal;

                var gapHorizontalInThousandthInch =
                    useHorizontalPrintAreaConfiguration ? PartInfo.GapHorizontal : PartInfo.GapVertical;

                if (useHorizontalPrintAreaConfiguration)
                {
                    templateHeightInThousandthInch = totalLabelWidthInThousandthInch + gapVerticalInThousandthInch + (2 * marginTopInThousandthInch);
                    templateWidthInThousandthInch = PartInfo.WebWidth;
                }
                else
                {
                    templateWidthInThousandthInch = totalLabelHeightInThousandthInch + gapHorizontalInThousandthInch + (2 * marginLeftInThousandthInch);
                    templateHeightInThousandthInch = PartInfo.WebWidth;
                }
            }

            // PartInfo values are divided by 10000 to get inches before InchesToDots. Example:
            // 5500 becomes 0.55 inch, which is then converted to dots.
            templateHeightInThousandthInch = (templateHeightInThousandthInch / 10000).InchesToDots();
            templateWidthInThousandthInch = (templateWidthInThousandthInch / 10000).InchesToDots();
            // Only label 0's offset is used, so the rectangle is anchored where the first label is
            // laid out by View.
            var offset = View.CalcLabelOffset(0, GetChildSize);
            var templateRect = new Rect(offset,
                new Size(templateWidthInThousandthInch, templateHeightInThousandthInch));
            return templateRect;
        }

        /// <summary>
        /// Returns the unprintable left and top margins in dots, each added to the offset of label
        /// 0. For non-horizontal output, UnPrintableTop and UnPrintableLeft swap axes. Example for
        /// horizontal output: UnPrintableLeft 500 becomes 0.05 inch, is converted to dots and is
        /// added to offset.X.
        /// </summary>
        internal Size CalculateLinerSpacing()
        {
            double unprintableTopInThousandthInch;
            double unprintableLeftInThousandthInch;

            if (PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal)
            {
                unprintableTopInThousandthInch = PartInfo.UnPrintableTop;
                unprintableLeftInThousandthInch = PartInfo.UnPrintableLeft;
            }
            else
            {
                unprintableLeftInThousandthInch = PartInfo.UnPrintableTop;
                unprintableTopInThousandthInch = PartInfo.UnPrintableLeft;
            }

            unprintableLeftInThousandthInch = (unprintableLeftInThousandthInch / 10000).InchesToDots();
            unprintableTopInThousandthInch = (unprintableTopInThousandthInch / 10000).InchesToDots();
            var offset = View.CalcLabelOffset(0, GetChildSize);
            return new Size(unprintableLeftInThousandthInch + offset.X, unprintableTopInThousandthInch + offset.Y);
        }

        #endregion

        #region 保护方法 - Protected Methods

        /// <summary>
        /// Builds a fresh SelectedLabelCollection for the active region and hands it to
        /// SelectionProperties. Nothing happens while the selection-changed controller blocks the
        /// event.
        /// </summary>
        internal void OnSelectionChanged()
        {
            if (!SelectionChangedController.AllowRaiseSelectionChangedEvent)
            {
                return;
            }

            var currentSelectedLabels = new SelectedLabelCollection(ActiveRegion);

            if (SelectedLabelSurfaceNumbers.Any()
                && InternalChildren.Count > 0)
            {
                // The label visual for each region is taken from the first LabelSurface child, and
                // that one surface serves every selected label number.
                var labelSurface = InternalChildren.OfType<LabelSurface>().First();
                foreach (var selectedLabelNumber in SelectedLabelSurfaceNumbers)
                {
                    foreach (var region in Regions)
                    {
                        var label = labelSurface.GetLabelForRegion(region);
                        // A label number gets an entry for each region where it has at least one
                        // selected entity, so a label selected in two regions appears twice. Its
                        // size is the visual's actual size converted from dots to inches.
                        if (SelectionManager.GetSelectionCountOnLabel(selectedLabelNumber, region) != 0)
                        {

                            Point labelSize = new Point(label.ActualWidth, label.ActualHeight).DotsToInches();

                            SelectedLabel selectedLabel = new SelectedLabel(
                                selectedLabelNumber,
                                labelSize.X,
                                labelSize.Y);

                            currentSelectedLabels.Add(selectedLabel);

                            foreach (var item in SelectionManager.GetSelectedEntitiesOnLabel(selectedLabelNumber, region))
                            {
                                selectedLabel.SelectedEntities.Add(item);
                            }
                        }
                    }
                }
            }

            // Pending edits on the old selection are committed before the new selection replaces
            // it. A failure is only logged, so the selection still updates.
            if (SelectionProperties.IsChanged())
            {
                try
                {
                    SelectionProperties.ApplyChanges(alwaysConvert: false, isDispose: false);
                }
                catch(Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }

            SelectionProperties.SetSelection(currentSelectedLabels);
        }

        /// <summary>
        /// Spreads a parent shape's new properties to each relative inside one change block and
        /// records old and new values as a single undo item. After the block, wiremarks (in line
        /// mode) or shapes are refreshed. A null newParentShapeProperties leaves everything
        /// unchanged, and skipNewPropertyApply keeps the relatives' own properties while still
        /// running the fit and layout steps.
        /// </summary>
        protected void UpdateBoundAndLinkedEntityProperties(
            EntityBase[] relatives,
            IEntityProperties oldParentShapeProperties,
            IEntityProperties newParentShapeProperties,
            Point? overrideOffset = null,
            bool skipNewPropertyApply = false)
        {
            if (newParentShapeProperties == null)
            {
                return;
            }

            using (DeclareChangeBlock())
            {
                // Take backup of the old properties
                var originalProperties = GetEntityProperties(relatives);
                ITextRenderer textRenderer = null;

                foreach (var relative in relatives)
                {
                    // Each relative gets its own clone because its Position may be changed below,
                    // and sharing one instance would carry one relative's position over to the
                    // next.
                    IEntityProperties parentShapeProperties = (IEntityProperties)((ICloneable)newParentShapeProperties).Clone();
                    var zoneContainerEntity = relative?.Parent as ZoneContainerEntity;
                    var richTextEntity = relative as RichTextEntity;

                    if (zoneContainerEntity != null && richTextEntity != null)
                    {
                        ZoneContainerEntity processedZoneContainer = null;
                        if (textRenderer == null)
                        {
                            // The renderer is looked up once, from the first zone text entity; the
                            // autofit step below may replace it with a lookup by TypeId.
                            textRenderer = RendererFactory.GetRenderer(richTextEntity.ShapeTypeId) as ITextRenderer;
                        }

                        // Adjust vertical alignment
                        if (richTextEntity.Contents.Count() == 1)
                        {
                            processedZoneContainer = zoneContainerEntity;
                            VerticalAlignment newVerticalAlignment = richTextEntity.VerticalTextAlignment;
                            var newRichTextEntityProperties = parentShapeProperties as CompositeLabelEntityProperties;

                            if (newRichTextEntityProperties != null)
                            {
                                var newTextProperties = newRichTextEntityProperties?.Get(typeof(RichTextProperties)) as RichTextProperties;
                                if (newTextProperties != null && newTextProperties.VerticalAlignment != null)
                                {
                                    newVerticalAlignment = (VerticalAlignment)newTextProperties.VerticalAlignment;
                                }
                            }

                            foreach (RichTextEntity zoneTextEntity in processedZoneContainer.LabelEntities)
                            {
                                zoneTextEntity.VerticalTextAlignment = newVerticalAlignment;
                            }

                            processedZoneContainer.VerticalAlignment = newVerticalAlignment;
                            processedZoneContainer.ArrangeTextItems();
                        }
                    }

                    var entityProperties = TryExtractEntityProperties(parentShapeProperties);

                    // Override the offset for the ZoneContaier(Horizontal Bar)
                    var hasPositionChanged = PositionHasChanged(oldParentShapeProperties, newParentShapeProperties);
                    if (hasPositionChanged != null && hasPositionChanged == false)
                    {
                        var beforeEntityProperties = TryExtractEntityProperties(originalProperties[relative]);
                        if (entityProperties != null && beforeEntityProperties != null)
                        {
                            entityProperties.Position = beforeEntityProperties.Position;
                        }
                    }

                    // An override offset takes precedence over the restore above: the relative's
                    // current position is shifted. Example: (1, 2) shifted by (0.5, -0.25) becomes
                    // (1.5, 1.75).
                    if (overrideOffset != null && entityProperties != null)
                    {
                        var offsetPosition = new Point(relative.Position.X, relative.Position.Y);
                        offsetPosition.Offset(overrideOffset.Value.X, overrideOffset.Value.Y);
                        entityProperties.Position = offsetPosition;
                    }

                    // The pre-apply clone lets the size comparison and the original-bounds
                    // measurement below see the entity as it was.
                    var originalEntity = relative.Clone();

                    if (!skipNewPropertyApply)
                    {
                        parentShapeProperties.ApplyTo(relative);
                    }

                    // When AutofitOnResizeRichText is on, fitting always runs. Otherwise it runs
                    // only if applying the properties changed the width or height; for example, a
                    // height change from 1 to 1.5 triggers it.
                    bool autofitResizeChanged = true;

                    if (!AutofitOnResizeRichText)
                    {
                        autofitResizeChanged = originalEntity.Width != relative.Width || originalEntity.Height != relative.Height;
                    }

                    if ((relative as BarcodeEntity) != null && autofitResizeChanged)
                    {
                        var renderer = RendererFactory.GetRenderer(relative.ShapeTypeId);
                        var barcodeEntity = relative as BarcodeEntity;

                        // A fit-to-frame barcode takes the size of the first selected shape's
                        // barcode entity. A zero width or height, which is what comes back when no
                        // selected barcode exists, leaves the size as it is.
                        if (barcodeEntity.IsFitToFrame)
                        {
                            Size bc = GetSelectedEntityBarcodeBounds();
                            if (bc.Width != 0 && bc.Height != 0)
                            {
                                relative.Width = bc.Width;
                                relative.Height = bc.Height;
                            }
                        }
                    }

                    // In line mode the text is fitted to the zone container's rotated width and to
                    // its own height in dots. Otherwise it is fitted to the renderer bounds of
                    // either the changed or the original entity, depending on
                    // AutofitOnResizeRichText. The fitted bounds are stored back in inches as
                    // RenderedWidthInLinemode and Height.
                    if (richTextEntity != null && autofitResizeChanged && richTextEntity.AutoFit)
                    {
                        if (IsLineMode)
                        {
                            var container = richTextEntity.ParentZoneContainer;
                            richTextEntity.Width = container.GetRotatedBounds().Width;
                        }

                        textRenderer = RendererFactory.GetRenderer(richTextEntity.TypeId) as ITextRenderer;
                        if (textRenderer != null)
                        {
                            Size measuredSize = new Size();
                            if (IsLineMode)
                            {
                                measuredSize = new Size(richTextEntity.Width.InchesToDots(), richTextEntity.Height.InchesToDots());
                            }
                            else
                            {
                                var getSourceOriginalBounds = textRenderer.CalculateBounds(originalEntity, suppressTransform: false).Size;
                                var getSourceMightBeChangedBounds = textRenderer.CalculateBounds(relative, suppressTransform: false).Size;
                                measuredSize = AutofitOnResizeRichText ? getSourceMightBeChangedBounds : getSourceOriginalBounds;
                            }

                            // Wrapping is suspended only for line-mode designs during the fit and
                            // the measurement, then turned back on.
                            if (ActiveRegion.OwnerDesign.IsLineMode())
                            {
                                richTextEntity.IsWrapText = false;
                            }

                            textRenderer.AutoFitTextToBounds(richTextEntity, measuredSize);

                            Size textSize = textRenderer.CalculateBounds(richTextEntity, suppressTransform: false).Size;
                            richTextEntity.RenderedWidthInLinemode = textSize.Width.DotsToInches();
                            richTextEntity.Height = textSize.Height.DotsToInches();

                            if (ActiveRegion.OwnerDesign.IsLineMode())
                            {
                                richTextEntity.IsWrapText = true;
                            }
                        }
                    }

                    // After a text change, sibling lines in the same zone container are updated
                    // too. A sibling qualifies if its text is empty, or if the container is
                    // wiremarked and the sibling's original entity is this one; && binds tighter
                    // than ||. Qualifying siblings get the filtered properties and new dimensions.
                    // The container then adds or removes stacked lines and rearranges its items.
                    if (richTextEntity != null)
                    {
                        CommonTextHelper.UpdateTextEntityMetrics(richTextEntity);

                        var parentZoneContainer = richTextEntity.Parent as ZoneContainerEntity;
                        if (parentZoneContainer != null)
                        {
                            foreach (var zoneTextEntity in parentZoneContainer.LabelEntities.OfType<RichTextEntity>())
                            {
                                if (parentShapeProperties != null && zoneTextEntity != null)
                                {
                                    if (zoneTextEntity.Value.Text == string.Empty
                                        || zoneTextEntity.ParentZoneContainer.IsWiremarked &&
                                        zoneTextEntity.GetOriginalEntity() == richTextEntity)
                                    {
                                        var cplProperties = parentShapeProperties as CompositeLabelEntityProperties;
                                        ApplyFilteredTextPropertiesToEmptyLineModeEntity(cplProperties, zoneTextEntity);
                                        UpdateRichTextEntityDimensions(zoneTextEntity, textRenderer);
                                    }
                                }
                            }

                            parentZoneContainer.AddRemoveLinesToStackedText(false);
                            parentZoneContainer.ArrangeTextItems();
                        }
                    }
                }

                // The second snapshot pairs with originalProperties, so undoing the history item
                // restores every relative in one step.
                var newProperties = GetEntityProperties(relatives);
                var propertiesChangedHistoryItem = new PropertiesChangedHistoryItem(this, relatives, originalProperties, newProperties);
                PushUndoItem(propertiesChangedHistoryItem);
            }

            // Runs after the change block is closed. In line mode, each wiremarked zone container
            // found in the distinct contents of the text relatives has its wiremark stopped and
            // started again; otherwise the relatives' shapes are updated.
            if (relatives.Any())
            {
                if (IsLineMode)
                {
                    var allContents = new List<LabelContent>();
                    foreach (var item in relatives.OfType<RichTextEntity>())
                    {
                        var contents = item.Contents;
                        allContents.AddRange(contents);
                    }
                    foreach (var content in allContents.Distinct())
                    {
                        foreach (var zoneContainerEntity in content.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            if (zoneContainerEntity.IsWiremarked)
                            {
                                zoneContainerEntity.StopWireMark(stopPreview: true);
                                zoneContainerEntity.StartWireMark();
                            }
                        }
                    }
                }
                else
                {
                    UpdateShapes(relatives);
                }
            }
        }

        /// <summary>
        /// Returns the width and height of the first selected shape's entity when it is a barcode.
        /// An empty Size with zero width and height is returned otherwise, which callers treat as
        /// nothing to apply.
        /// </summary>
        private Size GetSelectedEntityBarcodeBounds()
        {
            var bcShape = this.GetSelectedShapes()
                .FirstOrDefault(x => x.IsSelected);
            if (bcShape == null)
            {
                return new Size();
            }
            var bcEntity = bcShape.LabelEntity as BarcodeEntity;
            if (bcEntity != null)
            {
                return new Size(bcEntity.Width, bcEntity.Height);
            }
            return new Size();
        }

        /// <summary>
        /// Raises OnChildCollectionChanged with this surface as sender; with no subscribers nothing
        /// is raised.
        /// </summary>
        protected void OnChildItemsChanged(EditorSurfaceItemsChangedEventArgs args)
        {
            if (OnChildCollectionChanged != null)
                OnChildCollectionChanged(this, args);
        }

        #endregion

        #region Finalizer & Disposer

        /// <summary>
        /// Detaches every handler this surface added to PartInfo, the rich text edit box, the
        /// selection collections, SelectionProperties, its own SizeChanged and the undo history. It
        /// also clears its own PropertyChanged subscribers, releases the measure etalon, disposes
        /// the label surfaces and closes. The edit box's selection-properties handler is removed
        /// before the edit box itself is disposed.
        /// </summary>
        public void Dispose()
        {
            if (PartInfo != null)
            {
                PartInfo.PropertyChanged -= HandlePartInfoPropertyChanged;
            }

            RichTextEditBox.PreviewKeyDown -= TextEditBox_KeyDown;
            RichTextEditBox.PreviewTextInput -= RichTextEditBox_PreviewTextInput;
            RichTextEditBox.TextChanged -= RichTextEditBox_TextChanged;

            SelectedLabelSurfaceNumbers.CollectionChanged -= SelectedLabelSurfaces_CollectionChanged;
            SelectionProperties.AppChangedPropertiesEvent -= SelectionProperties_PropertiesChanged;
            SelectionProperties.AppChangedPropertiesEvent -= RichTextEditBox.OnSelectionPropertiesChanged;
            SelectionProperties.ValidateChangingPropertiesEvent -= SelectionProperties_ValidateChangingPropertiesEvent;

            RichTextEditBox.Dispose();
            SizeChanged -= EditorSurface_LayoutUpdated;
            UndoHistory.OnChanged -= HandleUndoHistoryChanged;

            PropertyChanged = null;
            ResetMeasureEtalon();
            CleanUpLabelSurfaces();
            Close();
        }

        /// <summary>
        /// Disposes the items of the ItemsControl whose panel this surface is; GetItemsOwner
        /// returns null when the surface is not an items host, and then nothing is disposed. Each
        /// item is cast to LabelSurface, and a null item is skipped by the null-conditional call.
        /// </summary>
        private void CleanUpLabelSurfaces()
        {
            ItemsControl itemsControl = ItemsControl.GetItemsOwner(this);
            if (itemsControl != null)
            {
                foreach (var child in itemsControl.Items)
                {
                    ((LabelSurface)child)?.Dispose();
                }
            }
        }
        
        #endregion

        #region IEditorSurface Explicit

        /// <summary>
        /// Explicit interface member that forwards to the element's own Cursor property.
        /// </summary>
        Cursor IEditorSurface.Cursor
        {
            get { return Cursor; }
            set { Cursor = value; }
        }

        /// <summary>
        /// Exposes the panel's base Children collection through the interface.
        /// </summary>
        UIElementCollection IEditorSurface.Children
        {
            get { return base.Children; }
        }

        #endregion

        /// <summary>
        /// Groups an entity with its label number, an optional zone id and an optional line number
        /// of the last original text.
        /// </summary>
        private class EntityInfo
        {
            public EntityBase Entity { get; set; }
            public int LabelNumber { get; set; }
            public Guid? ZoneId { get; set; }
            public int? LineNumberOfLastOriginalText { get; set; }

            public EntityInfo(EntityBase entity, int labelNumber, Guid? zoneId, int? lineNumberOfLastOriginalText)
            {
                this.Entity = entity;
                this.LabelNumber = labelNumber;
                this.ZoneId = zoneId;
                this.LineNumberOfLastOriginalText = lineNumberOfLastOriginalText;
            }
        }

        /// <summary>
        /// Wraps a group of history items and passes the WrapHistoryItem base a callback that calls
        /// SuppressSelectionChanged on the editor surface's selection-changed controller.
        /// </summary>
        private class SuppressSelectionChangedHistoryItem : WrapHistoryItem
        {
            public SuppressSelectionChangedHistoryItem(IEnumerable<IHistoryItem> items)
                : base(items, editorSurface => editorSurface.SelectionChangedController.SuppressSelectionChanged())
            {
            }
        }

        /// <summary>
        /// Wraps a group of history items with a callback that suppresses removal of empty contents
        /// in the captured region's label contents; the callback ignores the editor surface it is
        /// given.
        /// </summary>
        private class SuppressRemoveEmptyContentsHistoryItem : WrapHistoryItem
        {
            public SuppressRemoveEmptyContentsHistoryItem(Region region, IEnumerable<IHistoryItem> items)
                : base(items, x => region.LabelContents.SuppressRemoveEmptyContents())
            {
            }
        }
    }
}
