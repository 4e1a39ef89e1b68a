/*
 * Changes the z-order of a single selected entity and keeps entities inside label bounds,
 * recording every change as an undo item. SelectionChangeZOrder applies a caller-supplied delegate
 * to the selected entity, or to each copy of it across label contents. It records z-orders before
 * and after per region, pushes one history item per region, then pushes the labels to UDF.
 * KeepInside measures the entity and rotates its bounds; if they leave the label, it builds a
 * correction matrix from a scale step and then an offset step. It applies that matrix to position
 * and size, reverts when re-measurement disagrees, and pushes move and resize undo items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BuildUDF;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Logging;
using System.Windows.Media.Effects;
using System.ComponentModel;
using PrintEngine.Common;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region Zorder
        /// <summary>
        /// Applies changeZOrderDelegate to the selection only when at most one entity is selected;
        /// a multi-selection returns before any undo item is pushed.
        /// </summary>
        private void SelectionChangeZOrder(ChangeZOrderDelegate changeZOrderDelegate)
        {
            if (SelectionProperties.SelectedEntitiesCount > 1)
            {
                return;
            }

            // With an empty selection FirstOrDefault yields a default pair whose Value is null, so
            // the next check returns early.
            var entity = SelectionProperties.SelectedEntityDictionary.FirstOrDefault().Value;
            if (entity == null)
            {
                return;
            }

            // Each array holds one dictionary per region, indexed by the region's position in
            // LabelDesign.Regions. Both arrays have two slots, so a region index above 1 would be
            // out of range. oldZOrdersByRegion records z-orders before the change and newZOrdersByRegion
            // records them after.
            var oldZOrdersByRegion = new[] { new Dictionary<EntityBase, double>(), new Dictionary<EntityBase, double>() };
            var newZOrdersByRegion = new[] { new Dictionary<EntityBase, double>(), new Dictionary<EntityBase, double>() };

            // Because && binds tighter than ||, this reads (data-bound) or copied or copied across
            // zones. Such entities have counterparts in other label contents, and each counterpart
            // needs the same z-order change.
            var dbEntity = entity.Entity as IDataBoundEntity;
            if (dbEntity != null && dbEntity.IsDataBound || entity.Entity.IsEntityObjectCopied() || entity.Entity.IsEntityObjectCopyAcrossZones())
            {
                // This placeholder only fixes the anonymous element type so the branches can
                // assign to it. The outer condition is exactly the union of the three branch
                // conditions, so one branch always replaces it.
                var labelContentsAndCopyEntity = new[] { new {
                LabelContent = new LabelContent(),
                Entity = (EntityBase)null
            } };
                if (dbEntity != null && dbEntity.IsDataBound)
                {
                    // For each label content in the parent region, picks the first non-container
                    // data-bound entity sharing the DataSchemeId; contents with no match are
                    // dropped.
                    labelContentsAndCopyEntity = entity.Entity.ParentRegion.LabelContents.Select(labelContent => new
                    {
                        labelContent = labelContent,
                        currentDbEntity = labelContent.LabelEntities.GetNonContainerEntities<IDataBoundEntity>().FirstOrDefault(e => e.DataSchemeId == dbEntity.DataSchemeId)
                    }).Where(a => a.currentDbEntity != null).Select(a => new { LabelContent = a.labelContent, Entity = (EntityBase)a.currentDbEntity }).ToArray();
                }
                else if (entity.Entity.IsEntityObjectCopied())
                {
                    // The entity is added to its own related list so that the label content
                    // holding the original is also matched.
                    var relatedEntities = entity.Entity.GetRelatedEntities().ToList();
                    relatedEntities.Add(entity.Entity);

                    labelContentsAndCopyEntity = entity.Entity.ParentRegion.LabelContents.Select(labelContent => new
                    {
                        labelContent = labelContent,
                        CopyEntity = labelContent.LabelEntities.GetNonContainerEntities<EntityBase>().FirstOrDefault(e => relatedEntities.Contains(e))
                    }).Where(a => a.CopyEntity != null).Select(a => new { LabelContent = a.labelContent, Entity = a.CopyEntity }).ToArray();
                }
                else if (entity.Entity.IsEntityObjectCopyAcrossZones())
                {
                    // A candidate matches if it is the entity itself or any entity in the parent
                    // region that shares its across-zones copy id.
                    labelContentsAndCopyEntity = entity.Entity.ParentRegion.LabelContents.Select(labelContent => new
                    {
                        labelContent = labelContent,
                        CopyEntity = labelContent.LabelEntities.GetNonContainerEntities<EntityBase>().FirstOrDefault(e => e.Equals(entity.Entity) || entity.Entity.ParentRegion.LabelEntities.Where(l => l.IsEntityObjectCopyAcrossZones() && l.GetAcrossZonesObjectCopyId() == entity.Entity.GetAcrossZonesObjectCopyId()).Contains(e))
                    }).Where(a => a.CopyEntity != null).Select(a => new { LabelContent = a.labelContent, Entity = a.CopyEntity }).ToArray();
                }

                // The region's position selects the slot in the two-element z-order arrays.
                int regionIndex = LabelDesign.Regions.IndexOf(entity.Entity.ParentRegion);
                foreach (var item in labelContentsAndCopyEntity)
                {
                    // Each matched entity must be distinct across label contents, since
                    // Dictionary.Add throws on a repeated key. The old z-order is read before the
                    // delegate runs so the two dictionaries bracket the change.
                    oldZOrdersByRegion[regionIndex].Add(item.Entity, item.Entity.ZOrder);
                    changeZOrderDelegate(item.LabelContent, item.Entity);
                    // A null surface means no surface was found for that label number;
                    // invalidation is skipped but the new z-order is still recorded.
                    var labelSurface = GetLabelSurfaceFromLabelNumberInternal(item.LabelContent.LabelNumber);
                    if (labelSurface != null)
                    {
                        var label = labelSurface.Labels[regionIndex];
                        if (label != null)
                        {
                            label.InvalidateZOrders();
                        }
                    }
                    newZOrdersByRegion[regionIndex].Add(item.Entity, item.Entity.ZOrder);
                }
            }
            else
            {
                EntityBase newEntity = entity.Entity;
                // A plain entity is changed only on the first label it belongs to.
                var labelNumber = entity.Labels.First();
                int regionIndex = LabelDesign.Regions.IndexOf(newEntity.ParentRegion);
                // If no label content matches, nothing is recorded, yet the loop below still
                // pushes history items holding empty dictionaries.
                var labelContent = newEntity.ParentRegion.LabelContents.Find(labelNumber);
                if (labelContent != null)
                {
                    oldZOrdersByRegion[regionIndex].Add(newEntity, newEntity.ZOrder);
                    changeZOrderDelegate(labelContent, entity.Entity);

                    var labelSurface = GetLabelSurfaceFromLabelNumberInternal(labelNumber);
                    if (labelSurface != null)
                    {
                        var label = labelSurface.Labels[regionIndex];
                        if (label != null)
                        {
                            label.InvalidateZOrders();
                        }
                    }
                    newZOrdersByRegion[regionIndex].Add(entity.Entity, entity.Entity.ZOrder);
                }
            }

            // Pairs each region in Regions with the dictionary slot at the same position; a third
            // region would index past the two-slot arrays.
            int index = 0;
            foreach (var region in Regions)
            {
                PushUndoItem(new ChangeZOrderHistoryItem(region, oldZOrdersByRegion[index], newZOrdersByRegion[index]));
                index++;
            }
            UpdateLabelsToUdf();
        }

        #endregion Zorder

        #region Keep entity inside label

        /// <summary>
        /// Uses |= rather than || so every selected entity is processed even after one reports a
        /// change; the result is true if any moved or resized.
        /// </summary>
        private bool KeepEntitiesInsideLabels()
        {
            bool changed = false;

            foreach (var selectedEntity in SelectionProperties.SelectedEntityDictionary.Values)
            {
                changed |= KeepInside(selectedEntity.Entity, selectedEntity.LabelWidth, selectedEntity.LabelHeight);
            }

            return changed;
        }

        /// <summary>
        /// Re-measures the entity with its renderer and divides by 96 to turn WPF units (1/96 inch)
        /// into inches. Rich-text templates, wrapped rich text and child-dependent groups keep
        /// their size. When the renderer rejects the data, the size is left unchanged.
        /// </summary>
        private static void UpdateLabelEntitySize(EntityBase entity)
        {
            if (entity is RichTextEntity && entity.IsTemplate)
            {
                return;
            }

            if (entity is RichTextEntity && ((RichTextEntity)entity).IsWrapText)
            {
                return;
            }

            var groupEntity = entity as GroupEntity;
            if (groupEntity != null && groupEntity.IsChildDepended)
            {
                return;
            }

            var renderer = entity.TypeId.GetRenderer();

            if (renderer.IsDataValid(entity))
            {
                var size = renderer.Measure(entity);
                entity.Width = size.Width / 96d;
                entity.Height = size.Height / 96d;
            }
        }

        /// <summary>
        /// Fits the entity into a label whose top-left corner is at the origin; returns true when a
        /// move or resize undo item was pushed.
        /// </summary>
        public bool KeepInside(EntityBase entity, double labelWidth, double labelHeight)
        {
            UpdateLabelEntitySize(entity);
            bool changed = false;
            var lineEntity = entity as LineEntity;
            var barcodeEntity = entity as BarcodeEntity;
            // Size, position, line end points and barcode density are captured before any change
            // so the resize undo item can compare old and new.
            var oldSize = new Size(entity.Width, entity.Height);
            var pos = entity.Position;
            var oldPoint1 = lineEntity?.Point1 ?? new Point();
            var oldPoint2 = lineEntity?.Point2 ?? new Point();
            var barDensity = barcodeEntity?.Density ?? 0;

            var entityBounds = new Rect(entity.Position, new Size(entity.Width, entity.Height));
            var labelBounds = new Rect(0, 0, labelWidth, labelHeight);

            // Rotation is about the bounds' centre unless the anchor is TopLeft, matching how the
            // entity is rotated on the label.
            Point rotationCenter = RectCenter(entityBounds);
            if (entity.RotationAnchor == PositionPoint.TopLeft)
            {
                rotationCenter = entityBounds.TopLeft;
            }

            var rotationMatrix = new Matrix();
            rotationMatrix.RotateAt(entity.Rotation, rotationCenter.X, rotationCenter.Y);

            // Rect.Transform returns the axis-aligned box around the rotated rectangle, which is
            // what must fit in the label.
            var rotatedBounds = Rect.Transform(entityBounds, rotationMatrix);

            if (labelBounds.Contains(rotatedBounds))
            {
                return changed;
            }

            // The correction is built in the unrotated entity's space so that it can later be
            // applied straight to the entity's own corners.
            var correctionMatrix = new Matrix();

            ApplyCorrectionScale(entity, ref labelBounds, ref entityBounds, ref rotatedBounds, ref correctionMatrix);

            // In WPF, A * B applies A first, so this is the scaled entity rotated as it will be
            // drawn; the offset is measured from these bounds.
            var scaledRotatedBounds = Rect.Transform(entityBounds, correctionMatrix * rotationMatrix);

            ApplyCorectionOffset(ref labelBounds, ref scaledRotatedBounds, ref correctionMatrix);

            // Three corners are enough to derive position, width and height; Matrix.Transform
            // overwrites the array in place.
            Point[] destinationPoints = new[] { entityBounds.TopLeft, entityBounds.TopRight, entityBounds.BottomRight };

            correctionMatrix.Transform(destinationPoints);

            // Related data-bound copies are given the same position so they stay aligned with this
            // entity.
            entity.Position = destinationPoints[0];

            // Update all related DataBoundEntities position
            foreach (var entityItem in Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(), new[] { entity }))
            {
                entityItem.Position = destinationPoints[0];
            }

            // The corners stay axis-aligned: non-right angles force a uniform scale, which
            // rotate-scale-unrotate leaves uniform, and right angles only swap axes. For example,
            // at 90° with scale (0.5, 1), the entity's height is halved while its width is kept.
            var newWidth = destinationPoints[1].X - destinationPoints[0].X;
            var newHeight = destinationPoints[2].Y - destinationPoints[1].Y;

            var groupEntity = entity as GroupEntity;

            // A child-dependent group is only moved, never resized, here.
            if (groupEntity == null)
            {
                entity.Width = newWidth;
                entity.Height = newHeight;
            }
            else if (!groupEntity.IsChildDepended)
            {
                entity.Width = newWidth;
                entity.Height = newHeight;
            }

            // After re-measurement, a renderer that cannot produce the corrected size triggers a
            // revert. entityBounds still holds the original rectangle, so position and size return
            // to their starting values.
            UpdateLabelEntitySize(entity);

            if (!entity.Width.IsEqualTo(newWidth) || !entity.Height.IsEqualTo(newHeight))
            {
                entity.Position = entityBounds.Location;
                foreach (var entityItem in Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(), new[] { entity }))
                {
                    entityItem.Position = entityBounds.Location;
                }
                if (groupEntity == null)
                {
                    entity.Width = entityBounds.Width;
                    entity.Height = entityBounds.Height;
                }
                else if (!groupEntity.IsChildDepended)
                {
                    entity.Width = entityBounds.Width;
                    entity.Height = entityBounds.Height;
                }
            }

            // The exact comparison means any shift, however small, produces a move undo item.
            if (entity.Position.X != pos.X || entity.Position.Y != pos.Y)
            {
                PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(entity, pos, entity.Position), this));
                changed = true;
            }

            // The resize item covers size, position, line end points and barcode density, and is
            // pushed only when one of them differs; a single call can push both a move and a
            // resize item.
            var resizedEntity = new ResizedEntity(entity, oldSize, new Size(entity.Width, entity.Height),
                        pos, entity.Position,
                        oldPoint1, lineEntity?.Point1 ?? new Point(),
                        oldPoint2, lineEntity?.Point2 ?? new Point(),
                        barDensity, barcodeEntity?.Density ?? 0);
            if (resizedEntity.HasChanges())
            {
                PushUndoItem(new ResizeSelectionHistoryItem(new List<ResizedEntity> { resizedEntity }, this));
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Keeps the entity inside the label bounds placed at the given top and left offset
        /// </summary>
        public bool KeepInside(EntityBase entity, double labelWidth, double labelHeight, double top, double left)
        {
            // Rejects an empty label area or a negative offset without measuring or touching the
            // entity. Otherwise it follows the same steps as the origin-based overload.
            if (labelWidth <= 0 || labelHeight <= 0 || top < 0 || left < 0)
            {
                return false;
            }

            UpdateLabelEntitySize(entity);

            bool changed = false;
            var lineEntity = entity as LineEntity;
            var barcodeEntity = entity as BarcodeEntity;
            var oldSize = new Size(entity.Width, entity.Height);
            var pos = entity.Position;
            var oldPoint1 = lineEntity?.Point1 ?? new Point();
            var oldPoint2 = lineEntity?.Point2 ?? new Point();
            var barDensity = barcodeEntity?.Density ?? 0;

            var entityBounds = new Rect(entity.Position, new Size(entity.Width, entity.Height));
            // The label rectangle starts at (left, top), so both the containment test and the
            // offsets use that placed rectangle.
            var labelBounds = new Rect(left, top, labelWidth, labelHeight);

            Point rotationCenter = RectCenter(entityBounds);
            if (entity.RotationAnchor == PositionPoint.TopLeft)
            {
                rotationCenter = entityBounds.TopLeft;
            }

            var rotationMatrix = new Matrix();
            rotationMatrix.RotateAt(entity.Rotation, rotationCenter.X, rotationCenter.Y);

            var rotatedBounds = Rect.Transform(entityBounds, rotationMatrix);

            if (labelBounds.Contains(rotatedBounds))
            {
                return changed;
            }

            var correctionMatrix = new Matrix();

            ApplyCorrectionScale(entity, ref labelBounds, ref entityBounds, ref rotatedBounds, ref correctionMatrix);

            var scaledRotatedBounds = Rect.Transform(entityBounds, correctionMatrix * rotationMatrix);

            ApplyCorectionOffset(ref labelBounds, ref scaledRotatedBounds, ref correctionMatrix);

            Point[] destinationPoints = new[] { entityBounds.TopLeft, entityBounds.TopRight, entityBounds.BottomRight };

            correctionMatrix.Transform(destinationPoints);

            entity.Position = destinationPoints[0];

            // Update all related DataBoundEntities position
            foreach (var entityItem in Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(), new[] { entity }))
            {
                entityItem.Position = destinationPoints[0];
            }

            var newWidth = destinationPoints[1].X - destinationPoints[0].X;
            var newHeight = destinationPoints[2].Y - destinationPoints[1].Y;

            var groupEntity = entity as GroupEntity;

            if (groupEntity == null)
            {
                entity.Width = newWidth;
                entity.Height = newHeight;
            }
            else if (!groupEntity.IsChildDepended)
            {
                entity.Width = newWidth;
                entity.Height = newHeight;
            }

            UpdateLabelEntitySize(entity);

            if (!entity.Width.IsEqualTo(newWidth) || !entity.Height.IsEqualTo(newHeight))
            {
                entity.Position = entityBounds.Location;
                foreach (var entityItem in Region.GetAllRelatedDataBoundEntites(ActiveRegion.GetEntitiesByLabelNumber(), new[] { entity }))
                {
                    entityItem.Position = entityBounds.Location;
                }
                if (groupEntity == null)
                {
                    entity.Width = entityBounds.Width;
                    entity.Height = entityBounds.Height;
                }
                else if (!groupEntity.IsChildDepended)
                {
                    entity.Width = entityBounds.Width;
                    entity.Height = entityBounds.Height;
                }
            }

            if (entity.Position.X != pos.X || entity.Position.Y != pos.Y)
            {
                PushUndoItem(new MoveSelectionHistoryItem(new MovedEntity(entity, pos, entity.Position), this));
                changed = true;
            }

            var resizedEntity = new ResizedEntity(entity, oldSize, new Size(entity.Width, entity.Height),
                        pos, entity.Position,
                        oldPoint1, lineEntity?.Point1 ?? new Point(),
                        oldPoint2, lineEntity?.Point2 ?? new Point(),
                        barDensity, barcodeEntity?.Density ?? 0);

            if (resizedEntity.HasChanges())
            {
                PushUndoItem(new ResizeSelectionHistoryItem(new List<ResizedEntity> { resizedEntity }, this));
                changed = true;
            }

            return changed;
        }

        #endregion Keep entity inside label

        /// <summary>
        /// Collects zone ids of zone containers that are selected on the label or are the direct
        /// parent of a selected entity; Distinct removes repeats when several children share a
        /// zone.
        /// </summary>
        public IEnumerable<Guid> GetSelectedZoneIds(Region region, int labelNumber)
        {
            return this.SelectionManager.GetSelectedEntitiesOnLabel(labelNumber, region).Select(GetEntityZoneContainer).Where(e => e != null).Select(x => x.ZoneId).Distinct();
        }

        /// <summary>
        /// Looks only at the entity and its immediate parent; deeper ancestors are not searched,
        /// and null is returned when neither is a zone container.
        /// </summary>
        private static ZoneContainerEntity GetEntityZoneContainer(EntityBase entity)
        {
            return (entity as ZoneContainerEntity) ?? (entity.Parent as ZoneContainerEntity);
        }

        #region Correction

        /// <summary>
        /// Barcodes are scaled only along their height, so bar widths are kept. Example at 0°:
        /// entity height 2 and label height 1.5 give scaleY = 1 + (1.5 - 2) / (2 * 1) = 0.75, a
        /// height of 1.5. At 90° the height lies across the label, so horizontal overflow uses sin;
        /// width 1 against rotated width 2 gives 0.5.
        /// </summary>
        private static void ApplyCorrectionScale(EntityBase entity, ref Rect labelBounds, ref Rect entityBounds, ref Rect rotatedBounds, ref Matrix correctionMatrix)
        {
            Vector scale = new Vector(1, 1);
            Point rotationScaleCenter = RectCenter(entityBounds);

            if (entity is BarcodeEntity)
            {
                var rotation = entity.Rotation.DegreesToRadians();

                var barcodeScaleY = 1 + (labelBounds.Height - rotatedBounds.Height) / (entityBounds.Height * Math.Abs(Math.Cos(rotation)));
                var barcodeScaleX = 1 + (labelBounds.Width - rotatedBounds.Width) / (entityBounds.Height * Math.Abs(Math.Sin(rotation)));

                // A factor outside (0, 1] is reset to 1. A barcode is never enlarged, and a shrink
                // that would need a zero or negative height is dropped.
                if (barcodeScaleY <= 0 || barcodeScaleY > 1)
                {
                    barcodeScaleY = 1;
                }

                if (barcodeScaleX <= 0 || barcodeScaleX > 1)
                {
                    barcodeScaleX = 1;
                }

                scale.Y = Math.Min(barcodeScaleY, barcodeScaleX);
                correctionMatrix.ScaleAt(scale.X, scale.Y, rotationScaleCenter.X, rotationScaleCenter.Y);
            }
            else if (!(entity is RichTextEntity))
            {
                // Each ratio is capped at 1, so an entity is only ever shrunk. Example: rotated
                // width 5 on a label 4 wide gives 0.8.
                scale.X = Math.Min(labelBounds.Width / rotatedBounds.Width, 1);
                scale.Y = Math.Min(labelBounds.Height / rotatedBounds.Height, 1);

                // At non-right angles a non-uniform scale would shear the rotated shape, so the
                // smaller factor is used on both axes.
                if (entity.Rotation % 90 != 0)
                {
                    scale.X = scale.Y = Math.Min(scale.X, scale.Y);
                }

                // Rotating, scaling and rotating back applies the factors along the label's axes.
                // At 90°, the label-width factor therefore shrinks the entity's height.
                correctionMatrix.RotateAt(entity.Rotation, rotationScaleCenter.X, rotationScaleCenter.Y);
                correctionMatrix.ScaleAt(scale.X, scale.Y, rotationScaleCenter.X, rotationScaleCenter.Y);
                correctionMatrix.RotateAt(-entity.Rotation, rotationScaleCenter.X, rotationScaleCenter.Y);
            }
        }

        /// <summary>
        /// Shifts the scaled, rotated bounds back into the label. Example: label 0 to 4 and bounds
        /// 3 to 6 give rightOffset -2, so the entity moves to 1 to 4.
        /// </summary>
        private static void ApplyCorectionOffset(ref Rect labelBounds, ref Rect scaledRotatedBounds, ref Matrix correctionMatrix)
        {
            Vector offset = new Vector(0, 0);

            var rightOffset = labelBounds.Right - scaledRotatedBounds.Right;
            var leftOffset = labelBounds.Left - scaledRotatedBounds.Left;

            // When the entity is wider than the label, the left edge wins, and the overflow stays
            // on the right.
            if (leftOffset > 0)
            {
                offset.X = leftOffset;
            }
            else if (rightOffset < 0)
            {
                offset.X = rightOffset;
            }

            // Also stops the shifted left edge from going below zero, measured from absolute zero
            // rather than the label's left edge.
            var leftOffsetNew = scaledRotatedBounds.Left + offset.X;
            if (leftOffsetNew < 0)
            {
                offset.X += Math.Abs(leftOffsetNew);
            }

            var bottomOffset = labelBounds.Bottom - scaledRotatedBounds.Bottom;
            var topOffset = labelBounds.Top - scaledRotatedBounds.Top;

            // Vertical handling mirrors the horizontal: the top edge takes priority, then the
            // bottom, then a clamp so the top edge is not below zero.
            if (topOffset > 0)
            {
                offset.Y = topOffset;
            }
            else if (bottomOffset < 0)
            {
                offset.Y = bottomOffset;
            }

            var topOffsetNew = scaledRotatedBounds.Top + offset.Y;
            if (topOffsetNew < 0)
            {
                offset.Y += Math.Abs(topOffsetNew);
            }

            correctionMatrix.Translate(offset.X, offset.Y);
        }

        private static Point RectCenter(Rect rect)
        {
            return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
        }

        /// <summary>
        /// Returns false when there is nothing to compare. Returns true when the shape contains the
        /// other shape's entity; otherwise AreEntitiesRelated decides, receiving null for any
        /// entity lacking dynamic properties.
        /// </summary>
        private static bool IsRelatedShapes(IShape shape, IShape shapeToCompare, bool isIncludeUnique)
        {
            if (shapeToCompare == null)
            {
                return false;
            }

            if (shape.ContainsLabelEntity(shapeToCompare.LabelEntity))
            {
                return true;
            }

            var entiyWDP = shape.LabelEntity as EntityWithDynamicProperties;
            var entityToCompareWDP = shapeToCompare.LabelEntity as EntityWithDynamicProperties;
            if (AreEntitiesRelated(entiyWDP, entityToCompareWDP, isIncludeUnique))
            {
                return true;
            }

            return false;
        }

        #endregion Correction
    }
}
