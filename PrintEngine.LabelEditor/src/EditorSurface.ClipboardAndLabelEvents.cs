#pragma warning disable CA2000 // Dispose objects before losing scope
#pragma warning disable CA1068 // CancellationToken parameters must come last

namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using Syranex.GS1;
    using BuildUDF;
    using Common.Framework.Extensions;
    using LabelEditor.CommandHistory;
    using Newtonsoft.Json.Linq;
    using PrintEngine.BarcodeLibrary;
    using PrintEngine.Common;
    using PrintEngine.DataProviders;
    using PrintEngine.LabelProperties;
    using PrintEngine.Renderers;
    using PrintEngine.Serialization;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.UDF.Logic;
    using StackedTextHelper = PrintEngine.Renderers.StackedTextHelper;
    using UserControl = System.Windows.Controls.UserControl;

    /// <summary>
    /// This is the Design Mode label editor.
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Pastes the clipboard shapes.
        /// </summary>
        /// <param name="lineMode">if set to <c>true</c> [line mode].</param>
        /// <param name="createdEntities">The created entities.</param>
        /// <param name="labelObjectsFromClipboard">The label objects from clipboard.</param>
        /// <param name="alreadyProcessed">The already processed.</param>
        /// <param name="activeLabel">The active label.</param>
        /// <returns>bool</returns>
        private bool PasteClipboardShapesForSameSideOfLabel(bool lineMode, List<EntityBase> createdEntities, IEnumerable<CopiedLabelObject> labelObjectsFromClipboard, EntityCollection alreadyProcessed, Label activeLabel, Dictionary<Guid, int> firstPasteLineByZone)
        {
            var fitsOnLabel = true;

            // Shapes still being edited are closed first, so their pending edits end up in their
            // own undo step and not in the paste.
            this.CloseOpenShapes();

            // Every undo item pushed below is grouped into a single change.
            using (this.DeclareChangeBlock())
            {
                var createdEntityList = new List<CommandHistory.CreatedEntity>();
                var firstPastedEntityLineNr = 0;

                if (lineMode)
                {
                    // The lowest line number among the copied rich text objects is the base that
                    // every pasted line is offset from. In line mode the clipboard must hold at
                    // least one RichTextEntity, because Min throws on an empty sequence.
                    firstPastedEntityLineNr = labelObjectsFromClipboard
                        .Select(x => x.LabelObject)
                        .OfType<RichTextEntity>()
                        .Select(x => x.LineNumber)
                        .Min();
                }

                // Pass 1: Paste all non duplicate objects.
                foreach (var labelObject in labelObjectsFromClipboard)
                {
                    ZoneContainerEntity zoneContainerEntity = null;
                    Guid? zoneId = null;

                    if (lineMode)
                    {
                        zoneContainerEntity = activeLabel.GetZoneContainerByIndex(labelObject.PrintZone);
                        zoneId = zoneContainerEntity != null ? zoneContainerEntity.ZoneId : Guid.Empty;

                        // Add stacked text properties first since we can't add wiremark info until entity exists.
                        var helper = new StackedTextHelper {Region = activeLabel.Region, LabelNumber = activeLabel.LabelNumber, ZoneId = zoneId.Value};

                        // Wiremark info is set up before the entity exists. The entity is added
                        // later in this pass and cannot carry that info itself.
                        if (labelObject.IsWiremarked)
                        {
                            if (helper.IsWiremarkMode)
                            {
                                ZoneContainerEntity zone = helper.Zone;

                                // The zone's last original text line is only ever raised, never
                                // lowered, so lines already marked as original in the target zone
                                // stay that way. The previous value is kept so undo can restore
                                // it.
                                if (zone != null && labelObject.LineNumberOfLastOriginalText > zone.LineNumberOfLastOriginalText)
                                {
                                    int previousValue = zone.LineNumberOfLastOriginalText;
                                    zone.LineNumberOfLastOriginalText = labelObject.LineNumberOfLastOriginalText;

                                    PushUndoItem(new ChangeWiremarkInfoHistoryItem(activeLabel.Region, activeLabel.LabelNumber, zoneId.Value, previousValue, zone.LineNumberOfLastOriginalText));
                                }
                            }
                            else
                            {
                                // The target zone is not yet in wiremark mode, so the copied
                                // wiremark settings are applied to it as a whole. A paste item is
                                // recorded so undo can remove them again.
                                labelObject.ZoneId = zoneId.Value;
                                StackedTextHelper.ApplyWiremarkInfo(activeLabel.Region, activeLabel.LabelNumber, labelObject.ZoneId, labelObject.IsWiremarked, labelObject.LineNumberOfLastOriginalText);
                                PushUndoItem(new PasteWiremarkInfoHistoryItem(activeLabel.Region, activeLabel.LabelNumber, labelObject.ZoneId, labelObject.LineNumberOfLastOriginalText));
                            }
                        }

                        helper.SetRotation(labelObject.Rotation);
                        helper.SetVerticalAlignment(labelObject.VerticalAlignment);
                    }

                    // An entity already in alreadyProcessed is skipped, so the same object is
                    // never added to the label twice. Its zone settings above are still applied.
                    if (alreadyProcessed.FindLabelEntity(labelObject.LabelObject.ID) == null)
                    {
                        AddLabelContentForClonedObject(activeLabel.Region, labelObject, activeLabel.LabelNumber, zoneId);
                        // Auto repeat length is rechecked after the content is added, because the
                        // new content can change it.
                        CheckAutoRepeatLengthForLabels(new[] { activeLabel.LabelNumber }, true);

                        var entityRenderer = RendererFactory.GetRenderer(labelObject.LabelObject.TypeId);
                        var bounds = entityRenderer.CalculateBounds(labelObject.LabelObject, true);

                        bounds = bounds.DotsToInches();
                        // A rotated zone turns the object around the zone's center, so the
                        // axis-aligned bounds can change shape. For example, a 2 x 1 box in a zone
                        // rotated 90 degrees becomes 1 x 2.
                        this.UpdateEntityBoundsWithParentRotation(labelObject.LabelObject, ref bounds);

                        var surface = new Rect(0, 0, activeLabel.CurrentPageSize.Width, activeLabel.CurrentPageSize.Height).DotsToInches();
                        if (lineMode)
                        {
                            //For vertical wiremark, zone width and height may be calculated wrongly.
                            //Currently set the rect size have zero width, so for vertical wiremark, this validation will return true.
                            bounds = new Rect(0, 0, bounds.Width, bounds.Height);
                        }

                        // The containment test allows a rounding tolerance, so bounds that
                        // overshoot the page only by rounding still count as fitting. A single
                        // object that does not fit makes the whole paste report false, but it is
                        // still pasted.
                        if (!surface.ContainsWithRound(bounds, 3))
                        {
                            fitsOnLabel = false;
                        }

                        if (lineMode)
                        {
                            var richTextEntity = labelObject.LabelObject as RichTextEntity;
                            if (firstPasteLineByZone.ContainsKey(zoneId.Value))
                            {
                                // Shift the line so the pasted lines keep their spacing but start
                                // at the zone's first paste line. For example, if the zone's first
                                // paste line is 5 and the lowest copied line is 2, a copied line 3
                                // becomes 6. Zones with no entry in firstPasteLineByZone keep
                                // their copied line numbers.
                                int lineIdInZone = firstPasteLineByZone[zoneId.Value] - firstPastedEntityLineNr;
                                richTextEntity.LineNumber += lineIdInZone;
                            }
                        }

                        // The range is cloned so that offsetting it does not shift the range held
                        // by the clipboard object. It is offset to start at the active label,
                        // matching the content added above.
                        var lr = labelObject.LabelRange.Clone();
                        lr.OffsetStartLabelTo(activeLabel.LabelNumber);
                        var createdEntity = new CommandHistory.CreatedEntity(activeLabel.Region, labelObject.LabelObject, lr, zoneId);
                        createdEntities.Add(createdEntity.LabelEntity);
                        createdEntityList.Add(createdEntity);
                    }
                }

                // One undo item covers every entity created in this pass. Inside the change block,
                // undo removes the whole paste at once. The item is pushed even when nothing new
                // was created.
                this.PushUndoItem(new CreateShapeHistoryItem(IsLineMode, createdEntityList));

                if (lineMode)
                {
                    // Duplicate lines are removed only after all entities exist. The deletion is
                    // pushed after the creation, so undo reverses them in that order.
                    var deletedEntities = DataProviders.LabelContentHelper.DeleteDuplicateLines(activeLabel.Region, createdEntities);

                    if (deletedEntities.Count > 0)
                    {
                        this.PushUndoItem(new CommandHistory.DeleteSelectionHistoryItem(deletedEntities));
                    }
                }
            }

            return fitsOnLabel;
        }

        /// <summary>
        /// Ares the zones incompatible for line mode pasting.
        /// </summary>
        /// <param name="labelObjectsFromClipboard">The label objects from clipboard.</param>
        /// <returns>bool</returns>
        private bool AreZonesIncompatibleForLineModePasting(IList<CopiedLabelObject> labelObjectsFromClipboard)
        {
            if (!this.IsLineMode)
            {
                return false;
            }

            // One group means everything was copied from a single label. Several groups mean a
            // multi-up copy, where each LayoutIndex picks the matching label.
            IEnumerable<IGrouping<int, CopiedLabelObject>> itemsByLayoutIndex =
                labelObjectsFromClipboard.GroupBy(o => o.LayoutIndex);

            var selectedLabelSurface = this.SelectedLabelSurfaces.FirstOrDefault();
            if (selectedLabelSurface != null)
            {
                if (itemsByLayoutIndex.Count() == 1)
                {
                    // Pasting into single-up label.

                    Label label = selectedLabelSurface.GetLabelForRegion(ActiveRegion);
                    foreach (var labelObject in labelObjectsFromClipboard)
                    {
                        if (label.GetPrintableZoneByRelativeIndex(labelObject.PrintZone) == null)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Pasting into multi-up label.

                    foreach (var itemGroup in itemsByLayoutIndex)
                    {
                        // The LayoutIndex recorded at copy time is used as an index into Labels,
                        // so the target surface needs at least as many labels as the source had.
                        if (itemGroup.Key >= selectedLabelSurface.Labels.Count())
                        {
                            return true;
                        }

                        var label = selectedLabelSurface.Labels[itemGroup.Key];

                        foreach (var labelObject in itemGroup)
                        {
                            if (label.GetPrintableZoneByRelativeIndex(labelObject.PrintZone) == null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the label content for cloned object.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="copiedLabelObject">The label entity.</param>
        /// <param name="startLabelNbr">The start label nbr.</param>
        /// <param name="zoneId">The zone id.</param>
        private static void AddLabelContentForClonedObject(Region region, CopiedLabelObject copiedLabelObject, int startLabelNbr, Guid? zoneId)
        {
            var entity = copiedLabelObject.LabelObject;
            entity.ParentRegion = region;

            // The range is cloned so the copied object's own range is left unchanged by the
            // offset.
            var clonedLabelRange = copiedLabelObject.LabelRange.Clone();
            clonedLabelRange.OffsetStartLabelTo(startLabelNbr);

            // The same entity instance is added to every label in the range, and to the zone when
            // one is given.
            foreach (var labelNbr in clonedLabelRange.Labels)
            {
                if (zoneId.HasValue)
                {
                    region.AddLabelEntity(entity, labelNbr, zoneId.Value);
                }
                else
                {
                    region.AddLabelEntity(entity, labelNbr);
                }
            }
        }

        /// <summary>
        /// Can the user copy the selected items to the clipboard?
        /// </summary>
        /// <param name="clipboardType">set to Label Objects if standard label object copy is enabled, set to Template Objects if a Template Object is included</param>
        /// <returns>true=copy enabled, false=copy not enabled</returns>
        private bool CanCopySelectedObjectsToClipboard(out ClipboardTypes clipboardType)
        {
            clipboardType = ClipboardTypes.None;

            var canCut = false;   // Can't paste unless something was copied, so assume false until proven otherwise.
            if (this.SelectedLabelSurfaceNumbers.Count == 0)
            {
                return false;
            }

            //   Are there multiple selected labels?
            //   --------------------------------------------------
            if (this.SelectedLabelSurfaceNumbers.Count > 1)
            {
                return false;
            }

            var activeLabelSurface = this.SelectedLabelSurfaces?.FirstOrDefault();
            if (activeLabelSurface == null)
            {
                return false;
            }

            // clipboardType is set to LabelObjects for a label that has a selection, unless an
            // earlier label already raised it. A placeholder or pick-list object raises it to TemplateObjects.
            foreach (var label in activeLabelSurface.Labels)
            {
                if (label.SelectionGroup.Shapes.Count > 0)
                {
                    if (clipboardType != ClipboardTypes.TemplateObjects)
                    {
                        clipboardType = ClipboardTypes.LabelObjects;
                    }

                    foreach (var shape in label.SelectionGroup.Shapes)
                    {
                        // One placeholder or pick-list object is enough to make the whole
                        // selection copy as template objects.
                        if (((ShapeBase)shape).LabelEntity.IsPlaceholderOrHasPickList())
                        {
                            clipboardType = ClipboardTypes.TemplateObjects;
                        }
                    }

                    canCut = true;
                }
            }

            return canCut;
        }

        /// <summary>
        /// Can the user copy the selected label to the clipboard?
        /// </summary>
        /// <returns>true=copy enabled, false=copy not enabled</returns>
        private bool CanCopySelectedLabelToClipboard()
        {
            var canCopyLabel = false;   // Can't copy unless something was copied, so assume false until proven otherwise.

            // Copy is allowed only when some region has non-empty content. Every region is
            // checked, not just the selected surface.
            if (this.SelectedLabelSurfaceNumbers.Count > 0)
            {
                canCopyLabel = true;

                // Are all objects on all label surfaces empty?
                var allEmpty = true;
                foreach (var labelSurface in this.SelectedLabelSurfaceNumbers)
                {
                    if (!canCopyLabel)
                    {
                        break;
                    }

                    // Get Region for Label Surface selected (Single View)
                    foreach (var region in this.Regions)
                    {
                        if (!region.LabelContents.IsAllContentEmpty())
                        {
                            allEmpty = false;
                        }
                    }
                }

                // If all objects on the label are empty, then don't allow the label to be copied to the clipboard.
                if (canCopyLabel)
                {
                    if (allEmpty)
                    {
                        canCopyLabel = false;
                    }
                }
            }

            return canCopyLabel;
        }

        /// <summary>
        /// Determines the objects (graphic, text, etc.) to copy currently selected in the label surface.
        /// </summary>
        /// <param name="onlySelectedObjects">if set to <c>true</c> [only selected objects].</param>
        /// <returns>List&lt;CopiedLabelObject&gt;.</returns>
        private List<CopiedLabelObject> GetLabelObjectsToCopy(bool onlySelectedObjects)
        {
            var labelObjectsFound = new List<CopiedLabelObject>();
            var matchedLabelObjects = new Dictionary<EntityBase, CopiedLabelObject>();

            foreach (LabelSurface surface in this.SelectedLabelSurfaces)
            {
                // index counts labels within a surface and becomes LayoutIndex, which paste uses
                // as an index into Labels.
                var index = 0;
                foreach (Label label in surface.Labels)
                {
                    IList<IShape> shapesToCopy;

                    if (onlySelectedObjects)
                    {
                        shapesToCopy = label.SelectionGroup.Shapes;
                    }
                    else
                    {
                        shapesToCopy = label.GetShapes().ToList();
                    }

                    for (var i = 0; i < shapesToCopy.Count; i++)
                    {
                        // Edits still in progress are committed so the clone holds the current
                        // text.
                        shapesToCopy[i].CommitEditingChanges();

                        var foundEntities = new List<EntityBase>();
                        foundEntities.AddRange(shapesToCopy[i].GetLabelObjects());

                        foreach (var entity in foundEntities)
                        {
                            // An entity already met on an earlier label is not cloned again.
                            // Instead, the first copy object is cloned with its range reset to
                            // this label, so a shared entity gives one copy object per label it
                            // sits on.
                            if (matchedLabelObjects.ContainsKey(entity))
                            {
                                var existingLabelObject = matchedLabelObjects[entity];
                                existingLabelObject.ResetRange(existingLabelObject.LabelNumber);
                                var clone = existingLabelObject.Clone();
                                clone.ResetRange(label.LabelNumber);
                                clone.LabelNumber = label.LabelNumber;
                                labelObjectsFound.Add(clone);
                            }
                            else
                            {
                                var labelObject = new CopiedLabelObject();
                                labelObject.LayoutIndex = index;
                                labelObject.LabelObject = UdfObjectOperations.CloneLabelEntityForClipboard(entity);
                                labelObject.LabelRange = label.Region.LabelContents.GetLabelRange(entity);
                                labelObject.LabelNumber = label.LabelNumber; // Simply indicates that the prototype is on this label, not what labels it should be repeated on.
                                // The print zone is stored as a relative index, so paste can find
                                // the matching zone on a different label.
                                labelObject.PrintZone = label.FindClosestPrintZoneRelativeIndex(shapesToCopy[i].BoundsInDots);

                                if (IsLineMode)
                                {
                                    var stackedTextShape = shapesToCopy[i] as IStackedTextShape;

                                    if (stackedTextShape == null)
                                    {
                                        // A line shape is usually a child of the stacked text, so
                                        // the parent group is tried when the shape itself is not
                                        // one.
                                        stackedTextShape = shapesToCopy[i].ParentGroup as IStackedTextShape;
                                    }

                                    if (stackedTextShape != null)
                                    {
                                        // Zone wiremark settings are captured only in wiremark
                                        // mode. Alignment and rotation are captured for any
                                        // stacked text.
                                        if (stackedTextShape.IsWiremarkMode)
                                        {
                                            var zone = stackedTextShape.GetZoneContainer();
                                            labelObject.ZoneId = zone.ZoneId;
                                            labelObject.IsWiremarked = zone.IsWiremarked;
                                            labelObject.LineNumberOfLastOriginalText = zone.LineNumberOfLastOriginalText;
                                        }

                                        labelObject.VerticalAlignment = stackedTextShape.VerticalAlignment;
                                        labelObject.Rotation = stackedTextShape.Rotation;
                                    }
                                }

                                labelObjectsFound.Add(labelObject);
                                matchedLabelObjects.Add(entity, labelObject);
                            }
                        }
                    }

                    index += 1;
                }
            }

            // OrderBy is stable, so objects from the same label keep the order they were found in.
            return labelObjectsFound.OrderBy(o => o.LabelNumber).ToList();
        }

        /// <summary>
        /// Updates the entity bounds with parent rotation.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="entityBounds">The entity bounds.</param>
        private void UpdateEntityBoundsWithParentRotation(EntityBase entity, ref Rect entityBounds)
        {
            // Only a zone container parent adds rotation. Other parents leave the bounds
            // unchanged.
            if (entity.Parent != null && entity.Parent is ZoneContainerEntity)
            {
                var zoneContainerEntity = entity.Parent as ZoneContainerEntity;
                double parentZoneRotation = zoneContainerEntity.Rotation;
                var parentZoneCenter = zoneContainerEntity.ZoneBounds.GetCenter();
                var parentZoneRotationTransform = new RotateTransform(parentZoneRotation, parentZoneCenter.X, parentZoneCenter.Y);
                entityBounds = parentZoneRotationTransform.TransformBounds(entityBounds);
            }
        }


        /// <summary>
        /// Listen for selection changed and unselected changed to refresh the single view when needed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void SelectedLabelSurfaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals from the selection force a remeasure. Additions only raise the
            // property change.
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                this.InvalidateMeasure();
            }

            this.NotifyPropertyChanged("SingleViewVisibleLabelNumber");
        }

        /// <summary>
        /// Handles the KeyDown event of the TextEditBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void TextEditBox_KeyDown(object sender, KeyEventArgs e)
        {
            bool isAltDown = (Keyboard.Modifiers & ModifierKeys.Alt) > 0;
            bool isCtrlDown = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            bool isKeyZ = e.Key == Key.Z;
            // Ctrl+Z with Alt held is not treated as undo.
            if (isCtrlDown && !isAltDown && isKeyZ)
            {
                // Ensure the Undo applies in chunks and not for individual characters
                this.CloseOpenShapes();
            }
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the RichTextEditBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void RichTextEditBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (this.IsLineMode)
            {
                // User typed a stacked text line.  Since new lines can affect all labels, you can't
                // undo any actions, or the text of a stacked text becomes corrupted.  So, until this
                // bug is resolved, simply clear the redo stack here.
                this.UndoHistory.ClearRedoStack();
            }
        }

        /// <summary>
        /// Determines whether [is virtual key] [the specified key].
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if [is virtual key] [the specified key]; otherwise, <c>false</c>.</returns>
        private static bool IsVirtualKey(Key key)
        {
            // Table returned by Label.GetVirtualKey
            var keys = new[]
                       {
                           Key.Left, Key.LeftShift, Key.LeftCtrl, Key.LeftAlt, Key.Right, Key.RightShift, 
                           Key.RightCtrl, Key.RightAlt, Key.Up, Key.Down, Key.Escape, Key.Home, Key.End, Key.Prior, Key.Next
                       };

            // Linear search over a small fixed set of keys. The array is rebuilt on every call.
            return keys.Contains(key);
        }

        /// <summary>
        /// Listen for resizes and moves of objects.  Added for undo/redo support.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionResizedEventArgs"/> instance containing the event data.</param>
        private void Label_SelectedObjectResized(object sender, SelectionResizedEventArgs e)
        {
            this.SelectionProperties.Reload();

            // If there is a source of the event then it's the RichTextShape,
            // so the history can be controlled by a property.
            var richTextShape = e.OriginalSource as RichTextShape;
            // With no RichTextShape as the source, history is always recorded. With one, its
            // DefaultHistoryEnabled decides.
            if ((richTextShape != null && richTextShape.DefaultHistoryEnabled) || richTextShape == null)
            {
                if (e.ResizedObjects != null)
                {
                    // Ignore items that don't resize.
                    var moved = e.ResizedObjects.Where(r => r.HasChanges()).ToList();

                    if (moved.Any())
                    {
                        this.PushUndoItem(new ResizeSelectionHistoryItem(moved, this));
                    }
                }
            }

            if (this.IsRunningTemplate)
            {
                this.SetAllPrintableVisuals();
            }
        }

        /// <summary>
        /// Listen for modified text of zone content or asset text.  Added for undo/redo support.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ShapeTextChangedEventArgs"/> instance containing the event data.</param>
        private void Label_ShapeTextChanged(object sender, ShapeTextChangedEventArgs e)
        {
            // The source is cast directly, so this handler expects a RichTextShape as the original
            // source.
            if (!((RichTextShape)e.OriginalSource).DefaultHistoryEnabled)
            {
                return;
            }

            if (e.IsModified || e.IsFormattingModified)
            {
                using (this.DeclareChangeBlock())
                {
                    this.PushUndoItem(new ShapeTextChangedHistoryItem(e.TextEntity, e.PreviousText.Clone(), e.NewText.Clone(), e.LabelNumber));

                    if (this.IsLineMode && this.IsDuplicateEnds && e.TextEntity != null)
                    {
                        // With duplicate ends in line mode, every mirror-linked line gets the same
                        // text and its own undo item, so undo restores both ends.
                        var contents = e.TextEntity.GetMirrorLinkedEntityIds();
                        var containers = this.ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>();
                        foreach (var id in contents)
                        {
                            var ent = containers.SelectMany(x => x.LabelEntities).FirstOrDefault(y => y.ID == id);
                            if (ent != null)
                            {
                                PushUndoItem(new ShapeTextChangedHistoryItem((RichTextEntity)ent, e.PreviousText.Clone(), e.NewText.Clone(), e.LabelNumber));
                                // A template copies its hint text, or an empty string when there
                                // is none, instead of the value.
                                if (e.TextEntity.IsTemplate)
                                {
                                    ((RichTextEntity)ent).Value.Text = e.TextEntity.HintText != null ? e.TextEntity.HintText.Text : string.Empty;
                                }
                                else
                                {
                                    ((RichTextEntity)ent).Value = e.TextEntity.Value;
                                }

                                ((RichTextEntity)ent).AutoFit = e.TextEntity.AutoFit;
                                RichTextShape shape = null;
                                if (GetShapesForEntity(ent).OfType<RichTextShape>().Count() > 0)
                                {
                                    shape = GetShapesForEntity(ent).OfType<RichTextShape>().FirstOrDefault();
                                    shape.OnLabelEntityPropertyChanged();
                                    ent.Height = e.TextEntity.Height;
                                }
                                var zoneContainer = (ZoneContainerEntity)ent.Parent;
                                var stackedTextShape = shape?.GetParentStackedTextShape();
                                // The zone's lines are recomputed and rearranged after the text
                                // change, because the new height can move the other lines.
                                zoneContainer.AddRemoveLinesToStackedText(false);
                                zoneContainer.ArrangeTextItems();
                                UpdateShapes(new List<EntityBase>() { ent, zoneContainer });
                            }
                        }
                    }

                    // A non-template entity whose text became empty is deleted unless it is set to
                    // keep empty text. The zone's last original line is stored with the deletion
                    // so undo can restore the wiremark state.
                    if (!e.TextEntity.PreserveOnEmptyText && string.IsNullOrEmpty(e.NewText.Text) && !e.TextEntity.IsTemplate)
                    {
                        Region region = e.Region;
                        Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(e.TextEntity);
                        int? lineNbrOfLastOriginalText = null;

                        if (IsLineMode)
                        {
                            ZoneContainerEntity zone = region.LabelContents.Find(e.LabelNumber).LabelEntities.FindZoneContainer(zoneId.Value);

                            if (zone != null && zone.IsWiremarked)
                            {
                                lineNbrOfLastOriginalText = zone.LineNumberOfLastOriginalText;
                            }
                        }

                        var deleteUndoItem = new CommandHistory.DeleteSelectionHistoryItem(e.TextEntity, region, e.LabelNumber, zoneId, lineNbrOfLastOriginalText, true);
                        this.PushUndoItem(deleteUndoItem);
                    }

                    var relatedEntities = ObjectCopiesHelper.GetRelatedEntities(this.LabelDesign, e.TextEntity);

                    var historyItemEntities = new List<ShapeTextChangedEntity>();
                    foreach (var entry in relatedEntities.OfType<RichTextEntity>())
                    {
                        // Each related entity gets its own clone, so later edits to one do not
                        // change the others.
                        var newText = e.TextEntity.Value.Clone();
                        historyItemEntities.Add(new ShapeTextChangedEntity(entry, entry.Value, newText, entry.Contents.FirstOrDefault()?.LabelNumber));
                        entry.Value = newText;
                        entry.Width = e.TextEntity.Width;
                        entry.Height = e.TextEntity.Height;

                        var parent = entry.ParentZoneContainer;
                        if (parent != null)
                        {
                            if (parent.IsWiremarked)
                            {
                                parent.UpdateWiremarkLinkedEntitiesText(entry);
                            }
                        }
                    }

                    // The related shapes are refreshed and recorded only when there were related
                    // entities.
                    if (relatedEntities.Any())
                    {
                        this.UpdateShapes(relatedEntities);
                        this.PushUndoItem(new ShapeTextChangedHistoryItem(historyItemEntities));
                    }
                }
            }
        }
        /// <summary>
        /// Listen for when new text editing is finished because you clicked ouside the shape.  This code
        /// is added to support undoing from empty shapes to empty shapes.  You need the ability to delete the
        /// empty created shapes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Label_ShapeEditingClosed(object sender, RoutedEventArgs e)
        {
            // If the source is a RichTextShape, and the modification included the addition of text.
            if (e.OriginalSource is RichTextShape)
            {
                var shape = e.OriginalSource as RichTextShape;

                // This applies only while the initialization block is open. An empty non-template
                // shape has its changes cleared, so undo never leaves an empty created shape
                // behind.
                if (this.HasOpenChangeBlock(EditorSurface.InitializationUndoHistoryBlockKey))
                {
                    if (string.IsNullOrEmpty(shape.UdfRichText.Value.Text) && !shape.LabelEntity.IsTemplate)
                    {
                        this.ClearChanges();
                    }

                    this.EndChange(EditorSurface.InitializationUndoHistoryBlockKey);
                }
            }
        }

        /// <summary>
        /// Listen for when objects are moved.  Used for undo/redo support.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionMovedEventArgs"/> instance containing the event data.</param>
        private void Label_SelectedObjectMoved(object sender, SelectionMovedEventArgs e)
        {
            this.SelectionProperties.Reload();

            this.PushUndoItem(new CommandHistory.MoveSelectionHistoryItem(e.MovedObjects, this));
        }

        /// <summary>
        /// Listen for when Shape objects are created.  Used for undo/redo support.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ShapeCreatedEventArgs"/> instance containing the event data.</param>
        private void Label_ShapeCreated(object sender, ShapeCreatedEventArgs e)
        {
            if (e != null)
            {
                // Non-template shapes are not recorded while only template items may change.
                if (!this.CanChangeNonTemplateItems && !e.NewShape.LabelEntity.IsTemplate)
                {
                    return;
                }

                // Valid data-bound shapes get no creation undo item.
                if (e.NewShape.IsValidDataBoundObject)
                {
                    return;
                }

                using (this.DeclareChangeBlock())
                {
                    var labelEntity = e.NewShape.LabelEntity;
                    var region = e.NewShape.Region;
                    var labelNumber = e.NewShape.OwnerLabelNumber;
                    Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);

                    this.PushUndoItem(new CreateShapeHistoryItem(this.IsLineMode, region, labelEntity, labelNumber, zoneId, true));
                }
            }
        }

        /// <summary>
        /// Handles the ImageChanged event of the Label control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ImageChangedEventArgs"/> instance containing the event data.</param>
        private void Label_ImageChanged(object sender, ImageChangedEventArgs e)
        {
            this.SelectionProperties.Reload();

            if (e.ImageShape != null)
            {
                // Other shapes showing the same image are updated too, not just the one that
                // changed.
                this.UpdateAllRelatedShapes(e.ImageShape);
            }
        }
    }
}
