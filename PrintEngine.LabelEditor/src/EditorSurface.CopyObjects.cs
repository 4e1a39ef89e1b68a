/*
 * Copies label objects from source labels onto other label numbers in the surface's design, and
 * pushes an undo item for each change. CopyObjects works from the user's selection. It picks a
 * source surface, may ask the host whether to split linked objects, and prepares or inserts the
 * target labels. It then adds each selected entity to them, refreshes the view, selects the last
 * target and can reopen a text editor. CopyAllObjects copies every object on a given surface as a
 * shared (linked) entity or an unbound clone, empties and refills line-mode zones, and carries
 * stacked-text settings across. BarcodeAndHumanReadableTextPairing then points copied barcodes at
 * their copied text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PrintEngine.DataProviders;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Copies every object of each label on labelSurface onto the labels in labelNumbers. When
        /// copyLinked is true, the same entity instance is added to the targets; otherwise each
        /// entity is cloned and unbound first. Example: labelNumbers {4, 4, 6} is reduced to {4,
        /// 6}, so every step below runs once per distinct target.
        /// </summary>
        private void CopyAllObjects(LabelSurface labelSurface, IList<int> labelNumbers, bool copyLinked)
        {
            // removed duplicates
            var labelNumbersToCopy = labelNumbers.Distinct().ToArray();

            // All edits and undo pushes below happen inside the change block, which the using
            // statement disposes even if a step throws.
            using (DeclareChangeBlock())
            {
                foreach (Label label in labelSurface.Labels)
                {
                    // Collects the objects of every shape on this source label; it is later
                    // replaced by the list of entities that were actually added.
                    List<EntityBase> entities = new List<EntityBase>();
                    foreach (IShape shape in label.GetShapes())
                    {
                        var stackedText = shape as IStackedTextShape;
                        if (stackedText != null)
                        {
                            // A stacked text in wiremark mode supplies its objects through
                            // GetLabelObjectsWithoutWiremarkDuplicates; every other shape uses
                            // GetLabelObjects.
                            if (stackedText.IsWiremarkMode)
                                entities.AddRange(stackedText.GetLabelObjectsWithoutWiremarkDuplicates());
                            else
                                entities.AddRange(shape.GetLabelObjects());
                        }
                        else
                            entities.AddRange(shape.GetLabelObjects());
                    }

                    var udfRegion = label.Region;
                    var cloneEntityList = new List<EntityBase>();
                    // Maps each source entity that takes part in a barcode/human-readable link to
                    // the entity added to the targets, so the links can be redirected once the
                    // whole label is copied.
                    var duplicateEntityList = new Dictionary<EntityBase, EntityBase>();
                    // Zone container IDs already emptied during this label's pass, so a later
                    // entity of the same zone does not wipe out an earlier entity's copy.
                    var processedZoneIds = new List<Guid>();

                    foreach (var clonedEntity in entities)
                    {
                        var currClonedEntity = (EntityBase)null;
                        // Runs for each entity before its copy is added, with the distinct target
                        // numbers, whether or not the copy is linked.
                        RemoveTemplateObjects(udfRegion, clonedEntity.TemplateObjectId, labelNumbersToCopy);

                        if (copyLinked == true)
                        {
                            // Linked copy: the original instance itself is added to the targets,
                            // so it is shared by the source and every target label.
                            currClonedEntity = clonedEntity;
                        }
                        else
                        {
                            // Unlinked copy: a clone is added instead and, if it is data bound,
                            // unbound.
                            currClonedEntity = clonedEntity.Clone();

                            //UnBind the cloned object
                            var boundClonedDataObject = currClonedEntity as IDataBoundEntity;
                            if (boundClonedDataObject != null)
                                boundClonedDataObject.Unbind();
                        }
                        // cloneEntityList holds exactly what was added, in source order, for the
                        // duplicate-line cleanup after the loop.
                        cloneEntityList.Add(currClonedEntity);

                        // check for human-readable text
                        if (clonedEntity.HasHumanReadableEntities())
                        {
                            // Both barcodes that own human-readable text and texts that belong to
                            // a barcode are recorded, so the pairing step can find both halves of
                            // a link.
                            duplicateEntityList.Add(clonedEntity, currClonedEntity);
                        }
                        // Barcode where the parent text might not be pasted
                        else if (BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(clonedEntity))
                        {
                            duplicateEntityList.Add(clonedEntity, currClonedEntity);
                        }

                        Guid? zoneId = null;
                        if (IsLineMode)
                        {
                            // Only line mode looks up a zone; outside it every entity takes the
                            // plain AddLabelEntity path without a zone.
                            zoneId = udfRegion.LabelContents.FindZoneIdByLabelEntity(clonedEntity);
                        }

                        if (zoneId.HasValue)
                        {
                            foreach (int labelNumber in labelNumbersToCopy)
                            {
                                ZoneContainerEntity zoneContainer = udfRegion.GetZoneContainer(zoneId.Value, labelNumber, true);
                                // The entities are copied into a list first because
                                // RemoveLabelEntity changes LabelEntities while the loop runs.
                                List<EntityBase> entitiesToRemove = zoneContainer.LabelEntities.ToList();
                                // Only the first entity of each zone clears that zone on the
                                // targets. Example: a source zone with lines A and B — A empties
                                // the target zones and is added, then B is added beside it without
                                // clearing.
                                if (!processedZoneIds.Contains(zoneContainer.ID))
                                {
                                    foreach (var entityToRemove in entitiesToRemove)
                                    {
                                        zoneContainer.RemoveLabelEntity(entityToRemove);
                                    }
                                    processedZoneIds.Add(zoneContainer.ID);
                                }
                            }

                            // One call adds the entity into the zone on every distinct target
                            // label.
                            udfRegion.AddLabelEntity(currClonedEntity, labelNumbersToCopy, zoneId.Value);

                            foreach (int labelNumber in labelNumbersToCopy)
                            {
                                var zoneContainer = udfRegion.GetZoneContainer(zoneId.Value, labelNumber, true);
                                // Each child is re-parented to its container, and the container's
                                // LineNumberOfLastOriginalText is reset from
                                // GetLastUsedLineNumber; the loop treats each child as a
                                // RichTextEntity.
                                foreach (RichTextEntity containerChild in zoneContainer.LabelEntities)
                                {
                                    containerChild.Parent = zoneContainer;

                                    zoneContainer.LineNumberOfLastOriginalText = zoneContainer.GetLastUsedLineNumber();
                                }
                            }
                        }
                        else
                        {
                            udfRegion.AddLabelEntity(currClonedEntity, labelNumbersToCopy);
                        }

                        // One undo item per copied entity, holding the region, the entity added
                        // and the distinct target numbers.
                        PushUndoItem(new CopyObjectsCustomRangeHistoryItem(udfRegion, currClonedEntity, labelNumbersToCopy));
                    }

                    // Runs after every entity of this label has been added, so both a barcode's
                    // copy and its text's copy are already in the map.
                    BarcodeAndHumanReadableTextPairing(duplicateEntityList);

                    entities = cloneEntityList;

                    if (IsLineMode)
                    {
                        // Duplicate-line removal works on the added entities rather than the
                        // source ones. An undo item is pushed only when something was deleted.
                        var del = LabelContentHelper.DeleteDuplicateLines(udfRegion, entities);

                        if (del != null && del.Count > 0)
                            PushUndoItem(new DeleteSelectionHistoryItem(del));
                    }

                    if (IsLineMode)
                    {
                        // Despite its name, the loop variable runs over all of the label's zones;
                        // only StackedText zones are handled.
                        foreach (var stackedText in label.Zones)
                        {
                            if (stackedText.Type == ZoneType.StackedText)
                            {
                                // Source container on this label; when it is null, the zone has
                                // nothing to carry over.
                                ZoneContainerEntity template = udfRegion.GetZoneContainer(stackedText.Id, label.LabelNumber, false);

                                if (template != null)
                                {
                                    var copiedRotation = template.Rotation;
                                    var copiedVAlignment = template.VerticalAlignment;
                                    // The source zone's wiremark state is read once, through a
                                    // helper bound to the source label number.
                                    var copiedWirePageMode = new StackedTextHelper { ZoneId = template.ZoneId, Region = udfRegion, LabelNumber = label.LabelNumber }.IsWiremarkMode;

                                    foreach (var currLabelNumber in labelNumbersToCopy)
                                    {
                                        ZoneContainerEntity copy = udfRegion.GetZoneContainer(stackedText.Id, currLabelNumber, true);
                                        var newRotation = copy.Rotation;

                                        // Rotation and vertical alignment are written, and
                                        // recorded for undo, only when the target value differs
                                        // from the source.
                                        if (copiedRotation != newRotation)
                                        {
                                            copy.Rotation = copiedRotation;
                                            PushUndoItem(new RotateLineModeHistoryItem(udfRegion,
                                               currLabelNumber,
                                               copiedRotation,
                                               copy.ZoneId));
                                        }

                                        var newVAlignment = copy.VerticalAlignment;

                                        if (copiedVAlignment != newVAlignment)
                                        {
                                            copy.VerticalAlignment = copiedVAlignment;
                                            PushUndoItem(new VerticalAlignmentLineModeHistoryItem(udfRegion,
                                               currLabelNumber,
                                               copiedVAlignment,
                                               copy.ZoneId));
                                        }

                                        // When the source zone is in wiremark mode, each target
                                        // zone has wiremark mode stopped if it is already on and
                                        // then restarted. The undo item gets a callback that
                                        // applies DefaultProperties to the entities it creates.
                                        if (copiedWirePageMode)
                                        {
                                            StackedTextHelper wiremark = new StackedTextHelper();

                                            wiremark.ZoneId = stackedText.Id;
                                            wiremark.Region = udfRegion;
                                            wiremark.LabelNumber = currLabelNumber;

                                            Action<EntityBase> onEntitiyCreated = x => DefaultProperties.Apply(x);
                                            if (wiremark.IsWiremarkMode) wiremark.StopWiremarkMode();
                                            wiremark.Zone.StartWireMark();
                                            PushUndoItem(new AddWiremarkInfoHistoryItem(udfRegion, currLabelNumber, stackedText.Id, onEntitiyCreated));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redirects barcode/text links on the copies. For each barcode key whose copy is also a
        /// barcode, it looks up the human-readable text linked to the original barcode. If that
        /// text was copied too, the copy barcode's list is replaced by just the copied text's ID,
        /// with an undo item. Example: barcode B linked to text T, copied to B2 and T2, leaves B2
        /// with [T2.ID]. If T was not copied, B2 is untouched.
        /// </summary>
        public void BarcodeAndHumanReadableTextPairing(Dictionary<EntityBase, EntityBase> entityPairings)
        {
            foreach (var barcode in entityPairings.Keys.OfType<BarcodeEntity>())
            {
                EntityBase pairedEntity = null;
                if (entityPairings.TryGetValue(barcode, out pairedEntity))
                {
                    BarcodeEntity pairedBarcode = pairedEntity as BarcodeEntity;
                    if (pairedBarcode != null)
                    {
                        // Only the first associated text is considered, and it is cast to
                        // RichTextEntity.
                        var htmlEntity = (RichTextEntity)BarcodeHumanReadableEntitiesHelper.GetHumanReadableTextAssociatedToEntityList(new List<EntityBase> { barcode }).FirstOrDefault();
                        if (htmlEntity != null )
                        {
                            EntityBase pairedHtmlEntity = null;
                            if (entityPairings.TryGetValue(htmlEntity, out pairedHtmlEntity))
                            {
                                // The old IDs are copied before Clear so that the undo item keeps
                                // the previous list.
                                List<Guid> oldHtmlEntities = new List<Guid>(pairedBarcode.HumanReadableEntities);
                                pairedBarcode.HumanReadableEntities.Clear();
                                pairedBarcode.HumanReadableEntities.Add(pairedHtmlEntity.ID);
                                PushUndoItem(new BarcodeHumanReadableEntitiesChangedHistoryItem(pairedBarcode, oldHtmlEntities, new List<Guid>(pairedBarcode.HumanReadableEntities)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CopyObjects method copies the selected objects onto the specified labels. 
        /// </summary>
        /// <param name="labelNumbers">Collection of target label numbers</param>
        /// <param name="createNewLabel">Boolean Indicates if new labels are inserted for the copies</param>
        public void CopyObjects(IList<int> labelNumbers, bool createNewLabel)
        {
            // An empty target list does nothing, not even closing open editors.
            if (labelNumbers.Count == 0)
                return;
            RichTextEntity textEntity = null;
            // Records whether any shape was being edited before CloseOpenShapes runs, so a copied
            // text is reopened for editing only in that case.
            bool isEditorOpen = FindOpenShapes().Any();

            LabelSurface userSelectedLabelSurface = null;

            // The break leaves only the inner loop. When several selected surfaces have selected
            // shapes, the last one in SelectedLabelSurfaces becomes the source.
            foreach (LabelSurface labelSurface in SelectedLabelSurfaces)
            {
                foreach (Label label in labelSurface.Labels)
                {
                    if (label.SelectionGroup.Shapes.Count > 0)
                    {
                        userSelectedLabelSurface = labelSurface;
                        break;
                    }
                }
            }

            if (userSelectedLabelSurface == null)
                return;

            // Open editors are closed only once a source surface is known.
            CloseOpenShapes();

            using (DeclareChangeBlock())
            {
                // For each source label, the wiremark-mode stacked texts that hold a selected
                // rich-text line. After copying, they are used to switch wiremark mode on for the
                // target labels.
                var wiremarkByLabel = new Dictionary<Label, List<IStackedTextShape>>();
                // The method returned above when no selected label surface has a selected shape,
                // so userSelectedLabelSurface is set here.
                foreach (var label in userSelectedLabelSurface.Labels)
                {
                    var wireMarksForLabel = new List<IStackedTextShape>();
                    foreach (var currShape in label.SelectionGroup.Shapes)
                    {
                        var stackedText = currShape.ParentGroup as IStackedTextShape;
 
                        // Each stacked text is listed once per label, however many of its lines
                        // are selected.
                        if (currShape is IRichTextShape && stackedText != null && stackedText.IsWiremarkMode && !wireMarksForLabel.Contains(stackedText))
                        {
                            wireMarksForLabel.Add(stackedText);
                        }
                    }
                    wiremarkByLabel.Add(label, wireMarksForLabel);
                }

                bool splitLinkedObject = true;
                // The host is asked about splitting only when some selected linked shape is not a
                // valid data-bound object. With no handler attached, splitting stays on; a handler
                // turns it off by leaving EnableSplitLinkedObject false.
                var shapelist = GetSelectedLinkedShapes().Where(shape => !shape.IsValidDataBoundObject).ToList();
                if (shapelist.Any())
                {
                    if (OnSplitLinkedObjects != null)
                    {
                        AskAppSplitLinkedObjectArgs eventArgs = new AskAppSplitLinkedObjectArgs();
                        OnSplitLinkedObjects(this, eventArgs);
                        if (!eventArgs.EnableSplitLinkedObject)
                        {
                            splitLinkedObject = false;
                        }
                    }
                }
                else
                {
                    // We dont want to ask user at all
                    splitLinkedObject = false;
                }

                // When copying onto existing labels, the selected linked shapes are split up
                // front. With new labels, splitting happens per entity through the clone further
                // down.
                if (!createNewLabel && splitLinkedObject == true)
                {
                    SplitSelectedLinkedShapeInternal();
                }

                // createNewLabel inserts one label at the first target number. Otherwise, template
                // items are added across the range from the lowest to the highest target, e.g.
                // targets {7, 3, 5} cover 3 to 7.
                if (createNewLabel)
                {
                    // Inserting new label
                    InsertLabel(labelNumbers.First(), true);
                }
                else
                {
                    UdfObjectOperations.AddTemplateItemsToNewLabels(LabelDesign,
                        labelNumbers.Min(),
                        labelNumbers.Max(),
                        IsLineMode);
                }

                foreach (Label currentLabel in userSelectedLabelSurface.Labels)
                {
                    // Only labels in the active region are copied from.
                    if (currentLabel.Region != ActiveRegion)
                        continue;

                    foreach (var currShape in currentLabel.SelectionGroup.Shapes)
                    {
                        var isNotOnProhibitedLine = true;
                        var stackedText = currShape.ParentGroup as IStackedTextShape;
                        var richText = currShape as IRichTextShape;

                        var hasEnabledWireMark = stackedText != null && stackedText.IsWiremarkMode;

                        if (richText != null && hasEnabledWireMark && richText.UdfRichText.LineNumber > stackedText.LastWiremarkLineNumber)
                        {
                            isNotOnProhibitedLine = false;
                        }

                        if (isNotOnProhibitedLine == false)
                            continue;

                        var entity = currShape.LabelEntity;
                        if (entity == null)
                            continue;

                        Guid? selectedZoneId = null;

                        // In line mode, a shape inside a group is added into that group's zone on
                        // the targets.
                        if (IsLineMode && currShape.ParentGroup != null)
                        {
                            selectedZoneId = currShape.ParentGroup.ZoneId;
                        }

                        // Gets a fresh array of the current targets, which an earlier shape may
                        // already have reduced.
                        RemoveTemplateObjects(currentLabel.Region, entity.TemplateObjectId, labelNumbers.ToArray());

                        if (createNewLabel && splitLinkedObject == true)
                        {
                            // The entity is cloned and unbound only when new labels are inserted
                            // and splitting is on; otherwise the same entity is added. The last
                            // rich-text clone is kept in textEntity so that its shape can be
                            // selected afterwards.
                            entity = entity.Clone();

                            //UnBind the cloned object
                            var boundClonedDataObject = entity as IDataBoundEntity;
                            if (boundClonedDataObject != null)
                                boundClonedDataObject.Unbind();

                            var textEntityTemp = entity as RichTextEntity;
                            if (textEntityTemp != null)
                            {
                                textEntity = textEntityTemp;
                            }
                        }

                        if (selectedZoneId.HasValue)
                        {                           
                            currentLabel.Region.AddLabelContent(entity, labelNumbers.ToArray(), selectedZoneId.Value);
                        }
                        else
                        {
                            currentLabel.Region.AddLabelContent(entity, labelNumbers.ToArray());
                        }

                        // If only one label is selected - spawn labels! otherwise only spawn the number of labels that were selected!
                        if (entity.Contents.Count() == labelNumbers.Count && labelNumbers.Count > 1)
                        {
                            // This removes the lowest target from the caller's own list, so later
                            // shapes, undo items, the refresh range and the final selection all
                            // use the reduced list. Example: targets [2, 3, 4] and an entity with
                            // three contents leave [3, 4]. Removal needs more than one number, so
                            // the list never becomes empty.
                            labelNumbers.Remove(labelNumbers.Min());
                        }

                        // The undo item records the target list after any reduction above.
                        PushUndoItem(new CopyLabelContentCustomRangeHistoryItem(currentLabel.Region, entity, labelNumbers.ToArray()));

                        if (IsLineMode && richText != null)
                        {
                            var zoneId = stackedText.ZoneId;
                            foreach (var currentLabelNumber in labelNumbers)
                            {
                                // after pasting we need to update the original text in case the linenumber is bigger than before. 
                                var zoneContainer = currentLabel.Region.GetZoneContainer(zoneId, currentLabelNumber, false);
                                // The boundary only grows: it is raised to the pasted line number
                                // when that number is larger, and the old value goes into the undo
                                // item.
                                if (zoneContainer != null && zoneContainer.IsWiremarked && richText.UdfRichText.LineNumber > zoneContainer.LineNumberOfLastOriginalText)
                                {
                                    var lastLineNumber = zoneContainer.LineNumberOfLastOriginalText;
                                    zoneContainer.LineNumberOfLastOriginalText =  richText.UdfRichText.LineNumber;
                                    PushUndoItem(new ChangeWiremarkInfoHistoryItem(currentLabel.Region, currentLabelNumber, zoneId, lastLineNumber, zoneContainer.LineNumberOfLastOriginalText));
                                }
                            }
                        }

                        if (IsLineMode)
                        {
                            // Duplicate lines are removed using the source shape's entity, and an
                            // undo item is pushed for whatever was returned.
                            var del = LabelContentHelper.DeleteDuplicateLines(currentLabel.Region, currShape.LabelEntity);
                            PushUndoItem(new DeleteSelectionHistoryItem(del));
                        }
                    }

                    if (IsLineMode)
                    {
                        // UpdateLabelsToUdf rebuilds the labels, so the selection is captured
                        // before and restored after.
                        var old = SelectionState.GetSelectionState(this);

                        UpdateLabelsToUdf();

                        SelectionState.RestoreSelection(this, old);
                    }

                    // For each wiremark recorded on this source label, every target label that has
                    // contents and is not yet in wiremark mode gets wiremark mode started, with
                    // default properties applied to created entities and an undo item pushed.
                    foreach (var wiremarkOnTheLabel in wiremarkByLabel[currentLabel])
                    {
                        foreach (var labelNumber in labelNumbers)
                        {
                            var wiremarkForNewLabel = new StackedTextHelper
                            {
                                Region = currentLabel.Region,
                                ZoneId = wiremarkOnTheLabel.ZoneId,
                                LabelNumber = labelNumber
                            };
                            
                            if (currentLabel.Region.LabelContents.Find(labelNumber) != null && !wiremarkForNewLabel.IsWiremarkMode)
                            {
                                wiremarkForNewLabel.StartWiremarkMode((x) => DefaultProperties.Apply(x));
                                PushUndoItem(new StartWiremarkModeHistoryItem(currentLabel.Region, labelNumber, wiremarkOnTheLabel.ZoneId, true));
                            }
                        }
                    }
                }
                {
                    {
                        // After all labels are done, displayed labels are added to match the
                        // design, and the row-count difference is recorded for undo.
                        int diff = AddLabelsToMatchUdf();
                        // push undo history event
                        PushUndoItem(new CommandHistory.ChangeDisplayRowCountHistoryItem(this, diff));
                    }
                }
            }

            if (labelNumbers.Count > 0)
            {
                // Refreshes only the span from the lowest to the highest remaining target.
                UpdateLabelsToUdf(labelNumbers.Min(), labelNumbers.Max());
            }

            // Selecting the last target label surface
            LabelSurface newSelectedLabelSurface =
                GetLabelSurfaceFromLabelNumber(labelNumbers.Last());

            // The surface of the last remaining target becomes the only selection and is scrolled
            // into view.
            DeselectAllLabelSurfaces();
            SelectLabelSurface(newSelectedLabelSurface);
            GoToLabel(newSelectedLabelSurface.LabelSurfaceNumber);

            if (textEntity != null)
            {
                // The copied text's shape is selected on the first label of the new surface where
                // it is found, and is opened for editing only if an editor was open before the
                // copy.
                foreach (Label selectedLabel in newSelectedLabelSurface.Labels)
                {
                    IShape createdShape = selectedLabel.FindShapeByLabelEntity(textEntity);

                    // Only open if editor was open before the copy! otherwise it will open (if selected) automatically when clicked! - we don't want that... 
                    if (createdShape != null)
                    {
                        selectedLabel.SelectLabel();
                        selectedLabel.SelectTheShape(createdShape);
                        if (isEditorOpen)
                        {
                            createdShape.OpenForEditing();
                        }
                        break;
                    }
                }
            }
            else if (IsLineMode)
            {
                // Without a copied text, line mode opens the first line of the first stacked-text
                // shape on the first label of the selected surface.
                var textbox = newSelectedLabelSurface.Labels.First().Children.OfType<StackedTextShape>().FirstOrDefault();
                if (textbox != null)
                    textbox.OpenFirstLineForEdit();
            }

            // Auto-repeat lengths are checked over the final, possibly reduced, target list.
            CheckAutoRepeatLengthForLabels(labelNumbers, true);
        }
    }
}
