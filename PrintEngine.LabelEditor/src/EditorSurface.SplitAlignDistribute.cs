/*
 * Runs the editor surface's editing commands on labels: select-all, delete, splitting linked
 * entities (one entity shared by several labels) into independent copies, locking, aligning,
 * centering, z-order and equal-space distribution. Commands read the selection from
 * SelectionManager, SelectionProperties or the labels' selection groups. They change entities
 * through the Regions collected from the label surfaces, record undo items inside
 * DeclareChangeBlock, and write label data back with UpdateLabelsToUdf. A split first passes
 * through a public entry point that may ask the host through OnSplitLinkedObjects, then
 * SplitLinkedObjectsWithDeleteInternal removes the entity from a label range and may re-add a
 * clone. Distribution moves the selected entities, then repeats per label for the entities related
 * to them.
 */
namespace PrintEngine.LabelEditor
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Documents;
    using PrintEngine.LabelProperties;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.BuildUDF;
    using static System.Windows.Forms.AxHost;
    using PrintEngine.Common.Framework;
    using PrintEngine.Common.Framework.Extensions;

    public partial class EditorSurface
    {
        /// <summary>
        ///     Gets or sets the active region.
        /// </summary>
        public Region ActiveRegion { get; set; }

        /// <summary>
        /// Gets the total number of label surfaces.
        /// </summary>
        public int TotalNumberOfLabels
        {
            // Counts only LabelSurface children whose LabelNumber is above zero. The distribute
            // commands use this count as the upper bound when they walk label numbers 1 to N.
            get
            {
                return this.InternalChildren.OfType<LabelSurface>().Where(x => x.LabelNumber > 0).Count();
            }
        }

        /// <summary>
        /// Gets the regions
        /// </summary>
        public IEnumerable<Region> Regions
        {
            get
            {
                // Many labels share a region, so Distinct collapses the duplicates and nulls are
                // dropped. The order is that of first occurrence across surfaces and labels.
                // SelectAllShapesOnSelectedLabels treats index 0 as the front and index 1 as the
                // back.
                return this.InternalChildren.OfType<LabelSurface>().SelectMany(ls => ls.Labels).Select(l => l.Region).Where(r => r != null).Distinct();
            }
        }

        /// <summary>
        /// This function selects all shapes on the current selected label (surface)
        /// </summary>
        /// <param name="onlyVisibleLabels"> Only select all shapes that are visible, not those that are hidden from view</param>
        public void SelectAllShapesOnSelectedLabels(bool onlyVisibleLabels)
        {

            // Selection-changed notifications are held back while many entities are selected one
            // by one, so listeners do not react to each single selection.
            using (SelectionChangedController.SuppressSelectionChanged())
            {

                foreach (var labelNumber in SelectedLabelSurfaceNumbers)
                {
                    // Starts at -1 so that the first increment gives 0, the index of the first
                    // region in Regions.
                    int regionIndex = -1;
                    foreach (var region in Regions)
                    {
                        regionIndex++;

                        bool isVisible = true;
                        // With a single-side view, only region 0 is visible for Front and only
                        // region 1 for Back; every other index counts as hidden. Example: in the
                        // Back view, region index 0 gives isVisible false and region index 1 gives
                        // true.
                        if (LabelSurfaceViewType != LabelSurfaceViewType.Both)
                        {
                            isVisible = (regionIndex == 0 && LabelSurfaceViewType == LabelSurfaceViewType.Front) ||
                                (regionIndex == 1 && LabelSurfaceViewType == LabelSurfaceViewType.Back);
                        }

                        // When onlyVisibleLabels is false, every region is processed whatever the
                        // view type.
                        if (!onlyVisibleLabels || isVisible)
                        {
                            var content = region.LabelContents.Find(labelNumber);
                            if (content != null)
                            {
                                var entities = content.LabelEntities.GetNonContainerEntities();

                                // Cross-zone, non-unique data-bound entities that are already
                                // selected on this label are collected first, so that at most one
                                // entity per DataSchemeId is selected by the loop below.
                                var selectedCrossZoneEntities = entities.Where(x => SelectionManager.IsEntitySelectedOnLabel(x, labelNumber, region) && IsCrossZoneNonUniqueDataBoundEntity(x)).OfType<IDataBoundEntity>().ToList();

                                foreach (var entity in entities)
                                {
                                    var dataBoundEntity = entity as IDataBoundEntity;
                                    var isCrossZoneEntity = IsCrossZoneNonUniqueDataBoundEntity(entity);

                                    // Skips a cross-zone entity whose data scheme already has a
                                    // selected member. Example: two cross-zone entities share
                                    // DataSchemeId 5 and the first is already selected, so the
                                    // second is left unselected.
                                    if (isCrossZoneEntity && selectedCrossZoneEntities.Any(x => x.DataSchemeId == dataBoundEntity.DataSchemeId))
                                    {
                                        continue;
                                    }

                                    if (SelectionManager.IsEntitySelectedOnLabel(entity, labelNumber, region) == false)
                                    {
                                        // While a template is being edited, an entity's CanSelect
                                        // flag is ignored and every entity can be selected.
                                        if (IsEditingTemplate || entity.CanSelect)
                                        {
                                            SelectionManager.SelectLabelEntity(entity, labelNumber, region);
                                            if (isCrossZoneEntity)
                                            {
                                                // Adding the newly selected entity here makes any
                                                // later entity with the same DataSchemeId hit the
                                                // skip above.
                                                selectedCrossZoneEntities.Add(dataBoundEntity);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Min and Max of the selected label numbers span every label touched. Nothing is
                // written if no label surface is selected.
                if (SelectedLabelSurfaceNumbers.Count > 0)
                {
                    UpdateLabelsToUdf(SelectedLabelSurfaceNumbers.Min(), SelectedLabelSurfaceNumbers.Max());
                }
            }
        }

        /// <summary>
        /// Does nothing while the current tool has registered a mouse press. Otherwise it deletes
        /// the selected objects when they can be deleted and falls back to deleting whole labels.
        /// </summary>
        public void DeleteItems()
        {
            if (Label.CurrentTool.GotMouseDown == false)
            {
                if (CanDeleteSelectedObjects())
                {
                    DeleteSelectedObjects(true);
                }
                else
                {
                    DeleteLabels();
                }
            }
        }

        /// <summary>
        /// This function splits the selected multi-shape objected on selected label
        /// </summary>
        public void SplitSelectedLinkedShape(bool IsNeedUserConfirmation = true)
        {
            // The host is asked only when at least one linked shape is selected and a handler is
            // attached. Without a handler the split goes ahead, and the split stops if the handler
            // leaves EnableSplitLinkedObject false.
            if (IsNeedUserConfirmation && GetSelectedLinkedShapes().ToList().Any())
            {
                if (OnSplitLinkedObjects != null)
                {
                    AskAppSplitLinkedObjectArgs e = new AskAppSplitLinkedObjectArgs();
                    OnSplitLinkedObjects(this, e);

                    if (!e.EnableSplitLinkedObject)
                    {
                        return;
                    }
                }
            }
            // Calls the internal split directly, so the per-entity prompt in
            // SplitLinkedObjectsWithDelete is not raised a second time.
            this.SplitSelectedLinkedShapeInternal();
        }

        /// <summary>
        /// This function splits the selected multi-shape objected on selected label
        /// </summary>
        private void SplitSelectedLinkedShapeInternal()
        {
            // The selection is captured before splitting because the split deselects the original
            // entity. UpdateSplitLinkedEntity then maps each original to its clone so that the
            // restore reselects the clones.
            SelectionState selectionState = SelectionState.GetSelectionState(this);

            // ToList takes a snapshot, because each split changes the selection that
            // GetSelectedLinkedShapes reads.
            foreach (var shape in GetSelectedLinkedShapes().ToList())
            {
                var oldEntity = shape.LabelEntity;

                if (oldEntity == null)
                {
                    continue;
                }

                int labelNumber = shape.OwnerLabelNumber;

               // Start and end label are both the owner label, so only that label's use of the
               // entity is detached. deleteSplitObject is false, so the clone is added back in its
               // place.
               var newEntity = SplitLinkedObjectsWithDeleteInternal(shape.Region, shape.LabelEntity, labelNumber, labelNumber, false);

                if (newEntity != null)
                {
                    selectionState.UpdateSplitLinkedEntity(labelNumber, oldEntity, newEntity);
                }
            }

            // The label data is written before the selection is restored, and OnSelectionChanged
            // is raised once after all shapes are split.
            UpdateLabelsToUdf();
            SelectionState.RestoreSelection(this, selectionState);
            OnSelectionChanged();
        }

        /// <summary>
        /// Looks the entity up by id in each region and splits it on the given label within the
        /// entity's ParentRegion. This goes through the public split, so the host may be asked once
        /// for each region that holds the entity.
        /// </summary>
        public void SplitErrorStateLinkedShapes(int labelNumber, Guid entityId)
        {
            foreach(var region in Regions)
            {
                var labelEntity = region.LabelEntities.FindLabelEntity(entityId);

                if (labelEntity == null)
                {
                    continue;
                }

                var entityRegion = labelEntity.ParentRegion;

                SplitLinkedObjectsWithDelete(entityRegion, labelEntity, labelNumber, labelNumber, false);
            }
        }

        /// <summary>
        /// This function splits the selected multi-shape objected on selected label
        /// </summary>
        public void SplitSelectedLinkedObjectsAndDelete()
        {
            // All removals fall into one change block. Only entities used by more than one label
            // in their region are detached from the selected label. deleteSplitObject is true, so
            // no clone is re-added and the host is not asked.
            using (DeclareChangeBlock())
            {
                foreach (var surface in SelectedLabelSurfaces)
                {
                    foreach (var label in surface.Labels)
                    {
                        foreach (var shape in label.SelectionGroup.Shapes)
                        {
                            if (label.Region.GetLabelEntityLabelCount(shape.LabelEntity) > 1)
                            {
                                SplitLinkedObjectsWithDelete(label.Region, shape.LabelEntity, label.LabelNumber, label.LabelNumber, true);
                            }
                        }
                    }
                }
            }

            UpdateLabelsToUdf();
        }

        /// <summary>
        /// True only when TryGetSelectedLinkedShape finds a linked shape and its start and end
        /// label numbers match. Example: a selection spanning labels 2 to 4 gives false even when a
        /// linked shape was found.
        /// </summary>
        public bool CanSplitSelectedLinkedObjects()
        {
            bool result = false;
            IShape shape = null;
            int startLabelNumber = 0;
            int endLabelNumber = 0;

            result = TryGetSelectedLinkedShape(out shape, out startLabelNumber, out endLabelNumber);

            // don't allow to split selected shape with multiple selected labels for now
            if (startLabelNumber != endLabelNumber)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Splits the entity on one label within ActiveRegion and writes the labels back. It
        /// returns the clone, or null when the host declined.
        /// </summary>
        public EntityBase SplitLinkedShape(int labelNumber, EntityBase entity)
        {
            var newEntity = this.SplitLinkedObjectsWithDelete(ActiveRegion, entity, labelNumber, labelNumber, false);
            UpdateLabelsToUdf();

            return newEntity;
        }

        /// <summary>
        /// The host is asked only when a split copy is to be kept; a split with deleteSplitObject
        /// true never asks. It returns null when the host declines, and otherwise returns the
        /// result of the internal split.
        /// </summary>
        public EntityBase SplitLinkedObjectsWithDelete(Region region, EntityBase labelEntity,
            int startLabel, int endLabel, bool deleteSplitObject)
        {
            if (OnSplitLinkedObjects != null && !deleteSplitObject)
            {
                AskAppSplitLinkedObjectArgs e = new AskAppSplitLinkedObjectArgs();
                OnSplitLinkedObjects(this, e);

                if (!e.EnableSplitLinkedObject)
                {
                    return null;
                }
            }

            return SplitLinkedObjectsWithDeleteInternal(region, labelEntity, startLabel, endLabel, deleteSplitObject);
        }

        /// <summary>
        /// Clones the entity, deselects and removes the original on labels startLabel to endLabel,
        /// and re-adds the clone on that range unless deleteSplitObject is true. It unbinds the
        /// clone's data and recalculates the position of a rotated clone. A delete undo item and a
        /// create undo item are pushed. The clone is returned even when it was not added.
        /// </summary>
        private EntityBase SplitLinkedObjectsWithDeleteInternal(Region region, EntityBase labelEntity,
            int startLabel, int endLabel, bool deleteSplitObject)
        {
            var deletedEntities = new List<DeletedEntity>();
            var createEntities = new List<CommandHistory.CreatedEntity>();

            // record old label entity
            EntityBase newLabelEntity = null;
            // The zone id selects which RemoveLabelEntity and AddLabelEntity overloads are used,
            // and it is stored in both undo records.
            var zoneId = region.LabelContents.FindZoneIdByLabelEntity(labelEntity);
            // Barcodes linked to the entity are collected before any change so that their text
            // positions can be re-centered at the end.
            var barcodeEntities = BarcodeHumanReadableEntitiesHelper.GetBarcodeEntitiesAssociatedWithEntityList(
                this, new List<EntityBase>() { labelEntity });

            // The clone is made before the original is removed; it is the object that is re-added
            // and returned.
            newLabelEntity = labelEntity.Clone();
            
            // The range uses a step of 1. It drives the deselection below and is stored in the
            // DeletedEntity undo record.
            LabelRange range = new LabelRange();
            range.AddLabelRange(startLabel, endLabel, 1);

            foreach(var labelNumber in range.Labels)
            {
                // The original is deselected on each label in the range before it is removed, so
                // that the selection manager does not keep an entity that leaves those labels.
                if (SelectionManager.IsEntitySelectedOnLabel(labelEntity, labelNumber, region))
                {
                    SelectionManager.DeselectLabelEntity(labelEntity, labelNumber, region);
                }
            }

            if (zoneId.HasValue)
            {
                // The zone overload takes an explicit list of labels. Example: startLabel 3 and
                // endLabel 5 give [3, 4, 5].
                var labelsToDelete = new List<int>();
                for (int i = startLabel; i <= endLabel; i++)
                {
                    labelsToDelete.Add(i);
                }

                // In line mode the overload without the trailing true argument is used; the other
                // modes pass true.
                if (IsLineMode)
                {
                    region.RemoveLabelEntity(labelEntity, labelsToDelete, zoneId.Value);
                }
                else
                {
                    region.RemoveLabelEntity(labelEntity, labelsToDelete, zoneId.Value, true);
                }
            }
            else
            {
                // Without a zone the entity is removed by start, end and a step of 1.
                region.RemoveLabelEntity(labelEntity, startLabel, endLabel, 1, true);

                if (deleteSplitObject)
                {
                    // Free human-readable entities are removed only on this non-zone path and only
                    // when the split object is deleted.
                    BarcodeHumanReadableEntitiesHelper.RemoveFreeHumanReadableEntities(labelEntity, this, false);
                }
            }

            // The clone is added on the same label range, and in the same zone when there is one.
            // The CreatedEntity record lets undo take it away again.
            if (deleteSplitObject == false)
            {
                LabelRange labelRange = new LabelRange();
                labelRange.AddLabelRange(startLabel, endLabel, 1);

                if (zoneId.HasValue)
                {
                    region.AddLabelEntity(newLabelEntity, labelRange.Labels, zoneId.Value);
                }
                else
                {
                    region.AddLabelEntity(newLabelEntity, labelRange.Labels);
                }

                createEntities.Add(new CommandHistory.CreatedEntity(region, newLabelEntity, labelRange, zoneId));
            }

            // The clone's data binding is removed, so the copy no longer follows the data it
            // shared with the entities it was linked to.
            if (newLabelEntity is IDataBoundEntity dataBoundEntity)
            {
                dataBoundEntity.Unbind();
            }

            // Applies only outside line mode, to data-bindable entities that are rotated and have
            // a rotation anchor. The clone's Position is rewritten so that the rotated shape stays
            // in place while its anchor is cleared.
            if (!this.IsLineMode &&
                labelEntity.SupportsDataBinding &&
                newLabelEntity.Rotation != 0 &&
                newLabelEntity.RotationAnchor != PositionPoint.None)
            {
                // The renderer's measurement is divided by 96, WPF's device-independent pixels per
                // inch, to get inches. Example: 192 by 48 becomes 2 by 0.5. Fixed-size rich text
                // uses its own Width and Height instead.
                Size size = Renderers.RendererFactory.GetRenderer(newLabelEntity.TypeId).Measure(newLabelEntity);
                size.Width = size.Width / 96d;
                size.Height = size.Height / 96d;
                if (newLabelEntity is RichTextEntity rEntity && rEntity.IsFixedSize)
                {
                    size.Width = rEntity.Width;
                    size.Height = rEntity.Height;
                }

                Rect bounds = new Rect(newLabelEntity.Position.X, newLabelEntity.Position.Y, size.Width, size.Height);

                // The box is rotated around its top-left corner and the center of the rotated
                // bounds is taken. The top-left corner is then rotated back by 360 minus the
                // rotation around that center. Example: rotation 90, Position (1,1), size 2 by 1
                // gives rotated bounds x 0–1, y 1–3 with center (0.5,2), so the new Position is
                // (-0.5,1.5).
                var center = new Point(bounds.X, bounds.Y);
                var rotateTransform = new RotateTransform(newLabelEntity.Rotation, center.X, center.Y);

                Rect rotatedBounds = rotateTransform.TransformBounds(bounds);
                center = rotatedBounds.GetCenter();

                System.Windows.Media.RotateTransform reverseRotate = new RotateTransform(360 - newLabelEntity.Rotation, center.X, center.Y);
                Point reverseTransform = reverseRotate.Transform(bounds.TopLeft);

                newLabelEntity.Position = reverseTransform;
                // With the anchor cleared, the recalculated top-left corner is what fixes the
                // clone's place from here on.
                newLabelEntity.SetRotationAnchorPoint(null);
            }

            // The original is recorded with its label range and zone so that undo can restore it
            // on exactly those labels.
            deletedEntities.Add(new DeletedEntity(labelEntity, region, range, zoneId));
            // Barcodes collected earlier get their text re-centered now that their linked entity
            // has changed.
            BarcodeHumanReadableEntitiesHelper.UpdateBarcodesTextPosition(this, barcodeEntities.ToList(), PositionPoint.Center);

            // push undo history
            using (this.DeclareChangeBlock())
            {
                // The delete item is pushed before the create item, inside one change block, so
                // the pair forms a single change.
                this.PushUndoItem(new CommandHistory.DeleteSelectionHistoryItem(deletedEntities));
                this.PushUndoItem(new CommandHistory.CreateShapeHistoryItem(this.IsLineMode, createEntities));
            }

            return newLabelEntity;
        }

        /// <summary>
        /// Maps Center and TopLeft to their points on the bounds; any other anchor value falls back
        /// to the center.
        /// </summary>
        private System.Windows.Point GetRotationAncor(Rect bounds, PositionPoint ancorPoint)
        {
            switch (ancorPoint)
            {
                case PositionPoint.Center:
                    return bounds.GetCenter();
                case PositionPoint.TopLeft:
                    return bounds.TopLeft;
                default:
                    return bounds.GetCenter();
            }
        }

        /// <summary>
        /// Sets the lock state of all shapes on the selected labels.
        /// </summary>
        /// <param name="lockState"></param>
        public void LockAllObjects(bool lockState)
        {
            // For a container, each inner shape is locked and the container redraws its handles.
            // The container's own IsLocked is not set. A shape that is not a container is locked
            // and redrawn directly.
            foreach (LabelSurface surface in this.SelectedLabelSurfaces)
            {
                foreach (Label label in surface.Labels)
                {
                    foreach (var shape in label.GetShapes())
                    {
                        var shapeContainer = shape as IShapeContainer;
                        if (shape != null)
                        {
                            if (shapeContainer != null)
                            {
                                foreach (var innerShape in shapeContainer.Shapes)
                                {
                                    innerShape.IsLocked = lockState;
                                    shape.MoveAndDrawHandles();
                                }
                                shapeContainer.MoveAndDrawHandles();
                            }
                            else
                            {
                                shape.IsLocked = lockState;
                                shape.MoveAndDrawHandles();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to align selected set of objects
        /// </summary>
        /// <param name="alignType"></param>
        public void AlignObjects(Alignment alignType)
        {
            // Walks every surface, not only the selected ones. Only labels with at least two
            // selected shapes are aligned, each in its own change block.
            for (int surfaceIndex = 0; surfaceIndex < this.InternalChildren.Count; surfaceIndex++)
            {
                foreach (var label in ((LabelSurface)this.InternalChildren[surfaceIndex]).Labels)
                {
                    if (label.SelectionGroup.Shapes.Count > 1)
                    {
                        using (DeclareChangeBlock())
                        {
                            // The position of the first cross-zone shape is taken before
                            // AlignShapes moves it. It is then passed with the group to
                            // CalculateCrossZoneDataBoundEntityOffset once the shapes have moved.
                            Point? crossZoneObjectOffset = GetPositionOfFirstCrossZoneShapeEntity(label.SelectionGroup);
                            label.AlignShapes(alignType);
                            CalculateCrossZoneDataBoundEntityOffset(crossZoneObjectOffset, label.SelectionGroup);

                            label.AlignRelatedObjects(alignType, label.SelectionGroup);
                            // The label data is written once for each aligned label, inside that
                            // label's change block.
                            UpdateLabelsToUdf();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to center selected set of objects
        /// </summary>
        /// <param name="centerType"></param>
        public void CenterObjects(CenterObject centerType)
        {
            // Before centering, every barcode in a label's selection gets bounds recalculated from
            // its renderer, and its barcode position re-centered. The same is done for its
            // non-unique data-bound siblings. Then the label centers the selection and updates the
            // related shapes in one change block.
            foreach (var surface in this.SelectedLabelSurfaces)
            {
                foreach (var label in surface.Labels)
                {
                    if (label.SelectionGroup.Shapes.Count > 0 && label.SelectionGroup != null)
                    {
                        foreach (var entity in label.SelectionGroup.Shapes.Select(e => e.LabelEntity).OfType<BarcodeEntity>())
                        {
                            // The barcode itself is appended after its related entities. Items
                            // that are not barcodes are skipped by the type check below.
                            List<EntityBase> entityList = GetAllDataBoundEntitiesExceptUniqueAndCurrent(entity).ToList();
                            entityList.Add(entity);
                            foreach (var item in entityList)
                            {
                                if (item is BarcodeEntity)
                                {
                                    // The renderer returns bounds in dots; DotsToInches converts
                                    // them to inches before they are stored with SetBounds.
                                    var bounds = new Renderers.BarcodeRenderer().CalculateBounds(item).DotsToInches();
                                    item.SetBounds(bounds);
                                    ((BarcodeEntity)item).CenterBarcodePosition();
                                }
                            }
                        }

                        using (DeclareChangeBlock())
                        {
                            label.CenterObjects(centerType);
                            UpdateAllRelatedShapes(label.SelectionGroup, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False in line mode, when more than one label is selected, or when none is. True as soon
        /// as some region has more than one selected entity on the single selected label. Example:
        /// one selected entity in the front region and two in the back region gives true.
        /// </summary>
        public bool CanAlignObjects()
        {
            if (this.IsLineMode)
            {
                return false;
            }
            else
            {
                if (SelectedLabelSurfaceNumbers.Count > 1)
                {
                    return false;
                }

                if (SelectedLabelSurfaceNumbers.Count > 0)
                {
                    foreach (var labelNumber in SelectedLabelSurfaceNumbers)
                    {
                        foreach (var region in Regions)
                        {
                            var content = region.LabelContents.Find(labelNumber);
                            if (content != null)
                            {
                                var selectedCount = this.SelectionManager.GetSelectionCountOnLabel(labelNumber, region);
                                if (selectedCount > 1)
                                {
                                    return true;
                                }
                                
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Labels with zero or several selected shapes are ignored. The first label with exactly
        /// one selected shape sets true if it holds more than one shape, and any further such label
        /// sets false. Once false, the result stays false. So the result is true only when exactly
        /// one label has a single selected shape among others.
        /// </summary>
        public bool CanSendToBackFront()
        {
            if (this.IsLineMode)
            {
                return false;
            }

            bool? canMove = null;
            foreach (var surface in this.InternalChildren.OfType<LabelSurface>())
            {
                foreach (Label label in surface.Labels)
                {
                    if (label.SelectionGroup.Shapes.Count == 1)
                    {
                        if (label.GetShapes().Count() > 1)
                        {
                            if (canMove == null)
                            {
                                canMove = true;
                            }
                            else
                            {
                                canMove = false;
                            }
                        }
                        else
                        {
                            canMove = false;
                        }
                    }
                }
            }
            return canMove ?? false;
        }

        public void SendToBack()
        {
            using (DeclareChangeBlock())
            {
                // SelectionChangeZOrder receives the per-entity operation, and the change block
                // groups all the moves it makes.
                this.SelectionChangeZOrder(DropEntityToBack);
            }
        }

        public void BringToFront()
        {
            using (DeclareChangeBlock())
            {
                this.SelectionChangeZOrder(PullEntityToFront);
            }
        }
        
        #region Distribute

        /// <summary>
        /// Needs selection properties, at least three selected entities (two end points and at
        /// least one between) and no more than one selected label.
        /// </summary>
        public bool CanDistributeHorizontally()
        {
            if (SelectionProperties == null)
            {
                return false;
            }
            if (SelectionProperties.SelectedEntitiesCount< 3)
            {
                return false;
            }
            if (SelectedLabelSurfaceNumbers.Count > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Move all selected objects (3 or more) equally horizontally between left most object and right most object
        /// </summary>
        public void DistributeSelectedObjectsHorizontally()
        {
            // distributeList holds the selected entities themselves. The second list gathers the
            // entities linked to them, which are distributed label by label afterwards.
            List<EntityBase> distributeList = new List<EntityBase>();
            List<EntityBase> selectedDBEntitities = new List<EntityBase>();

            foreach (SelectedEntity selected in SelectionProperties.SelectedEntityDictionary.Values)
            {
                distributeList.Add(selected.Entity);

                // Three kinds of link are checked and the first match wins: non-unique data-bound
                // entities with the same scheme, column and format; object copies; and copies
                // across zones that share the same copy id.
                if (selected.Entity is IDataBoundEntity dataBoundEntity && dataBoundEntity.IsDataBound && dataBoundEntity.IsUnique == false)
                {
                    selectedDBEntitities.AddRange(selected.Entity.ParentRegion.GetDataAllBoundEntities(dataBoundEntity.DataSchemeId, dataBoundEntity.DataColumn, dataBoundEntity.ColumnFormatIndex, Label.FilterExceptIsUnique));
                }
                else if (selected.Entity.IsEntityObjectCopied())
                {
                    selectedDBEntitities.AddRange(ObjectCopiesHelper.GetRelatedEntities(selected.Entity));
                }
                else if (selected.Entity.IsEntityObjectCopyAcrossZones())
                {
                    selectedDBEntitities.AddRange(selected.Entity.ParentRegion.LabelEntities.Where(l => l.IsEntityObjectCopyAcrossZones() && l.GetAcrossZonesObjectCopyId() == selected.Entity.GetAcrossZonesObjectCopyId()));
                }
            }

            if (distributeList != null && distributeList.Count >= 3)
            {
                using (DeclareChangeBlock())
                {
                    // When the view is turned 90 or 270 degrees, horizontal on screen is vertical
                    // for the entities, so the vertical routine is used. Other view rotations move
                    // nothing.
                    if (LabelViewRotation == 0 || LabelViewRotation == 180)
                    {
                        DistributeObjectsHorizontallyEqualSpace(distributeList, false);
                    }
                    else if (LabelViewRotation == 90 || LabelViewRotation == 270)
                    {
                        DistributeObjectsVerticallyEqualSpace(distributeList);
                    }
                    // For each label number from 1 to TotalNumberOfLabels, the related entities
                    // with content on that label are distributed as a group. Groups of fewer than
                    // three are left unchanged by the horizontal routine's guard.
                    for (int i = 1; i <= TotalNumberOfLabels; i++)
                    {
                        List<EntityBase> entitiesInLabel = selectedDBEntitities.Where((x) => x.Contents.Any((y) => y.LabelNumber == i)).ToList();
                        if (LabelViewRotation == 0 || LabelViewRotation == 180)
                        {
                            DistributeObjectsHorizontallyEqualSpace(entitiesInLabel, false);
                        }
                        else if (LabelViewRotation == 90 || LabelViewRotation == 270)
                        {
                            DistributeObjectsVerticallyEqualSpace(entitiesInLabel);
                        }
                        UpdateLabelsToUdf();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps fixed the entity with the smallest right edge and the one with the largest right
        /// edge. It sorts the rest by Position.X and places them left to right with equal gaps,
        /// pushing one undo item for each move. It removes the two end entities from the list it
        /// was given.
        /// </summary>
        private void DistributeObjectsHorizontallyEqualSpace(List<EntityBase> distributionList, bool useInvertedValues)
        {
            // Fewer than three entities leaves no entity between the two fixed ends.
            if (distributionList.Count < 3)
            {
                return;
            }
            EntityBase leftBaseLine = null;
            EntityBase rightBaseLine = null;
            double spacer = 0, totalWidthOfRest = 0, totalBlankWidth = 0, xPos = 0;
            foreach (EntityBase entity in distributionList)
            {
                // The first entity seeds both ends. Right edges are then compared for both ends,
                // and on a tie the earlier entity is kept.
                if (leftBaseLine == null && rightBaseLine == null)
                {
                    leftBaseLine = entity;
                    rightBaseLine = entity;
                }
                else
                {
                    if (leftBaseLine.GetRotatedBounds().Right > entity.GetRotatedBounds().Right)
                    {
                        leftBaseLine = entity;
                    }
                    if (rightBaseLine.GetRotatedBounds().Right < entity.GetRotatedBounds().Right)
                    {
                        rightBaseLine = entity;
                    }
                }
            }

            Rect firstLineBorders = leftBaseLine.GetRotatedBounds();
            Rect secondLineBorders = rightBaseLine.GetRotatedBounds();

            // The ends are removed from the caller's list, so only the entities between them are
            // sorted and moved.
            distributionList.Remove(leftBaseLine);
            distributionList.Remove(rightBaseLine);
            distributionList.Sort(delegate (EntityBase x, EntityBase y) 
                { 
                    return (x.Position.X).CompareTo(y.Position.X); 
                }
            );
            // The free span runs from the right edge of the left end to the left edge of the right
            // end.
            totalBlankWidth = secondLineBorders.Left - firstLineBorders.Right;

            foreach (EntityBase entity in distributionList)
            {
                totalWidthOfRest += entity.GetRotatedBounds().Width;
            }

            // n middle entities leave n + 1 gaps. Example: a span of 10 with middle widths 2 and 3
            // gives (10 - 5) / 3 ≈ 1.667.
            spacer = (totalBlankWidth - totalWidthOfRest) / (distributionList.Count + 1);

            double prevX = 0, newX = 0;
            // Only X changes; the first middle entity keeps its own Y.
            double y = distributionList[0].Position.Y;
            ///Placement of the first node is calculated
            double rotationOfDrawnEntity = distributionList[0].Rotation;
            Rect rotatedBoundsOfDrawnEntity = distributionList[0].GetRotatedBounds();

            // For 0–90 and 180–270 degrees, Position.X is placed directly at the free edge. For
            // the other bands, Position refers to the unrotated box, so it is shifted by half the
            // difference of the rotated width and height. Example: rotated bounds 4 by 2 give newX
            // = edge + spacer + 1 and prevX = newX + 3.
            if ((rotationOfDrawnEntity >= 0 && rotationOfDrawnEntity < 90) ||
                    (rotationOfDrawnEntity >= 180 && rotationOfDrawnEntity < 270))
            {
                newX = firstLineBorders.Right + spacer;
                prevX = newX + rotatedBoundsOfDrawnEntity.Width; //Right coordinate of the drawn node
            }
            else if ((rotationOfDrawnEntity >= 90 && rotationOfDrawnEntity < 180) ||
                        (rotationOfDrawnEntity >= 270))
            {
                newX = firstLineBorders.Right + spacer + rotatedBoundsOfDrawnEntity.Width / 2 - rotatedBoundsOfDrawnEntity.Height / 2;
                prevX = newX + rotatedBoundsOfDrawnEntity.Width / 2 + rotatedBoundsOfDrawnEntity.Height / 2;
            }

            using (DeclareChangeBlock())
            {
                // Each move pushes a MoveSelectionHistoryItem with the old position before
                // Position is assigned, so undo can put every entity back.
                var newPosition = new Point(newX, y);
                PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(
                    distributionList[0], distributionList[0].Position, newPosition), this));
                distributionList[0].Position = newPosition;

                // With exactly three entities, only one middle entity remains and it has just been
                // placed.
                if (distributionList.Count == 1)
                {
                    return;
                }
                for (int i = 1; i < distributionList.Count; i++)
                {
                    double nextX = 0, currentNewX = 0; ;
                    Point newPositionPoint = new Point();
                    ///Calculation of the cooridnates of the rest of nodes is calculated
                    double rotationOfCurrentEntity = distributionList[i].Rotation;
                    if ((rotationOfCurrentEntity >= 0 && rotationOfCurrentEntity < 90) ||
                        (rotationOfCurrentEntity >= 180 && rotationOfCurrentEntity < 270))
                    {
                        // nextX takes the entity's current Y, so its vertical position stays the
                        // same; prevX then marks the right edge where the next gap begins.
                        nextX = distributionList[i].Position.Y;
                        currentNewX = prevX + spacer;
                        prevX = currentNewX + distributionList[i].Width; //Right coordinate of the drawn node, start of line for the next node
                    }
                    else if ((rotationOfCurrentEntity >= 90 && rotationOfCurrentEntity < 180) ||
                            (rotationOfCurrentEntity >= 270))
                    {
                        Rect rotatedBoundsOfCurrentEntity = distributionList[i].GetRotatedBounds();
                        nextX = distributionList[i].Position.Y;
                        // Same half-difference shift as for the first entity, using this entity's
                        // rotated bounds. prevX then moves to the right edge of its rotated
                        // bounds.
                        currentNewX = prevX + spacer + rotatedBoundsOfCurrentEntity.Width / 2 - rotatedBoundsOfCurrentEntity.Height / 2;
                        prevX = currentNewX + rotatedBoundsOfCurrentEntity.Width / 2 + rotatedBoundsOfCurrentEntity.Height / 2;
                    }

                    newPositionPoint = new Point(currentNewX, nextX);
                    PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(
                        distributionList[i], distributionList[i].Position, newPositionPoint), this));
                    distributionList[i].Position = newPositionPoint;
                }
            }
        }

   #region Distribute Vertically


        /// <summary>
        /// Same conditions as horizontal distribution: selection properties present, at least three
        /// selected entities and at most one selected label.
        /// </summary>
        public bool CanDistributeVertically()
        {
            if (SelectionProperties == null)
            {
                return false;
            }
            if (SelectionProperties.SelectedEntitiesCount < 3)
            {
                return false;
            }
            if (SelectedLabelSurfaceNumbers.Count > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Move all selected objects (3 or more) equally vertically between top most object and bottom most object
        /// </summary>
        public void DistributeSelectedObjectsVertically()
        {
            // Mirrors horizontal distribution with the axes swapped. The vertical routine is used
            // at view rotation 0 or 180, and the horizontal routine with useInvertedValues true at
            // 90 or 270. Related entities are collected the same way and distributed for each
            // label.
            List<EntityBase> distributeList = new List<EntityBase>();
            List<EntityBase> selectedDBEntitities = new List<EntityBase>();

            foreach (SelectedEntity selected in SelectionProperties.SelectedEntityDictionary.Values)
            {
                distributeList.Add(selected.Entity);

                if (selected.Entity is IDataBoundEntity e && e.IsDataBound && e.IsUnique == false)
                {
                    selectedDBEntitities.AddRange(selected.Entity.ParentRegion.GetDataAllBoundEntities(e.DataSchemeId, e.DataColumn, e.ColumnFormatIndex, Label.FilterExceptIsUnique));
                }
                else if (selected.Entity.IsEntityObjectCopied())
                {
                    selectedDBEntitities.AddRange(ObjectCopiesHelper.GetRelatedEntities(selected.Entity));
                }
                else if (selected.Entity.IsEntityObjectCopyAcrossZones())
                {
                    selectedDBEntitities.AddRange(selected.Entity.ParentRegion.LabelEntities.Where(l => l.IsEntityObjectCopyAcrossZones() && l.GetAcrossZonesObjectCopyId() == selected.Entity.GetAcrossZonesObjectCopyId()));
                }
            }

            if (distributeList != null && distributeList.Count >= 3)
            {
                using (DeclareChangeBlock())
                {
                    if (LabelViewRotation == 0 || LabelViewRotation == 180)
                    {
                        DistributeObjectsVerticallyEqualSpace(distributeList);
                    }
                    else if (LabelViewRotation == 90 || LabelViewRotation == 270)
                    {
                        DistributeObjectsHorizontallyEqualSpace(distributeList, true);
                    }
                    // Each label number's related entities are distributed as a separate group,
                    // and the label data is written after each label.
                    for (int i = 1; i <= TotalNumberOfLabels; i++)
                    {
                        List<EntityBase> entitiesInLabel = selectedDBEntitities.Where((x) => x.Contents.Any((y) => y.LabelNumber == i)).ToList();
                        if (LabelViewRotation == 0 || LabelViewRotation == 180)
                        {
                            DistributeObjectsVerticallyEqualSpace(entitiesInLabel);
                        }
                        else if (LabelViewRotation == 90 || LabelViewRotation == 270)
                        {
                            DistributeObjectsHorizontallyEqualSpace(entitiesInLabel, true);
                        }
                        UpdateLabelsToUdf();
                    }
                    UpdateLabelsToUdf();
                }
            }
        }


        #endregion
        #endregion
    }
}
