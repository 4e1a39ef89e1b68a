/*
 * Editing operations for the label editor surface: spacing selected entities evenly in the
 * vertical direction, rotating the selection, grouping and ungrouping entities, and recolouring
 * every object on the design. Each method that changes the model does its work inside a
 * DeclareChangeBlock and calls PushUndoItem for every change it makes. Grouping, ungrouping and
 * recolouring then call UpdateLabelsToUdf to sync the labels. The ungroup methods look up shapes
 * and move them only after that sync. IsLineMode switches behaviour: rotation then acts on stacked
 * text containers, and the group and ungroup operations do nothing.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows = System.Windows;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface
    {
        #region Methods

        /// <summary>
        /// Keeps the topmost and bottommost entities in place and restacks the others between them
        /// with equal gaps. The extremes are chosen by the Top of their rotated bounds. The
        /// caller's list is changed: both extremes are removed from it and the rest is re-sorted.
        /// Example: the top anchor's bottom is at 1.0, the bottom anchor's top is at 4.0, and there
        /// are two middle entities of height 0.5 each; the room is 3.0, the heights total 1.0, and
        /// the spacing is (3.0 - 1.0) / 3 ≈ 0.667.
        /// </summary>
        private void DistributeObjectsVerticallyEqualSpace(List<UDF.EntityBase> distributionList)
        {
            // With fewer than three entities there is no middle entity to place, so the method
            // returns without changes or undo items.
            if (distributionList.Count < 3)
            {
                return;
            }

            UDF.EntityBase upEntity = null;
            UDF.EntityBase bottomEntity = null;
            double heights = 0.0;
            double diff = 0.0;
            double spacing = 0.0;

            foreach (UDF.EntityBase selectedEntity in distributionList)
            {
                // The first entity seeds both extremes; each later entity replaces one only on a
                // strict comparison, so on a tie the earlier entity is kept.
                if (upEntity == null &&
                    bottomEntity == null)
                {
                    upEntity = selectedEntity;
                    bottomEntity = selectedEntity;

                    continue;
                }

                if (upEntity.GetRotatedBounds().Top > selectedEntity.GetRotatedBounds().Top)
                {
                    upEntity = selectedEntity;
                }
                // The bottom anchor is found by its top edge, not its bottom edge, so the gap is
                // measured to where the lowest object starts.
                if (bottomEntity.GetRotatedBounds().Top < selectedEntity.GetRotatedBounds().Top)
                {
                    bottomEntity = selectedEntity;
                }
            }

            Rect upBounds = upEntity.GetRotatedBounds();
            Rect bottomBounds = bottomEntity.GetRotatedBounds();

            // The anchors are taken out so that only the entities to be moved remain; everything
            // after this point works on that remainder.
            distributionList.Remove(upEntity);
            distributionList.Remove(bottomEntity);

            // Stacking order follows the unrotated Position.Y, not the rotated bounds used to pick
            // the anchors.
            distributionList.Sort((x, y) => x.Position.Y.CompareTo(y.Position.Y));

            // The free vertical room runs from the top anchor's visible bottom to the bottom
            // anchor's visible top.
            diff = bottomBounds.Top - upBounds.Bottom;

            foreach (UDF.EntityBase item in distributionList)
            {
                heights += item.GetRotatedBounds().Height;
            }

            // n middle entities leave n + 1 gaps. If their heights exceed the room, the spacing is
            // negative and the entities overlap.
            spacing = (diff - heights) / (distributionList.Count + 1);

            // currentTop follows the visible bottom edge of the entity placed last; each next
            // entity starts one spacing below it.
            double currentTop = 0.0;

            double firstX = distributionList[0].Position.X;
            double firstY = 0.0;

            double angle = distributionList[0].Rotation;

            Rect rotatedBoundsFirstEntity = distributionList[0].GetRotatedBounds();

            if ((angle >= 0 && angle < 90) || (angle >= 180 && angle < 270))
            {
                // This uses the rotated bounds of the top object, so the gap starts at its visible
                // bottom edge.
                firstY = upBounds.Bottom + spacing;
                currentTop = firstY + distributionList[0].GetRotatedBounds().Height;
            }
            else if ((angle >= 90 && angle < 180) || (angle >= 270))
            {
                // For angles in the 90 or 270 quarters, Position is treated as the top-left of the
                // unrotated box, which shares its centre with the rotated bounds. Shifting by (H -
                // W) / 2 therefore puts the visible top at the target. Example: rotated bounds
                // with H = 2 and W = 1 and a target of t give Y = t + 0.5, a centre at t + 1, a
                // visible top at t, and currentTop = t + 2.
                firstY = upBounds.Bottom + spacing + rotatedBoundsFirstEntity.Height / 2 - rotatedBoundsFirstEntity.Width / 2;
                currentTop = firstY + rotatedBoundsFirstEntity.Height / 2 + rotatedBoundsFirstEntity.Width / 2;
            }

            // All moves share one change block, but each moved entity gets its own
            // MoveSelectionHistoryItem.
            using (DeclareChangeBlock())
            {
                // first push a move history item for the first entity			
                Point firstPoint = new Point(firstX, firstY);
                // The undo item is built from the current Position before it is overwritten on the
                // next line.
                PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(distributionList[0], distributionList[0].Position, firstPoint), this));
                distributionList[0].Position = new Point(firstX, firstY);

                // If the call started with exactly three entities, only one middle entity remains.
                // Returning here still disposes the change block.
                if (distributionList.Count == 1)
                {
                    return; // no more work to do
                }

                // then sort out the rest
                for (int i = 1; i < distributionList.Count; i++)
                {
                    double iPointX = 0.0;
                    double iPointY = 0.0;

                    double iAngle = distributionList[i].Rotation;

                    if ((iAngle >= 0 && iAngle < 90) || (iAngle >= 180 && iAngle < 270))
                    {
                        iPointX = distributionList[i].Position.X;
                        iPointY = currentTop + spacing;
                        // In this branch the cursor advances by the entity's Height, while the
                        // first entity above used its rotated bounds height.
                        currentTop = iPointY + distributionList[i].Height;
                    }
                    else if ((iAngle >= 90 && iAngle < 180) || (iAngle >= 270))
                    {
                        Rect rotatedBounds = distributionList[i].GetRotatedBounds();

                        iPointX = distributionList[i].Position.X;
                        iPointY = currentTop + spacing + rotatedBounds.Height / 2 - rotatedBounds.Width / 2;
                        currentTop = iPointY + rotatedBounds.Height / 2 + rotatedBounds.Width / 2;
                    }

                    Point point = new Point(iPointX, iPointY);

                    PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(distributionList[i], distributionList[i].Position, point), this));

                    distributionList[i].Position = point;
                }
            }
        }
        #region Rotate Methods

        /// <summary>
        /// Determines whether a rotation can be performed.
        /// </summary>
        /// <returns>true if a rotation can be performed.</returns>
        public bool CanRotateSelectedObjects()
        {
            // Rotation is offered only when at least one shape is selected.
            IList<IShape> shapes = GetSelectedShapes();

            if (shapes == null || shapes.Count <= 0)
            {
                return false; // no need to go further, no shapes are selected
            }

            bool canRotate = true;

            // Outside line mode, every selected shape must allow rotation and none may be open for
            // editing. In line mode the answer depends only on the part settings.
            if (IsLineMode == false)
            {
                foreach (IShape shape in shapes)
                {
                    // Verify if shape can be rotated
                    if (shape.CanRotate == false || shape.IsOpenForEditing)
                    {
                        canRotate = false;
                        break;
                    }
                }
            }
            else
            {
                if (PartInfo.IsContinuous)
                {
                    canRotate = !(AllowResizeLabelOnAutoSize); // rotate only if we are not re-sizing on auto size.
                }
                else
                {
                    canRotate = !IsRotateEnds;
                }
            }

            return canRotate;
        }

        /// <summary>
        /// Perform rotation 
        /// </summary>
        /// <param name="angleInDegrees">Angle in degrees to rotate by.</param>
        public void RotateObject(double angleInDegrees)
        {
            // Line mode rotates whole stacked text containers. Otherwise each selected shape is
            // rotated on its own and its entity is refreshed afterwards.
            if (IsLineMode == true)
            {
                // Get selected on each labelCanvas
                CloseOpenShapes();

                // determine single or group level
                bool selectSingle = true;
                // With exactly one selected surface, any selected shape on its labels limits
                // rotation to the selection. With more than one selected surface, selectSingle
                // stays true and every stacked text shape on those labels is rotated.
                if (SelectedLabelSurfaceNumbers.Count == 1)
                {
                    LabelSurface surface = SelectedLabelSurfaces.First();
                    int selectObjectCnt = 0;
                    foreach (Label label in surface.Labels)
                    {
                        selectObjectCnt += label.SelectionGroup.Shapes.Count;
                    }
                    if (selectObjectCnt > 0)
                    {
                        selectSingle = false;
                    }
                }

                using (DeclareChangeBlock())
                {
                    foreach (LabelSurface surface in SelectedLabelSurfaces)
                    {
                        foreach (Label label in surface.Labels)
                        {
                            List<IStackedTextShape> shapesToRotate = new List<IStackedTextShape>();

                            // add shapes selected.
                            if (selectSingle)
                            {
                                foreach (IStackedTextShape stackedTextShape in label.GetShapes().OfType<IStackedTextShape>())
                                {
                                    shapesToRotate.Add(stackedTextShape);
                                }
                            }
                            else
                            {
                                foreach (IShape shape in label.SelectionGroup.Shapes)
                                {
                                    // A selected child resolves to its parent stacked text
                                    // container. The Contains check stops a container from being
                                    // rotated once per selected child.
                                    IStackedTextShape stackedTextShape = shape as IStackedTextShape ?? shape.ParentGroup as IStackedTextShape;
                                    if (stackedTextShape != null && shapesToRotate.Contains(stackedTextShape) == false)
                                    {
                                        shapesToRotate.Add(stackedTextShape);
                                    }
                                }
                            }

                            // rotate 
                            foreach (IStackedTextShape shape in shapesToRotate)
                            {
                                double originalAngle = shape.Rotation;
                                shape.Rotate(angleInDegrees);
                                // The length is refitted after the rotation but before the undo
                                // item reads shape.Rotation, so the item records the final angle.
                                if (CanAutoUpdateRepeatLength())
                                {
                                    shape.SizeLengthToFitContent();
                                }
                                // The entity is passed with an as-cast, so a LabelEntity that is
                                // not a ZoneContainerEntity reaches the history item as null.
                                PushUndoItem(new RotatedGroupHistoryItem(shape.LabelEntity as ZoneContainerEntity, originalAngle, shape.Rotation));
                            }

                            label.DirtyBit = true;
                        }
                    }
                }
            }
            else
            {
                // Rotated entities are collected here so that UpdateShapes runs once, after the
                // change block has closed.
                var updatedModel = new List<EntityBase>();
                using (DeclareChangeBlock())
                {
                    foreach (LabelSurface surface in SelectedLabelSurfaces)
                    {
                        foreach (Label label in surface.Labels)
                        {
                            foreach (IShape shape in label.SelectionGroup.Shapes)
                            {
                                double originalAngle = shape.LabelEntity.Rotation;
                                shape.Rotate(angleInDegrees);
                                PushUndoItem(new RotationHistoryItem(shape.LabelEntity, originalAngle, shape.LabelEntity.Rotation));
                                updatedModel.Add(shape.LabelEntity);
                            }

                            // Handles are redrawn for each label, because rotation changes the
                            // bounds the selection outlines.
                            label.SelectionGroup.MoveAndDrawHandles();
                            label.DirtyBit = true;
                        }
                    }
                }

                UpdateShapes(updatedModel);
            }
        }

        #endregion Rotate Methods

        #region Group Methods

        /// <summary>
        /// Returns true only outside line mode, and only when exactly one label and region pair
        /// holds selected entities, with at least two of them. In addition, no selected entity on
        /// any pair may be rotated, data-bound or of the type tested below.
        /// </summary>
        public bool CanGroup()
        {
            var canGroup = false;
            var hasSomeObjectRotated = false;
            var hasAdvancedObject = false;

            int selectCount = 0;
            int prevSelectCount = 0;

            if (!IsLineMode)
            {
                foreach (var labelNumber in SelectedLabelSurfaceNumbers)
                {
                    foreach (var region in Regions)
                    {
                        if (region.LabelContents.Find(labelNumber) != null)
                        {
                            var selectedEntities = this.SelectionManager.GetSelectedEntitiesOnLabel(labelNumber, region);

                            // Any non-zero rotation on any pair blocks grouping; this flag is
                            // applied after the loops.
                            int rotateCount = selectedEntities.Where(x => x.Rotation != 0).Count();

                            if (rotateCount != 0)
                            {
                                hasSomeObjectRotated = true;
                            }

                            // Entities are paired with their IDataBoundEntity cast so that only
                            // those actually bound to data are counted.
                            var entitiesWithDataBinding =
                                selectedEntities.Select(entity => new { entity, dbEntity = entity as IDataBoundEntity }).Where(a => a.dbEntity != null && a.dbEntity.IsDataBound).Select(a => a.entity);
                            if (entitiesWithDataBinding.Count() != 0)
                            {
                                hasAdvancedObject = true;
                            }

                            selectCount = selectedEntities.Count();

                            if (selectCount > 0)
                            {
                                // prevSelectCount is non-zero once a pair with a selection has
                                // been seen, so a second pair with a selection forces false and
                                // nothing can set it back to true.
                                if ((selectCount > 1) && prevSelectCount == 0)
                                {
                                    canGroup = true;
                                }
                                else
                                {
                                    canGroup = false;
                                }

                                prevSelectCount = selectCount;
                            }

                            // ShapeTypeId is upper-cased before the comparison, so the literal
                            // must stay in upper case to match.
                            if (selectedEntities.Where(x => x.ShapeTypeId.ToString().ToUpper().Equals("EF59408D-0228-430D-80D1-301CE9B3AD45")).Count() != 0)   // Check for group
                            {
                                canGroup = false;
                            }
                        }
                    }
                }

                if (hasSomeObjectRotated)
                {
                    canGroup = false;
                }
                if (hasAdvancedObject)
                {
                    canGroup = false;
                }
            }

            return canGroup;
        }

        /// <summary>
        /// Perform grouping of the currently selected shapes on each label canvas.
        /// </summary>
        public void GroupSelectedEntities()
        {
            if (!IsLineMode)
            {
                // Only the label of the first selected surface that lies in ActiveRegion is
                // grouped; First throws when no such label exists.
                var firstLabelSurface = SelectedLabelSurfaces.First().Labels.First(l => l.Region == ActiveRegion);
                EntityBase[] entitiesToGroup =
                    this.SelectionManager.GetSelectedEntitiesOnLabel(firstLabelSurface.LabelNumber, ActiveRegion).ToArray();

                GroupEntity createdGroupEntity = GroupEntities(firstLabelSurface.LabelNumber, entitiesToGroup);

                // The shape created for the new group is found by its entity and selected, so the
                // group ends up as the selection.
                IShape shapeToSelect = firstLabelSurface.GetShapes().First(s => s.LabelEntity == createdGroupEntity);

                firstLabelSurface.SelectTheShape(shapeToSelect);
            }
        }

        /// <summary>
        /// Returns null, with no changes, for a negative label number, an empty sequence, or line
        /// mode. Members are always removed from ActiveRegion and the group is added there.
        /// </summary>
        public GroupEntity GroupEntities(int selectedLabelNumber, IEnumerable<EntityBase> entitiesToGroup)
        {
            if (selectedLabelNumber < 0 || !entitiesToGroup.Any() || IsLineMode)
            {
                return null; // nothing to group or just in the wrong mode
            }

            using (DeclareChangeBlock())
            {
                List<EntityBase> clonedEnts = new List<EntityBase>();
                foreach (EntityBase entity in entitiesToGroup)
                {
                    // Each clone keeps the original ID, so the delete history item refers to the
                    // same identities the members had on the label.
                    EntityBase ent = entity.Clone();
                    ent.ID = entity.ID;
                    clonedEnts.Add(ent);

                    // The original entities, not the clones, are flagged and passed on to
                    // CreateGroup; the clones exist only for the undo record.
                    entity.IsInGroup = true;
                    ActiveRegion.RemoveLabelEntity(entity);
                }

                // The removal of the members is recorded before the group's creation, so the
                // history holds delete and then create.
                PushUndoItem(new DeleteSelectionHistoryItem(clonedEnts.Select(e => new DeletedEntity(e, ActiveRegion, selectedLabelNumber)).ToArray()));

                GroupEntity groupEnt = MakeCoreEntities.CreateGroup(ActiveRegion, entitiesToGroup);
                ActiveRegion.AddLabelEntity(groupEnt, selectedLabelNumber);

                PushUndoItem(new CreateShapeHistoryItem(IsLineMode, ActiveRegion, groupEnt, selectedLabelNumber));

                // Only the one affected label number is synced.
                UpdateLabelsToUdf(selectedLabelNumber, selectedLabelNumber);


                return groupEnt;
            }
        }

        /// <summary>
        /// A pair decides the result only when it has exactly one selected entity, and such a pair
        /// overwrites any earlier answer. The last such pair wins, so a later non-group single
        /// selection turns true back into false.
        /// </summary>
        public bool CanUnGroup()
        {
            bool canUnGroup = false;

            if (!IsLineMode)
            {
                foreach (var labelNumber in SelectedLabelSurfaceNumbers)
                {
                    foreach (var region in Regions)
                    {
                        if (region.LabelContents.Find(labelNumber) != null)
                        {
                            var selectedEntities = this.SelectionManager.GetSelectedEntitiesOnLabel(labelNumber, region);

                            if (selectedEntities.Count() == 1)
                            {
                                var firstEntity = selectedEntities.First();
                                if (firstEntity.ShapeTypeId.ToString().ToUpper().Equals("EF59408D-0228-430D-80D1-301CE9B3AD45"))
                                {
                                    canUnGroup = true;
                                }
                                else
                                {
                                    canUnGroup = false;
                                }
                            }
                        }
                    }
                }
            }

            return canUnGroup;
        }

        /// <summary>
        /// Perform un-grouping on the selected entities
        /// </summary>
        public void UnGroupSelectedEntity()
        {
            // Target positions are gathered first and applied after the sync, once shapes for the
            // re-added members can be looked up.
            List<Tuple<EntityBase, Point>> modifiedEntityTuples = new List<Tuple<EntityBase, Point>>();
            var labelsToCopy = new List<int>();

            if (IsLineMode == false)
            {
                using (DeclareChangeBlock())
                {
                    foreach (var selectedLabel in this.SelectedLabelSurfaceNumbers)
                    {
                        foreach (var region in Regions)
                        {
                            if (region.LabelContents.Find(selectedLabel) != null)
                            {
                                var selectedEntities = this.SelectionManager.GetSelectedEntitiesOnLabel(selectedLabel, region);

                                // Get the selected entitiy on this Region/Label Page
                                if (selectedEntities.Count() == 1)
                                {
                                    if (selectedEntities.First() is GroupEntity groupEnt)
                                    {
                                        // hold location of group center
                                        var centerGroup = RectCenter(new Rect(groupEnt.Position, new Size(groupEnt.Width, groupEnt.Height)));

                                        foreach (var entity in groupEnt.EntityList)
                                        {
                                            // get center of original entity
                                            var center = RectCenter(new Rect(entity.Position, new Size(entity.Width, entity.Height)));

                                            // rotate center relative to group center by group rotation angle
                                            center = center.Rotate(centerGroup, groupEnt.Rotation);

                                            // find original entity position, from above turn center through inches to Dots 
                                            var tmpPoint = new Point(
                                                center.X - entity.Width / 2,
                                                center.Y - entity.Height / 2
                                                ).InchesToDots();

                                            // Tilt entity in group by group original rotation.
                                            entity.Rotation = groupEnt.Rotation;
                                            // The member keeps its own Position in the model for
                                            // now; MoveShape applies the computed point after the
                                            // sync.
                                            entity.IsInGroup = false;

                                            region.AddLabelEntity(entity, selectedLabel);

                                            modifiedEntityTuples.Add(new Tuple<EntityBase, Point>(entity, tmpPoint));
                                        }

                                        // The CreateShapeHistoryItem is built from this group's
                                        // members only.
                                        PushUndoItem(new CreateShapeHistoryItem(IsLineMode, groupEnt.EntityList.Select(e => new CreatedEntity(region, e, selectedLabel)).ToList()));

                                        // When the group's Contents has more than one entry, the
                                        // distinct label numbers are collected for the copy step
                                        // at the end.
                                        if (groupEnt.Contents.Count() > 1)
                                        {
                                            labelsToCopy.AddRange(groupEnt.Contents.Select(c => c.LabelNumber).Distinct());
                                        }

                                        region.RemoveLabelEntity(groupEnt);

                                        PushUndoItem(new DeleteSelectionHistoryItem(new DeletedEntity(groupEnt, region, selectedLabel)));
                                    }
                                }
                            }
                        }
                    }

                    // The sync runs before the shape lookups below, because the re-added members
                    // are found through their shapes.
                    UpdateLabelsToUdf();

                    foreach (Tuple<EntityBase, Point> tuple in modifiedEntityTuples)
                    {
                        // Each ungrouped member is moved to its computed point and selected, so
                        // the former members end up as the selection.
                        var shape = GetShapesForEntity(tuple.Item1).First();

                        if (shape != null)
                        {
                            var label = GetLabelFromShape(shape);
                            shape.MoveShape(tuple.Item2, false);
                            label.SelectTheShape(shape);
                        }
                    }

                    // The collected label numbers go to CopyObjectsNoSplit; the list is empty when
                    // no multi-entry group was ungrouped.
                    CopyObjectsNoSplit(labelsToCopy, false);
                }
            }
        }

        /// <summary>
        /// UnGroup the specified entities, if any entities supplied is not a group entity then it is ignored
        /// </summary>
        /// <param name="entitiesToUnGroup">the entities that should be unGrouped</param>
        public void UnGroupEntities(IEnumerable<EntityBase> entitiesToUnGroup)
        {
            // Unlike UnGroupSelectedEntity, this method ignores the selection and works on each
            // GroupEntity it is given, using the group's own ParentRegion.
            List<Tuple<EntityBase, Point>> modifiedEntityTuples = new List<Tuple<EntityBase, Point>>();

            if (IsLineMode == true)
            {
                return;
            }

            using (DeclareChangeBlock())
            {
                foreach (GroupEntity groupEnt in entitiesToUnGroup.OfType<GroupEntity>())
                {
                    // The label number comes from the group's first Contents entry, and every
                    // member is re-added to that one label.
                    int labelContentNumber = groupEnt.Contents.First().LabelNumber;

                    // hold location of group center
                    var centerGroup = RectCenter(new Rect(groupEnt.Position, new Size(groupEnt.Width, groupEnt.Height)));

                    foreach (var entity in groupEnt.EntityList)
                    {
                        // get center of original entity
                        var center = RectCenter(new Rect(entity.Position, new Size(entity.Width, entity.Height)));

                        // rotate center relative to group center by group rotation angle
                        center = center.Rotate(centerGroup, groupEnt.Rotation);

                        // find original entity position, from above turn center through inches to Dots 
                        var tmpPoint = new Point(
                                center.X - entity.Width / 2,
                                center.Y - entity.Height / 2
                            ).InchesToDots();

                        // Tilt entity in group by group original rotation.
                        entity.Rotation = groupEnt.Rotation;
                        entity.IsInGroup = false;

                        groupEnt.ParentRegion.AddLabelEntity(entity, labelContentNumber);

                        modifiedEntityTuples.Add(new Tuple<EntityBase, Point>(entity, tmpPoint));
                    }

                    // Each history item covers only the members of this group.
                    PushUndoItem(new CreateShapeHistoryItem(IsLineMode, groupEnt.EntityList.Select(e => new CreatedEntity(groupEnt.ParentRegion, e, labelContentNumber)).ToList()));

                    groupEnt.ParentRegion.RemoveLabelEntity(groupEnt);

                    // The group's delete item is pushed after its members' create item, as in
                    // UnGroupSelectedEntity.
                    PushUndoItem(new DeleteSelectionHistoryItem(new DeletedEntity(groupEnt, groupEnt.ParentRegion, labelContentNumber)));

                }

                // The sync runs before the shape lookups below.
                UpdateLabelsToUdf();

                foreach (Tuple<EntityBase, Point> tuple in modifiedEntityTuples)
                {
                    // FirstOrDefault skips members that have no shape. The moved shapes are not
                    // selected here.
                    var shape = GetShapesForEntity(tuple.Item1).FirstOrDefault();

                    if (shape != null)
                    {
                        shape.MoveShape(tuple.Item2, false);
                    }
                }
            }
        }

        #endregion Group Methods

        #region coloring methods
        /// <summary>
        /// Changes all the objects to a color except the objects who have color specified as colorsToNotChange.
        /// </summary>
        /// <param name="colorToChangeTo">The color to change to.</param>
        /// <param name="colorsToNotChange">The colors to not change.</param>
        /// <param name="pushUndoItem">if true an undo item will be pushed.</param>
        public void ChangeAllObjectsToColor(Color colorToChangeTo, IEnumerable<Color> colorsToNotChange = null, bool pushUndoItem = true)
        {
            // Recolours every entity in every region, not only the selection, and keeps entities
            // whose colour is listed in colorsToNotChange. Afterwards it restores the surface and
            // shape selection and pushes at most one undo item.
            using (DeclareChangeBlock())
            {
                // The selection, and the shapes open for editing, are captured before
                // DeselectAllLabelSurfaces so they can be restored afterwards.
                var shapesList = GetSelectedShapes().ToList();
                // the label surfaces that currently are selected so we can reselect them after..
                var surfacesThatAreSelected = SelectedLabelSurfaces.ToList();

                List<IShape> prevSelectedShapes = shapesList.Where(shape => shape.IsOpenForEditing).ToList();

                DeselectAllLabelSurfaces();

                List<Color> previousColors = new List<Color>();

                //Objects on regions
                bool colorTemplateRegions = false; //if any of the objects that are common on the Template Regions are changed, then we need to change the whole lot.
                // Frames are recoloured until the first one whose border is transparent or
                // excluded. From then on every later frame is skipped, and frame colours are never
                // added to previousColors.
                bool templateLabelsNotColored = false;
                foreach (UDF.Region region in Regions)
                {
                    foreach (var entity in region.LabelEntities)
                    {
                        if (entity.Name == FrameTypes.RectangleFrame.ToString() || entity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                        {
                            if (templateLabelsNotColored == false)
                            {
                                // colorsToNotChange defaults to null; the null-conditional call
                                // then yields null, which is not true, so no colour is excluded.
                                if (entity.BorderColor == Colors.Transparent || (colorsToNotChange?.Contains(entity.BorderColor) == true))
                                {
                                    templateLabelsNotColored = true;
                                    continue;
                                }

                                entity.BorderColor = colorToChangeTo;
                                entity.ForeColor = colorToChangeTo;
                                colorTemplateRegions = true;
                                continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (entity is ZoneContainerEntity zoneContainer)
                        {
                            // A zone container is recoloured through its child entities; the
                            // container entity itself is left as it is.
                            foreach (EntityBase subEntity in zoneContainer.LabelEntities)
                            {
                                previousColors.Add(changeEntityColor(subEntity, colorToChangeTo, colorsToNotChange));
                            }
                        }
                        else
                        {
                            // The value returned by changeEntityColor is stored as the entity's
                            // previous colour for the undo check below.
                            previousColors.Add(changeEntityColor(entity, colorToChangeTo, colorsToNotChange));
                        }
                    }
                }

                // If any frame was recoloured, the frames in the template regions get the new
                // ForeColor, but not the new BorderColor.
                if (colorTemplateRegions)
                {
                    foreach (UDF.Region region in LabelDesign.TemplateRegions)
                    {
                        foreach (EntityBase entity in region.LabelEntities)
                        {
                            if (entity.Name == FrameTypes.RectangleFrame.ToString() || entity.Name == FrameTypes.RoundedRectangleFrame.ToString())
                            {
                                previousColors.Add(entity.ForeColor);
                                entity.ForeColor = colorToChangeTo;
                            }
                        }
                    }
                }

                UpdateLabelsToUdf();

                // reselect the label surfaces that have been deselected.
                foreach (LabelSurface surface in surfacesThatAreSelected)
                {
                    // Surfaces are reselected before shapes, so the shape selection below happens
                    // on selected surfaces.
                    SelectLabelSurface(surface);
                }

                foreach (var shape in shapesList)
                {
                    // Each shape's label is brought into view before the shape is selected by
                    // entity ID and label number.
                    GoToLabel(shape.OwnerLabelNumber);
                    SelectShapeOnLabel(shape.LabelEntity.ID, shape.OwnerLabelNumber);

                    if (prevSelectedShapes.Contains(shape))
                    {
                        // The shape instance is looked up again by ID among the selected shapes
                        // before it is reopened for editing.
                        var selectedShape = GetSelectedShapes().FirstOrDefault(s => s.LabelEntity.ID == shape.LabelEntity.ID);

                        selectedShape?.OpenForEditing();
                    }
                }

                // An undo item is pushed only when some recorded colour differs from the new one,
                // and it stores only the first such colour. Example: previous colours Red, Black,
                // Red changed to Black give Red as previousColor.
                if (pushUndoItem && previousColors.Any(x => x != colorToChangeTo))
                {
                    Color previousColor = previousColors.FirstOrDefault(pc => pc != colorToChangeTo);

                    PushUndoItem(new ChangeAllObjectsToColorHistoryItem(this, previousColor, colorToChangeTo, colorsToNotChange));
                }
            }
        }

        #endregion coloring methods
        #endregion Methods
    }
}
