#region .NET namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

#endregion

#region Application namespaces

using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;

#endregion

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface
    {
        /// <summary>
        /// Validation hook that runs before a property change is committed. In line mode it
        /// previews the change on a cloned zone container, and if any line would overflow it
        /// restores every entity from the previous state and clears the new state.
        /// </summary>
        private void SelectionProperties_ValidateChangingPropertiesEvent(object sender, AppChangedPropertiesEventArgs e)
        {
            if (!IsLineMode)
            {
                return;
            }

            // Only the first entry of each state is read, so the same new properties are previewed
            // for every entity in e.Entities. Either value may be null when a state is empty or
            // holds another properties type.
            var previousProps = e.PreviousState.FirstOrDefault().Value as CompositeLabelEntityProperties;
            var newProps = e.NewState.FirstOrDefault().Value as CompositeLabelEntityProperties;

            if (previousProps != null && newProps != null)
            {
                var prevRtProps =
                    previousProps.Get(typeof(RichTextProperties)) as RichTextProperties;

                var newRtProps =
                    newProps.Get(typeof(RichTextProperties)) as RichTextProperties;

                // Turning AutoFit on is let through without the overflow preview, because
                // auto-fitting text is sized to its bounds rather than laid out line by line.
                if (prevRtProps != null &&
                    newRtProps != null &&
                    (prevRtProps.AutoFit != newRtProps.AutoFit) &&
                    (newRtProps.AutoFit == true))
                {
                    //DF50171201
                    return;
                }
            }

            // Without new composite properties there is nothing to preview.
            if (newProps == null)
            {
                return;
            }

            bool previewTextOverflowed = false;
            // Line modes check if any of the other entities on a monogram line have overflow
            // by temporarily moving the reference line below the line
            bool isLineSpacingChanging = IsLineSpacingChanging(previousProps, newProps);
            // Holds only the height change of the most recently measured entity. It is applied to
            // empty lines in the same iteration.
            double spacingChange = 0;
            foreach (var entity in e.Entities)
            {
                var rtEntityChange = entity as RichTextEntity;

                if (rtEntityChange != null)
                {
                    int lineNumber = rtEntityChange.LineNumber;

                    // The preview works on a clone, so measuring and arranging never alter the
                    // real container or its entities.
                    var zoneContainerClone = (ZoneContainerEntity) rtEntityChange.ParentZoneContainer.Clone();

                    // The cast inside the lambda assumes every child of the container is a
                    // RichTextEntity. Any other entity type would throw InvalidCastException.
                    var rtEntity =
                        zoneContainerClone.LabelEntities.FirstOrDefault
                            (et => ((RichTextEntity) et).LineNumber == lineNumber) as RichTextEntity;

                    if (rtEntity != null)
                    {
                        newProps.ApplyTo(rtEntity);

                        // Wrapping is turned off while measuring so the renderer returns the
                        // natural single-line width, which is stored as RenderedWidthInLinemode.
                        // It is turned back on afterwards for the arrangement pass.
                        rtEntity.IsWrapText = false;

                        var bounds = RendererFactory.GetRenderer(rtEntity.ShapeTypeId)
                            .CalculateBounds(rtEntity).DotsToInches();

                        rtEntity.RenderedWidthInLinemode = bounds.Width;

                        //Record the amount that the height changed
                        spacingChange = bounds.Height - rtEntity.Height;

                        rtEntity.Height = bounds.Height;

                        rtEntity.IsWrapText = true;

                        // When line spacing changes, empty non-placeholder lines grow or shrink by
                        // the same amount as the edited line. This keeps the preview consistent
                        // with how empty lines take on new text settings.
                        if (isLineSpacingChanging && !zoneContainerClone.IsWiremarked)
                        {
                            foreach (var le in zoneContainerClone.LabelEntities)
                            {
                                var tempRtEntity = le as RichTextEntity;
                                if (tempRtEntity != null
                                    && tempRtEntity != rtEntity
                                    && tempRtEntity.Value.Text == string.Empty
                                    && !tempRtEntity.IsPlaceholderOrHasPickList())
                                {
                                    tempRtEntity.Height += spacingChange;
                                }
                            }
                        }

                        if (zoneContainerClone.IsWiremarked)
                        {
                            // A wiremarked clone has to regenerate its wiremark entities before
                            // arranging. Otherwise the overflow check would see the old layout.
                            zoneContainerClone.StartWireMark();
                        }

                        zoneContainerClone.ArrangeTextItems();

                        // Only the clone is tested. The first overflow ends the loop, because a
                        // single overflowing line is enough to refuse the whole change.
                        previewTextOverflowed = zoneContainerClone.IsAnyLineOverflowed();

                        if (previewTextOverflowed)
                        {
                            // Stop checking if any line has overflow
                            break;
                        }
                    }
                }
            }

            if (previewTextOverflowed)
            {
                CancelEditingChanges();

                // Clearing NewState tells the caller nothing should be applied. Entities are then
                // reset to their own previous properties by ID, with the first previous entry used
                // as a fallback.
                e.NewState.Clear();
                foreach (var entity in e.Entities)
                {
                    var previousEntity = e.PreviousState?.FirstOrDefault(x => x.Key.ID == entity.ID);
                    var previousEntityProps = previousEntity?.Value as CompositeLabelEntityProperties;
                    if (previousEntityProps != null)
                    {
                        previousEntityProps.ApplyTo(entity);
                        continue;
                    }

                    (e.PreviousState?.FirstOrDefault().Value as CompositeLabelEntityProperties)?.ApplyTo(entity);
                }

                UpdateLabelsToUdf();
            }
        }

        /// <summary>
        /// Returns true only when both states carry RichTextProperties and their LineSpacing values
        /// differ. A null argument yields false.
        /// </summary>
        private bool IsLineSpacingChanging(CompositeLabelEntityProperties prevClep, CompositeLabelEntityProperties newClep)
        {
            var newRt = newClep?.Get(typeof(RichTextProperties)) as RichTextProperties;

            if (newRt == null)
            {
                return false;
            }
            var prevRt = prevClep?.Get(typeof(RichTextProperties)) as RichTextProperties;

            if (prevRt == null)
            {
                return false;
            }

            if (prevRt.LineSpacing != newRt.LineSpacing)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies a committed property change. The wait cursor is restored in finally even if a
        /// step throws.
        /// </summary>
        private void SelectionProperties_PropertiesChanged(object sender, AppChangedPropertiesEventArgs e)
        {
            // Select mode is the only user-interface change that can call this handler
            // because it is the only mode that updates LabelProperties.SelectProperties
            if (!e.NewState.Any())
            {
                return;
            }

            var oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Selection-changed events are suppressed and changes are grouped into one block
                // so the many intermediate updates below do not each trigger selection handling.
                using (SelectionChangedController.SuppressSelectionChanged())
                using (DeclareChangeBlock())
                {
                    if (IsLineMode && !IsRunningTemplateWithMoreThanPreprintedGraphicsAndFrames)
                    {
                        HandleLineModePropertiesChanged(e);
                    }

                    CheckIfIsLockedPropertyChanged(e);

                    AutoFitTextIfExpandCondensePropertyChanged(e);

                    // Line-mode changes are not pushed here. The history item is built before
                    // related entities are updated, so it captures the state the user acted on.
                    if (IsDefaultHistoryEnabled && !IsLineMode)
                    {
                        PushUndoItemsOnPropertyChanged(PropertiesChangedHistoryItem(e), e.Entities, FindOpenShapes().Count > 0);
                    }

                    UpdateRelatedEntities(e);

                    AutoFitTextIfLeftOrTopPropertyChanged(e);

                    if (!IsLineMode)
                    {
                        CheckIfAutoFitPropertyChanged(e);
                    }

                    // If auto fit is on, fit the text to the bounds.
                    if (!IsLineMode)
                    {
                        // Text with AutoFit is refitted to its newly calculated bounds after
                        // position and auto-fit updates, so it reflects the final size.
                        foreach (var entity in e.Entities)
                        {
                            var rte = entity as RichTextEntity;
                            if (rte != null && rte.AutoFit)
                            {
                                var rteRenderer = RendererFactory.GetRenderer(rte.TypeId) as ITextRenderer;
                                if (rteRenderer != null)
                                {
                                    var newSize = rteRenderer.CalculateBounds(rte, imperalUnits: false).Size;
                                    rteRenderer.AutoFitTextToBounds(rte, newSize);
                                }
                            }
                        }
                    }

                    if (!IsLineMode)
                    {
                        // Barcode resizing and rotated-position adjustment apply outside line mode
                        // only. SelectionProperties is reloaded when either one changed values the
                        // panel shows.
                        bool barcodeChanged = AdjustBarcodeSize(e);

                        if (barcodeChanged)
                        {
                            // Notify the shape to display a yellow background, in case the barcode can't be read.
                            foreach (var barcodeShape in GetSelectedShapes().OfType<BarcodeShape>())
                            {
                                barcodeShape.UpdateLabelEntitySize(true, true);
                            }
                        }

                        var rotatedEntityChanged = AdjustRotatedEntityPosition(e);

                        if (rotatedEntityChanged || barcodeChanged)
                        {
                            // Might need to be updated if there are performance issues
                            SelectionProperties.Reload();
                        }
                    }
                }

                // Shapes are notified outside the change block so they see the finished entity
                // state. UpdateShapes runs twice, once before and once after the selection handles
                // are redrawn.
                if (!IsLineMode)
                {
                    NotifyShapesOfPropertyChange(e.Entities);
                }

                using (SelectionChangedController.SuppressSelectionChanged())
                {
                    if (!IsLineMode)
                    {
                        UpdateShapes(e.Entities);
                    }
                }

                foreach (var ls in InternalChildren.OfType<LabelSurface>())
                {
                    foreach (var label in ls.Labels)
                    {
                        // Handles are redrawn only for multi-shape selection groups, whose group
                        // bounds may have moved.
                        if (label.SelectionGroup.Shapes.Count > 1)
                        {
                            label.SelectionGroup.MoveAndDrawHandles();
                        }
                    }
                }

                if (IsRunningTemplate)
                {
                    SetAllPrintableVisuals();
                }

                if (IsLineMode)
                {
                    UpdateLabelsToUdf();
                }
                else
                {
                    // I call this once after notifying the shape of the property change
                    // and once after updating the shape size.
                    // I'm not 100% sure I need the first call, but better safe...
                    UpdateShapes(e.Entities);
                }
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
            }
        }

        /// <summary>
        /// Line-mode counterpart of the property update. It propagates vertical alignment across
        /// the zone, applies text settings to empty lines and mirror-linked lines, and copies those
        /// settings to labels after the last printable one.
        /// </summary>
        private void HandleLineModePropertiesChanged(AppChangedPropertiesEventArgs e)
        {
            if (!IsLineMode)
                return;

            // After the loop this holds the zone of the last selected shape that has one, and all
            // later steps act on that zone only.
            ZoneContainerEntity zoneContainerEntity = null;

            var prevClep =
                    e.PreviousState.FirstOrDefault().Value as CompositeLabelEntityProperties;

            var newClep =
                e.NewState.FirstOrDefault().Value as CompositeLabelEntityProperties;

            var selectedShapes = GetSelectedShapes();

            foreach (var shape in selectedShapes)
            {
                zoneContainerEntity = shape.LabelEntity.Parent as ZoneContainerEntity;

                if (zoneContainerEntity == null)
                {
                    continue;
                }

                RichTextEntity shapeLabelEntity = shape.LabelEntity as RichTextEntity;
                if (shapeLabelEntity != null)
                {
                    if (shapeLabelEntity.IsWiremarkGenerated())
                    {
                        // ignore property change for wiremarked entities
                        continue;
                    }
                }

                NotifyShapesOfPropertyChange(e.Entities);

                // Vertical alignment belongs to the whole zone, so every text entity in it is set
                // to the edited shape's value.
                zoneContainerEntity.VerticalAlignment = ((RichTextEntity) shape.LabelEntity).VerticalTextAlignment;

                // update the other text entities to match the new vertical alignment.
                foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
                {
                    entity.VerticalTextAlignment = ((RichTextEntity) shape.LabelEntity).VerticalTextAlignment;
                }

                if (prevClep == null || newClep == null)
                {
                    continue;
                }
                if (zoneContainerEntity.IsWiremarked)
                {
                    var rtEntity = shape.LabelEntity as RichTextEntity;
                    var wiremarkedEntity = zoneContainerEntity.GetParentWiremarkedEntity(rtEntity);
                    if (wiremarkedEntity != null)
                    {
                        zoneContainerEntity.UpdateWiremarkLinkedEntitiesText(rtEntity);
                    }
                }

                var prevProps =
                    prevClep.Get(typeof(RichTextProperties)) as RichTextProperties;

                var newProps =
                    newClep.Get(typeof(RichTextProperties)) as RichTextProperties;

                if (prevProps == null || newProps == null)
                {
                    continue;
                }

                if (prevProps.AutoFit != true && newProps.AutoFit == true)
                {
                    CheckIfAutoFitPropertyChanged(e);
                }
            }
            if (zoneContainerEntity != null)
            {
                FontProperties fontProps;
                RichTextProperties rtProps;
                bool propertiesChanged = CheckIfFontPropertiesChanged(e, out fontProps, out rtProps);
                // Uses the first entity's renderer for every entity in the zone. An empty zone
                // would throw here.
                var zoneContainerRenderer = RendererFactory.GetRenderer(zoneContainerEntity.LabelEntities.FirstOrDefault().ShapeTypeId) as ITextRenderer;

                if (propertiesChanged)
                {
                    if (fontProps != null || rtProps != null)
                    {
                        // close the quickly open text editor. if shapes are open
                        foreach (var shape in GetSelectedShapes().OfType<ShapeBase>())
                        {
                            var le = shape.LabelEntity as RichTextEntity;

                            if (le == null || le.IsWiremarkGenerated())
                            {
                                // ignore property change for wiremarked entities
                                continue;
                            }

                            bool isTextEditorOpen = FindOpenShapes().Count > 0;
                            bool textChangeRaised = false;
                            if (shape is RichTextShape)
                            {
                                // Text-change events are raised directly only when no editor is
                                // open, or when the sole difference is expand/condense. In every
                                // other case open editors are closed so they cannot keep stale
                                // formatting.
                                if (!isTextEditorOpen || OnlyDifferenceIsExpandCondense(prevClep, newClep))
                                {
                                    RaiseShapeTextChangedEventWithoutRichTextEditBox(shape as RichTextShape, e, prevClep, newClep);
                                    SelectionProperties.Reload();
                                    // Might need to be updated if there are performance issues
                                    textChangeRaised = true;
                                }
                            }

                            if (!textChangeRaised)
                            {
                                CloseOpenShapes();
                            }
                            shape.OnLabelEntityPropertyChanged();

                            // Empty line mode entities get the changed text properties until the user types text.
                            // Code written to sync label entities does not apply these properties, so it is
                            // taken care of here for every shape of shape.ParentStackedTextShape.
                            foreach (ShapeBase emptyLineShape in shape.GetParentStackedTextShape().Shapes)
                            {
                                // rtEntity is dereferenced before its null check below, so a
                                // non-text shape in the stacked text shape would throw.
                                var rtEntity = emptyLineShape.LabelEntity as RichTextEntity;

                                // Since we are going to do this to every entity in the column, lets at least
                                // check to see if the text is empty before calling the database to check if is empty line. Dont
                                // forget to check if it is placeholder Text !!!
                                //
                                // call RichTextEntityDataBinder to update all databound entities from shape BEFORE
                                // checking if entities are empty - this allows FM entities to be updated again
                                // when you change databases from one database to another database that uses the
                                // same FM profile.
                                // Only pass in the changed properties since we know that all of the other properties are
                                // the same as the entity. Even if they are different, they will get synced up from the 
                                // parent EntityBase when updating their LabelEntities.
                                if (!rtEntity.IsWiremarkGenerated())
                                {
                                    UpdateAllDatboundEntitiesFromShape(emptyLineShape);
                                }

                                if (rtEntity != null)
                                {
                                    // Lines that are empty, and wiremark copies of the edited
                                    // entity, take the changed text properties directly, because
                                    // they have no typed text of their own to carry them.
                                    if (rtEntity.Value.Text == String.Empty ||
                                        (rtEntity.ParentZoneContainer.IsWiremarked &&
                                         rtEntity.GetOriginalEntity() == le))
                                    {
                                        // Block opening the shape if a change is made while it is open.
                                        // We can't easily determine if the change to the placeholder text corresponds to the shape inside the open text editor.
                                        // At this point, every change is going to affect the open shape, as the shape is populated from placeholder text.
                                        // Hence, the open text editor will be closed, and the branch for setting the properties of the shape from the
                                        // RichTextShapeEventArgs will be needed

                                        if (emptyLineShape is RichTextShape)
                                        {
                                            if (!isTextEditorOpen || OnlyDifferenceIsExpandCondense(prevClep, newClep))
                                            {
                                                RaiseShapeTextChangedEventWithoutRichTextEditBox(emptyLineShape as RichTextShape, e, prevClep, newClep);
                                                SelectionProperties.Reload();
                                            }
                                        }

                                        ApplyFilteredTextPropertiesToEmptyLineModeEntity(fontProps, rtProps, rtEntity);
                                        var rtEntityShapes = GetShapesForEntity(rtEntity);
                                        foreach (ShapeBase rtEntityShape in rtEntityShapes)
                                        {
                                            rtEntityShape.OnLabelEntityPropertyChanged();
                                        }
                                        if (rtEntity.GetMirrorLinkedEntityIds() != null)
                                        {
                                            foreach (Guid textEntityGuid in rtEntity.GetMirrorLinkedEntityIds())
                                            {
                                                // Empty mirror-linked line-mode entities were
                                                // applied with the CompositeLabelEntityProperties that was
                                                // modified for the line-mode entity above, rather than
                                                // the CompositeLabelEntityProperties that was selected
                                                // by the user in Label Studio
                                                // Therefore some of the properties (text position, for example)
                                                // were different if the first line in the label was empty

                                                RichTextEntity currentRtEntity = rtEntity.ParentRegion.LabelEntities.GetNonContainerEntities().FirstOrDefault(labelEntity => labelEntity.ID.Equals(textEntityGuid)) as RichTextEntity;

                                                if (currentRtEntity != null)
                                                {
                                                    ApplyFilteredTextPropertiesToEmptyLineModeEntity(fontProps, rtProps, currentRtEntity);
                                                    var linkedEntityShapes = GetShapesForEntity(currentRtEntity);
                                                    foreach (ShapeBase linkedEntityShape in linkedEntityShapes)
                                                    {
                                                        linkedEntityShape.OnLabelEntityPropertyChanged();
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The zone is arranged again after the propertiesChanged block so the
                        // alignment change is laid out even when no font or text property changed.
                        zoneContainerEntity.ArrangeTextItems();
                    }
                }
                zoneContainerEntity.ArrangeTextItems();

                if (ActiveRegion.HasMirrorLinkedEntities)
                {
                    var copyFromLabelContent = ActiveRegion.LabelContents.FindLabelEntityContents(zoneContainerEntity).FirstOrDefault();
                    if (copyFromLabelContent != null)
                    {
                        // The mirrored container is the other zone in the same label content as
                        // the edited zone.
                        var copyToContainer = copyFromLabelContent.LabelEntities
                                                                  .OfType<ZoneContainerEntity>()
                                                                  .Where(z => z.ZoneId != zoneContainerEntity.ZoneId)
                                                                  .FirstOrDefault();

                        // For the master split, copyToContainer was returning a null reference
                        if (copyToContainer != null)
                        {
                            copyToContainer.VerticalAlignment = zoneContainerEntity.VerticalAlignment;

                            // update the other text entities to match the new vertical alignment.
                            foreach (var entity in copyToContainer.LabelEntities.OfType<RichTextEntity>())
                            {
                                entity.VerticalTextAlignment = copyToContainer.VerticalAlignment;
                            }

                            copyToContainer.ArrangeTextItems();
                            ActiveRegion.EnsureEntitiesAreMirrorLinked(ActiveRegion.LabelContents.FindLabelEntityContents(zoneContainerEntity).FirstOrDefault());
                        }
                    }
                }

                // Make variable text settings apply across labels
                if (!LabelContentFactory.IsProfileDefined())
                {
                    // Labels are numbered so that everything after the last printable label, and
                    // after the selected surface, receives the settings. For example, if the last
                    // printable label is 0 and the selected surface is 1, updates start at label
                    // 2.
                    int firstLabelNbrToUpdate = ActiveRegion.LabelContents.LastPrintableLabelNbr + 1;
                    int primarySurfaceNbr = 0;
                    var primarySurface = Children.OfType<LabelSurface>().FirstOrDefault(l => l.IsSelected);
                    if (primarySurface != null)
                    {
                        primarySurfaceNbr = primarySurface.LabelSurfaceNumber;
                    }

                    // Updates should start after label 2 if label 1 is filled
                    if (firstLabelNbrToUpdate <= primarySurfaceNbr)
                    {
                        firstLabelNbrToUpdate = primarySurfaceNbr + 1;
                    }

                    // This loop modifies the labels after the last printable label
                    for (int copyToLabelNbr = firstLabelNbrToUpdate; copyToLabelNbr < ActiveRegion.LabelContents.Count; copyToLabelNbr++)
                    {
                        var copyToLabelContent = ActiveRegion.LabelContents.Find(copyToLabelNbr);
                        if (copyToLabelContent != null)
                        {
                            var copyToContainer = copyToLabelContent.LabelEntities
                                                                     .OfType<ZoneContainerEntity>()
                                                                     .Where(z => z.ZoneId == zoneContainerEntity.ZoneId)
                                                                     .FirstOrDefault();

                            if (copyToContainer != null)
                            {
                                NotifyShapesOfPropertyChange(copyToContainer.LabelEntities);

                                foreach (var entity in copyToContainer.LabelEntities.OfType<RichTextEntity>())
                                {
                                    if (entity.Value.Text == String.Empty)
                                    {
                                        ApplyFilteredTextPropertiesToEmptyLineModeEntity(fontProps, rtProps, entity);
                                        UpdateRichTextEntityDimensions(entity, zoneContainerRenderer);
                                    }
                                }
                                copyToContainer.ArrangeTextItems();

                                if (copyToContainer.IsWiremarked)
                                {
                                    copyToContainer.StartWireMark();
                                }
                            }
                            // The mirrored container is the zone whose id differs from the
                            // edited zone, whether or not copyToContainer was found.
                            if (ActiveRegion.HasMirrorLinkedEntities)
                            {
                                var copyToMirroredContainer = copyToLabelContent.LabelEntities
                                                                 .OfType<ZoneContainerEntity>()
                                                                 .Where(z => z.ZoneId != zoneContainerEntity.ZoneId)
                                                                 .FirstOrDefault();

                                if (copyToMirroredContainer != null)
                                {
                                    foreach (var entity in copyToMirroredContainer.LabelEntities.OfType<RichTextEntity>())
                                    {
                                        if (entity.Value.Text == String.Empty)
                                        {
                                            ApplyFilteredTextPropertiesToEmptyLineModeEntity(fontProps, rtProps, entity);
                                            UpdateRichTextEntityDimensions(entity, zoneContainerRenderer);
                                        }
                                    }
                                    copyToMirroredContainer.ArrangeTextItems();

                                    if (copyToMirroredContainer.IsWiremarked)
                                    {
                                        copyToMirroredContainer.StartWireMark();
                                    }
                                }
                                ActiveRegion.EnsureEntitiesAreMirrorLinked(copyToLabelContent);
                            }
                        }
                    }
                }
            }
            if (zoneContainerEntity != null)
            {
                // Wiremarks are rebuilt last so they reflect the final arranged text.
                if (zoneContainerEntity.IsWiremarked)
                {
                    zoneContainerEntity.StartWireMark();
                }
            }
        }

        /// <summary>
        /// Builds the undo entry for a change. With duplicate ends in line mode, mirror-linked
        /// entities are added so that undo and redo restore both sides.
        /// </summary>
        private PropertiesChangedHistoryItem PropertiesChangedHistoryItem(AppChangedPropertiesEventArgs e)
        {
            PropertiesChangedHistoryItem retVal;
            if (IsLineMode && IsDuplicateEnds && e.Entities.Any() && e.Entities.First() is EntityWithDynamicProperties)
            {
                // For text entities, undo/redo stack will change line-mode entity properties
                // should also change the mirrored linked entity properties, otherwise undo/redo always
                // stays on line-mode entities
                // need to add the mirrored-linked entities to the list of entities
                var updatedEntities = new List<EntityBase>();
                foreach (var entity in e.Entities)
                {
                    // Every entity is cast to EntityWithDynamicProperties, although only the first
                    // entity was checked. A mixed selection would throw InvalidCastException.
                    var guids = ((EntityWithDynamicProperties)entity).GetMirrorLinkedEntityIds();
                    var zones = ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>();

                    updatedEntities.Add(entity);
                    foreach (var guid in guids)
                    {
                        var entityWithGuid = zones.SelectMany(x => x.LabelEntities).FirstOrDefault(y => y.ID == guid);
                        if (entityWithGuid != null)
                        {
                            updatedEntities.Add(entityWithGuid);
                        }
                    }
                }

                retVal = new PropertiesChangedHistoryItem(this, updatedEntities, e.PreviousState, e.NewState);
            }
            else
            {
                retVal = new PropertiesChangedHistoryItem(this, e.Entities, e.PreviousState, e.NewState);
            }

            return retVal;
        }
    }
}
