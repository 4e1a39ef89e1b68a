/*
 * Copies the selected shapes of the active region onto a list of label numbers, either as clones
 * on a newly inserted label or as the same entities added to further label contents, then records
 * undo items and reselects the result. CopyObjectsNoSplit first fills in missing label contents in
 * every region. It then walks each selected shape, places it directly or into the matching zone
 * container line, and handles mirrored duplicate-end entities and wiremark bookkeeping. Finally it
 * selects the last target label and may open a copied text for editing. RemoveCopiedObects takes
 * an entity back off given label numbers and records one undo item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.DataProviders;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface
    {
        #region Copy Connected Objects
        /// <summary>
        /// Copies the objects.
        /// </summary>
        /// <param name="labelNumbers">The label numbers.</param>
        /// <param name="createNewLabel">true if new labels are to be created in each window label row, false for making copies of the objects on the selected label number(s).</param>
        public void CopyObjectsNoSplit(IList<int> labelNumbers, bool createNewLabel)
        {
            // An empty list ends the call before anything is closed or changed; the rest of the
            // method reads labelNumbers.Last(), Min() and Max(), which need at least one entry.
            if (labelNumbers.Count == 0) return;

            // Check if open shapes
            RichTextEntity initialShapeToOpenForEdit = null;
            // Whether any shape was open is taken before CloseOpenShapes runs below; at the end it
            // decides whether the copied text is only selected or also reopened for editing.
            bool isOpenShapes = FindOpenShapes().Any();

            LabelSurface surface = null;
            // Finds the surface holding the current shape selection. The break only leaves the
            // inner loop, so when several selected surfaces have selected shapes the last one
            // scanned is kept; with none, surface stays null and no shapes are copied.
            foreach (LabelSurface allSurface in this.SelectedLabelSurfaces)
            {
                foreach (Label label in allSurface.Labels)
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        surface = allSurface;
                        break;
                    }
            }

            CloseOpenShapes();

            // The content, entity and undo changes below happen inside one change block;
            // UpdateLabelsToUdf for the copied range and the reselection run after it closes.
            using (this.DeclareChangeBlock())
            {
                // first create empty label content where children shapes do not exist.
                int currentFirstNumber = surface != null && surface.Labels.Count > 0 ? surface.Labels[0].LabelNumber : 0;
                // max is the last entry of labelNumbers, not its largest; for {3, 4, 5} it is 5.
                int max = labelNumbers[labelNumbers.Count() - 1];

                foreach (Region region in LabelDesign.Regions)
                {
                    // Every number from the source label up to max gets content in every region,
                    // including numbers that are not targets; with source 2 and max 5, contents 2,
                    // 3, 4 and 5 are checked.
                    for (int index = currentFirstNumber; index <= max; index++)
                    {
                        LabelContent content = region.LabelContents.Find(index);
                        if (content == null)
                        {
                            // In line mode a missing content is inserted from the source label's
                            // content; otherwise an empty content is created.
                            if(IsLineMode)
                            {
                                region.LabelContents.InsertLabelFromLabel(region, currentFirstNumber, index);
                            }
                            else
                            {
                                region.LabelContents.CreateLabelContent(index);
                            }
                           
                        }
                        else if (index > currentFirstNumber && this.IsLineMode)
                        {
                            int? labelLength = region.LabelContents.Find(currentFirstNumber).OverrideLabelLength;
                            if (labelLength.HasValue) // create new label
                            {
                                ZoneContainerEntity sourceZoneCont =
                                    region.LabelContents.Find(currentFirstNumber).LabelEntities.FirstOrDefault(
                                        ent => ent is ZoneContainerEntity) as ZoneContainerEntity;

                                ZoneContainerEntity zone =
                                    content.LabelEntities.FirstOrDefault(
                                        ent => ent is ZoneContainerEntity) as ZoneContainerEntity;

                                if (zone != null)
                                {
                                    if (zone.LabelEntities.All(
                                            ent => string.IsNullOrWhiteSpace(((RichTextEntity)ent).Value.Text)))
                                    {
                                        zone.DuplicateLines(sourceZoneCont);
                                    }
                                }
                            }
                        }
                    }

                    // In line mode, when the active region generates empty contents, one more
                    // content past max is inserted from the source label in each region; with max
                    // 5 that is label 6. The flag is read from ActiveRegion, not from the region
                    // being filled.
                    if (this.IsLineMode && this.ActiveRegion.GenerateEmptyLabelContents)
                    {
                        if (region.LabelContents.Find(max + 1) == null)
                            region.LabelContents.InsertLabelFromLabel(region, currentFirstNumber, max + 1);
                    }
                }

                // With createNewLabel a label is inserted at the first target number; otherwise
                // template items are added to every label from the smallest to the largest target.
                if (createNewLabel)
                {
                    InsertLabel(labelNumbers.First(), true, null, false);
                }
                else
                {
                    UdfObjectOperations.AddTemplateItemsToNewLabels(this.LabelDesign, labelNumbers.Min(), labelNumbers.Max(), this.IsLineMode);
                }

                // Only labels in the active region copy their selected shapes; labels of other
                // regions on the same surface are skipped.
                if (surface != null)
                foreach (Label label in surface.Labels)
                {
                    if (label.Region == this.ActiveRegion)
                    {
                        foreach (IShape shape in label.SelectionGroup.Shapes)
                        {
                            bool shouldCopyShape = true;
                            var containerShape = shape.ParentGroup as IStackedTextShape;
                            var isRtfShape = shape as IRichTextShape;
                            var isWiremarkMode = containerShape != null && containerShape.IsWiremarkMode;
                            if (isRtfShape != null && isWiremarkMode && isRtfShape.UdfRichText.LineNumber > (containerShape.LabelEntity as ZoneContainerEntity).LineNumberOfLastOriginalText)
                            {
                                shouldCopyShape = false;
                            }

                            if (shouldCopyShape)
                            {
                                // Without createNewLabel the shape's own entity object, not a
                                // copy, is added to the target labels; only the createNewLabel
                                // branch clones it.
                                EntityBase newEntity = shape.LabelEntity;
                                Guid? parentZoneId = default(Guid?);

                                if (newEntity == null) continue;

                                if (IsLineMode && shape.ParentGroup != null)
                                {
                                    // In line mode a shape inside a zone keeps its zone id, which
                                    // routes it into the same zone container on each target label
                                    // instead of through AddLabelEntity.
                                    parentZoneId = shape.ParentGroup.ZoneId;
                                }

                                // remove an item with the same template object id on all label numbers
                                RemoveTemplateObjects(label.Region, newEntity.TemplateObjectId, labelNumbers.ToArray());

                                if (createNewLabel)
                                {
                                    // A clone is detached from its data binding and, if it is rich
                                    // text, remembered so its copy on the last target label can be
                                    // selected at the end; a later clone overwrites an earlier
                                    // one.
                                    newEntity = newEntity.Clone();

                                    var dbEntity = newEntity as IDataBoundEntity;
                                    if (dbEntity != null)
                                        dbEntity.Unbind();
                                    if (newEntity is RichTextEntity)
                                        initialShapeToOpenForEdit = newEntity as RichTextEntity;
                                }

                                if (parentZoneId != null)
                                {
                                    // For each target content the matching zone container gets the
                                    // text at the same line number: an empty line slot receives it
                                    // at index LineNumber, an occupied slot is replaced unless it
                                    // already holds this entity. The container is then
                                    // rewiremarked when wiremarked, otherwise rearranged; targets
                                    // without content are skipped.
                                    foreach (var labelNumber in labelNumbers)
                                    {
                                        var newRichText = newEntity as RichTextEntity;
                                        var lc = label.Region.LabelContents.Find(labelNumber);
                                        if (lc != null)
                                        {
                                            var copyToContainer = lc.LabelEntities.FindZoneContainer(parentZoneId.Value);
                                            var richText = copyToContainer.LabelEntities.Where(e => (e as RichTextEntity).LineNumber == newRichText.LineNumber).SingleOrDefault();

                                            if (richText == null)
                                            {
                                                copyToContainer.LabelEntities.Insert(newRichText.LineNumber, newRichText);
                                                if (copyToContainer.IsWiremarked)
                                                    copyToContainer.StartWireMark();
                                                else
                                                {
                                                    copyToContainer.ArrangeTextItems();
                                                }
                                            }
                                            else
                                            {
                                                int index = copyToContainer.LabelEntities.IndexOf(richText);
                                                if (index != -1 && copyToContainer.LabelEntities[index] != newEntity)
                                                {
                                                    copyToContainer.LabelEntities[index] = newEntity;
                                                    if (copyToContainer.IsWiremarked)
                                                        copyToContainer.StartWireMark();
                                                    else
                                                    {
                                                        copyToContainer.ArrangeTextItems();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Gaps are filled with duplicates of label 0 for every number
                                    // from 1 up to, but not including, the last target; with last
                                    // 4, labels 1, 2 and 3 are created if missing.
                                    int last = labelNumbers.Last();
                                    for (int i = 1; i < last; i++)
                                    {
                                        if (label.Region.LabelContents.Find(i) == null)
                                        {
                                            ActiveRegion.DuplicateLineModeLabel(0, i, true);
                                        }
                                    }
                                }
                                else
                                {
                                    label.Region.AddLabelEntity(newEntity, labelNumbers.ToArray());
                                }

                                // When the entity now has one content per target and there is more
                                // than one target, the smallest number is removed from the
                                // caller's list itself; with {2, 3, 4} and three contents it
                                // becomes {3, 4}. The shortened list is used by the undo item, the
                                // following shapes, the row count and the final selection.
                                if (newEntity.Contents.Count() == labelNumbers.Count && labelNumbers.Count > 1)
                                {
                                    labelNumbers.Remove(labelNumbers.Min());
                                }

                                // Each copied entity gets its own undo item over the remaining
                                // label numbers.
                                PushUndoItem(new CopyLabelContentCustomRangeHistoryItem(label.Region, newEntity, labelNumbers.ToArray()));

                                if (IsLineMode && isRtfShape != null)
                                {
                                    foreach (var labelNumber in labelNumbers)
                                    {
                                        // The wiremark record uses the source shape's container
                                        // for every label number and records the same value as old
                                        // and new last original line.
                                        var container = (((shape.LabelEntity as RichTextEntity)).ParentZoneContainer);
                                        if (container != null && container.IsWiremarked)
                                        {
                                            PushUndoItem(new ChangeWiremarkInfoHistoryItem(label.Region, labelNumber, container.ZoneId, container.LineNumberOfLastOriginalText, container.LineNumberOfLastOriginalText));
                                        }
                                    }
                                }

                                if (IsLineMode)
                                {
                                    // After each line-mode copy, the lines DeleteDuplicateLines
                                    // removes for the source entity are pushed as one undo item.
                                    var deleted = LabelContentHelper.DeleteDuplicateLines(label.Region, shape.LabelEntity);
                                    PushUndoItem(new DeleteSelectionHistoryItem(deleted));
                                }
                            }

                            if (shouldCopyShape && IsDuplicateEnds)
                            {
                                // With duplicate ends on, the entities mirror-linked to this shape
                                // go through the same remove, clone, add and undo steps, but are
                                // always added through AddLabelEntity, with the parent zone id in
                                // line mode.
                                var duplicatedLinkedEntities = this.GetMirrorLinkedEntitiesFromShape(shape);

                                foreach (var duplicatedEntity in duplicatedLinkedEntities)
                                {
                                    EntityBase newEntity = duplicatedEntity;
                                    if (newEntity != null)
                                    {
                                        Guid? parentZoneId = default(Guid?);

                                        if (IsLineMode && shape.ParentGroup != null)
                                        {
                                            // The zone id comes from the linked entity's own
                                            // parent zone container, not from the selected
                                            // shape's.
                                            parentZoneId = ((newEntity.Parent as ZoneContainerEntity)).ZoneId;
                                        }

                                        // remove an item with the same template object id on all label numbers
                                        RemoveTemplateObjects(label.Region, newEntity.TemplateObjectId, labelNumbers.ToArray());

                                        if (createNewLabel)
                                        {
                                            newEntity = newEntity.Clone();

                                            var dbEntity = newEntity as IDataBoundEntity;
                                            if (dbEntity != null)
                                                dbEntity.Unbind();
                                            if (newEntity is RichTextEntity)
                                                initialShapeToOpenForEdit = newEntity as RichTextEntity;
                                        }

                                        if (parentZoneId != null)
                                        {
                                            label.Region.AddLabelEntity(newEntity, labelNumbers.ToArray(), parentZoneId.Value);
                                        }
                                        else
                                        {
                                            label.Region.AddLabelEntity(newEntity, labelNumbers.ToArray());
                                        }

                                        if (newEntity.Contents.Count() == labelNumbers.Count && labelNumbers.Count > 1)
                                        {
                                            labelNumbers.Remove(labelNumbers.Min());
                                        }

                                        PushUndoItem(new CopyLabelContentCustomRangeHistoryItem(label.Region, newEntity, labelNumbers.ToArray()));

                                        if (IsLineMode && isRtfShape != null)
                                        {
                                            Guid containerZoneId = containerShape.ZoneId;

                                            foreach (var labelNumber in labelNumbers)
                                            {
                                                var container = label.Region.GetZoneContainer(containerZoneId, labelNumber, false);
                                                if (container != null && container.IsWiremarked && isRtfShape.UdfRichText.LineNumber > container.LineNumberOfLastOriginalText)
                                                {
                                                    int oldLastOriginalLine = container.LineNumberOfLastOriginalText;
                                                    container.LineNumberOfLastOriginalText = isRtfShape.UdfRichText.LineNumber;
                                                    PushUndoItem(new ChangeWiremarkInfoHistoryItem(label.Region, labelNumber, containerZoneId, oldLastOriginalLine, container.LineNumberOfLastOriginalText));
                                                }
                                            }
                                        }

                                        if (IsLineMode)
                                        {
                                            var deleted = LabelContentHelper.DeleteDuplicateLines(label.Region, newEntity);
                                            PushUndoItem(new DeleteSelectionHistoryItem(deleted));
                                        }
                                    }
                                }
                            }
                        }

                        if (IsDuplicateEnds)
                        {
                            var srcContainer = label.GetZoneContainerByIndex(0);
                            var destContainer = label.GetZoneContainerByIndex(1);

                            for(int i= 0; i < srcContainer.LabelEntities.OfType<RichTextEntity>().Count(); i++)
                            {
                                var srcRichText = srcContainer.LabelEntities.OfType<RichTextEntity>().Where(a => a.LineNumber == i).FirstOrDefault();
                                var destRichText = destContainer.LabelEntities.OfType<RichTextEntity>().Where(a => a.LineNumber == i).FirstOrDefault();

                                if(srcRichText != null && destRichText != null)
                                {
                                    srcRichText.SetProperty("MirrorLinksToEntities", destRichText.ID.ToString());
                                    destRichText.SetProperty("MirrorLinksToEntities", srcRichText.ID.ToString());
                                }
                            }
                        }

                        if (IsLineMode)
                        {
                            // this is a hack because when we copy a ricthtext with virtualization
                            // the positions will be populated later and
                            // when we call ShapeSelectedMetadata.FromShape, the x/y/width/height will be zero
                            var selectionState = SelectionState.GetSelectionState(this);
                            this.UpdateLabelsToUdf();
                            SelectionState.RestoreSelection(this, selectionState);
                        }
                    }
                }

                // The row count undo item uses the list length after any removals above.
                int count = labelNumbers.Count;
                PushUndoItem(new ChangeDisplayRowCountHistoryItem(this, count));
            }


            // The copied range is pushed to UDF after the change block closes; the list still has
            // an entry here because removals stop at one.
            if (labelNumbers.Count > 0)
            {
                UpdateLabelsToUdf(labelNumbers.Min(), labelNumbers.Max());
            }

            // The surface for the last target becomes the only selected surface and is navigated
            // to.
            var lastLabelSelected = GetLabelSurfaceFromLabelNumber(labelNumbers.Last());

            this.DeselectAllLabelSurfaces();
            this.SelectLabelSurface(lastLabelSelected);

            GoToLabel(lastLabelSelected.LabelSurfaceNumber);
            // A cloned text is found on the last surface and selected; it is opened for editing
            // only when shapes were open before the copy. Without a clone, line mode opens the
            // first line of the first stacked text on the first label instead.
            if (initialShapeToOpenForEdit != null)
            {
                foreach (var label in lastLabelSelected.Labels)
                {
                    var copiedShape = label.FindShapeByLabelEntity(initialShapeToOpenForEdit);
                    if (copiedShape != null)
                    {
                        label.SelectLabel();
                        label.SelectTheShape(copiedShape);

                        if(!isOpenShapes)
                            break;

                        copiedShape.OpenForEditing();

                        break;
                    }
                }
            }
            else if (this.IsLineMode)
            {
                var lastShape = lastLabelSelected.Labels.First().Children.OfType<StackedTextShape>().FirstOrDefault();
                if (lastShape != null)
                    lastShape.OpenFirstLineForEdit();
            }

            // Auto repeat lengths are checked for the possibly shortened list of target labels.
            CheckAutoRepeatLengthForLabels(labelNumbers, true);
        }

        /// <summary>
        /// Removes the copied objects.
        /// </summary>
        /// <param name="labelNumbers">The label numbers.</param>
        /// <param name="entity">The entity.</param>
        public void RemoveCopiedObects(IList<int> labelNumbers, EntityBase entity)
        {
            // The entity is removed from the given label numbers of its own region; one undo item
            // records the entity and those numbers before the labels are pushed to UDF.
            Region region = entity.ParentRegion;
            // delete connected objects
            region.RemoveLabelEntity(entity, labelNumbers, true, false);

            if (IsLineMode)
            {
                // In line mode a blank clone takes the removed text's place so the zone keeps its
                // line slots; non-text entities get no clone.
                var cloneText = entity.Clone() as RichTextEntity;
                if (cloneText != null)
                {
                    cloneText.Value.Text = string.Empty;
                    AddEntityToZoneContainer(cloneText, labelNumbers);
                }
            }

            PushUndoItem(new RemoveObjectsCustomRangeHistoryItem(region, entity, labelNumbers.ToArray()));
            UpdateLabelsToUdf();
        }
        #endregion
    }
}
