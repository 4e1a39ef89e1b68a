/*
 * Removes label entities together with everything linked to them, records the deletion for undo,
 * and keeps the surface consistent afterwards. The deletion set grows from the selected entities
 * through data-bound siblings, object copies, barcodes and their human-readable text, and
 * mirror-linked ends. It is then removed label by label and deselected. Undo items for the
 * deletion and for any data scheme left unused are pushed. The other members pick the shape a move
 * or resize should act on, collect linked entities from nested shape containers and pass property
 * changes on to them. They also decide whether one object is selected across adjacent labels, and
 * hold small redraw, notification and label-count helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using PrintEngine.UI.Common;
using static PrintEngine.LabelEditor.BarcodeHumanReadableEntitiesHelper;
using Brush = System.Windows.Media.Brush;
using Control = System.Windows.Controls.Control;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using PropertiesResizingChanges = System.Collections.Generic.Dictionary<System.Guid, (object oldProperties, object newProperties)>;
using u = System.ValueTuple<PrintEngine.UDF.LabelContent, PrintEngine.UDF.ZoneContainerEntity>;

namespace PrintEngine.LabelEditor
{
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo, INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        /// <summary>
        /// Nothing is removed until the full set is built; the removal, deselection, label checks
        /// and undo pushes then all run inside one selection-changed suppression scope. The barcode
        /// text update runs only after that scope has ended.
        /// </summary>
        private void DeleteEntities(Region region, EntityBase[] entities, bool deleteAllLinkedToDataItem, bool shouldPushRemovedDbDataSourceHistoryItem = true, bool deleteBarcodesAssociatedWithSelectedHrText = false)
        {
            // The union keeps every passed entity even when it has no data-bound relatives, and
            // Distinct drops entities found through both routes.
            List<EntityBase> entitiesToDelete = deleteAllLinkedToDataItem ? Region.GetAllRelatedDataBoundEntites(region.GetEntitiesByLabelNumber(), entities).Union(entities).Distinct().ToList() : entities.ToList();

            // Both queries are lazy and are only evaluated by the unions below; they add
            // cross-zone copies and standard object copies of the passed entities only.
            var entitiesFromOtherZones = entities.Where(entity => entity.IsEntityObjectCopyAcrossZones()).SelectMany(entity => entity.GetRelatedCopiedObjects());
            var entitiesCopiedAndSelected = entities.Where(entity => entity.IsEntityObjectCopied()).SelectMany(entity => ObjectCopiesHelper.GetRelatedEntities(LabelDesign, entity));

            entitiesToDelete = entitiesToDelete.Union(entitiesFromOtherZones).Distinct().ToList();
            entitiesToDelete = entitiesToDelete.Union(entitiesCopiedAndSelected).Distinct().ToList();

            // Taken from the expanded set before human-readable text is added. The list either
            // joins the deletion or is used at the end to update the barcodes that remain.
            List<BarcodeEntity> barcodeEntities = GetBarcodeEntitiesAssociatedWithEntityList(this, entitiesToDelete).ToList();

            if(deleteBarcodesAssociatedWithSelectedHrText)
            {
                entitiesToDelete = entitiesToDelete.Union(barcodeEntities).Distinct().ToList();
            }

            // Human-readable text linked to anything in the final set is added last, so text tied
            // to barcodes added just above is removed too.
            entitiesToDelete = GetHumanReadableTextAssociatedToEntityList(entitiesToDelete).Union(entitiesToDelete).Distinct().ToList();

            // Mirror-linked partners are looked up only for the originally passed entities.
            // AddRange may add duplicates, which the hash set below absorbs.
            if (IsLineMode && IsDuplicateEnds)
            {
                foreach (EntityBase entity in entities)
                {
                    entitiesToDelete.AddRange(ActiveRegion.GetAllMirrorLinkedEntities(entity));
                }
            }

            // The hash set gives constant-time membership tests in the scan below and is the
            // single deduplicated set handed to removal and deselection.
            HashSet<EntityBase> entitiesToDeleteHashSet = new HashSet<EntityBase>(entitiesToDelete);

            using (SelectionChangedController.SuppressSelectionChanged())
            {
                IEnumerable<EntityInfo> allRegionEntities;

                // In line mode entities sit inside zone containers, so the scan goes through each
                // zone and records its id. It records the last original line number only for
                // wiremarked zones and null otherwise.
                if (IsLineMode)
                {
                    allRegionEntities = region.LabelContents
                        .SelectMany(labelContent => labelContent.LabelEntities.OfType<ZoneContainerEntity>(), (labelContent, zoneEntity) => (labelContent, zoneEntity))
                        .SelectMany(a => a.zoneEntity.LabelEntities, (a, entity) => new EntityInfo(entity, a.labelContent.LabelNumber, a.zoneEntity.ZoneId, !a.zoneEntity.IsWiremarked ? null : (int?)a.zoneEntity.LineNumberOfLastOriginalText));
                }
                else
                {
                    // Outside line mode entities sit directly on the label content, so zone id and
                    // line number stay null.
                    allRegionEntities = region.LabelContents
                        .SelectMany(labelContent => labelContent.LabelEntities, (labelContent, entity) => new EntityInfo(entity, labelContent.LabelNumber, null, null));
                }

                // One record is made for each label content where a target entity occurs,
                // capturing the region, label, zone and line data that the history item receives.
                DeletedEntity[] entitiesToDeleteAtAnyLabel = allRegionEntities.Where(x => entitiesToDeleteHashSet.Contains(x.Entity)).Select(z => new DeletedEntity(z.Entity, region, z.LabelNumber, z.ZoneId, z.LineNumberOfLastOriginalText)).ToArray();

                if (IsLineMode)
                {
                    foreach (DeletedEntity entity in entitiesToDeleteAtAnyLabel)
                    {
                        // ZoneId was always filled from the zone container in line mode, so the
                        // cast to Guid has a value here.
                        region.RemoveLabelEntity(entity.LabelEntity, (Guid)entity.ZoneId, true);

                        // Parent is read after the removal; for a wiremarked zone StartWireMark
                        // runs once per removed entity, so a zone losing three entities gets three
                        // calls.
                        ZoneContainerEntity zoneEntity = entity.LabelEntity.Parent as ZoneContainerEntity;
                        if (zoneEntity != null && zoneEntity.IsWiremarked)
                        {
                            zoneEntity.StartWireMark();
                        }
                    }
                }
                else
                {
                    // Outside line mode the whole set is removed in one call, without zone
                    // information.
                    region.RemoveLabelEntites(entitiesToDeleteHashSet, true);
                }

                // Removed entities are dropped from the selection on every label so nothing
                // selected points at an entity no longer on the surface.
                SelectionManager.DeselectEntitiesOnAllLabels(entitiesToDeleteHashSet);

                // Only labels that actually held a removed entity are passed to the auto-repeat
                // length check.
                var affectedLabelNumbers = entitiesToDeleteAtAnyLabel.SelectMany(x => x.GetLabelNumbers()).Distinct();
                CheckAutoRepeatLengthForLabels(affectedLabelNumbers, true);

                // The deletion item is pushed before any scheme removal item below.
                PushUndoItem(new DeleteSelectionHistoryItem(entitiesToDeleteAtAnyLabel));

                // Schemes are gathered from data-bound entities that were deleted, and Distinct
                // makes each scheme checked once.
                List<Guid> usedDataSchemeIdsBeforeRemoval = entitiesToDeleteHashSet.OfType<IDataBoundEntity>().Where(x => x.IsDataBound).Select(x => x.DataSchemeId).Distinct().ToList();

                foreach (var schemeId in usedDataSchemeIdsBeforeRemoval)
                {
                    // The scheme is fetched before RemoveSchemeIfNotUsed so the history item can
                    // still hold it after the design drops it. A null lookup afterwards shows it
                    // was removed, and a scheme still in use pushes nothing.
                    Design design = region.OwnerDesign;
                    UdfDataScheme scheme = design.GetDataScheme(schemeId);
                    design.RemoveSchemeIfNotUsed(schemeId);
                    if (design.GetDataScheme(schemeId) == null)
                    {
                        if (shouldPushRemovedDbDataSourceHistoryItem)
                        {
                            PushUndoItem(new RemoveDbDataSourceHistoryItem(design, scheme));
                        }
                    }
                }
            }

            // When the associated barcodes were deleted there is nothing left to reposition.
            // Otherwise each barcode linked to a deleted entity is updated with
            // PositionPoint.None.
            if (!deleteBarcodesAssociatedWithSelectedHrText)
            {
                BarcodeHumanReadableEntitiesHelper.UpdateBarcodesTextPosition(this, barcodeEntities, PositionPoint.None);
            }
        }

        /// <summary>
        /// Returns null unless exactly one label surface is selected. A single shape is returned
        /// alone, any other count returns the whole selection group, even an empty one, and a shape
        /// open for editing yields null.
        /// </summary>
        private IShape GetShapeToResize()
        {
            IShape shape = null;

            if (SelectedLabelSurfaceNumbers.Count != 1)
            {
                return null;
            }

            var labelSurface = SelectedLabelSurfaces.First();
            var label = labelSurface.GetLabelForRegion(ActiveRegion);
            if (label.SelectionGroup.Shapes.Count == 1)
                shape = label.SelectionGroup.Shapes[0];
            else
                shape = label.SelectionGroup;

            if (shape.IsOpenForEditing)
            {
                shape = null;
            }
            return shape;
        }

        /// <summary>
        /// Like GetShapeToResize, but an empty selection group or a shape that cannot move also
        /// returns null.
        /// </summary>
        private IShape GetShapeToMove()
        {
            IShape shape = null;

            if (SelectedLabelSurfaceNumbers.Count != 1)
            {
                return null;
            }

            var labelSurface = SelectedLabelSurfaces.First();
            var label = labelSurface.GetLabelForRegion(ActiveRegion);
            if (label.SelectionGroup.Shapes.Count == 0)
            {
                return null;
            }
            else if (label.SelectionGroup.Shapes.Count == 1)
            {
                shape = label.SelectionGroup.Shapes[0];
            }
            else
            {
                shape = label.SelectionGroup;
            }

            if (shape.IsOpenForEditing || !shape.CanMove)
            {
                return null;
            }

            return shape;
        }

        /// <summary>
        /// Walks nested containers recursively and returns only leaf entities that are currently
        /// data-bound; the result is lazy and is built only when it is enumerated.
        /// </summary>
        public IEnumerable<IDataBoundEntity> GetDataBoundEntitiesFromShape(IShape shape)
        {
            IShapeContainer container = shape as IShapeContainer;
            if (container == null)
            {
                IDataBoundEntity dataBoundEntity = shape.LabelEntity as IDataBoundEntity;
                if (dataBoundEntity == null || !dataBoundEntity.IsDataBound)
                {
                    return Enumerable.Empty<IDataBoundEntity>();
                }
                return new IDataBoundEntity[] { dataBoundEntity };
            }
            return container.Shapes.SelectMany(x => { return GetDataBoundEntitiesFromShape(x); });
        }

        /// <summary>
        /// Recursively collects leaf entities that are data-bound or are object copies, within or
        /// across zones; leaves with neither are skipped.
        /// </summary>
        public virtual IEnumerable<EntityBase> GetEntitiesFromShape(IShape shape)
        {
            IShapeContainer container = shape as IShapeContainer;
            if (container == null)
            {
                IDataBoundEntity dataBoundEntity = shape.LabelEntity as IDataBoundEntity;
                bool isDataBound = (dataBoundEntity != null && dataBoundEntity.IsDataBound);
                bool objectCopyAcrossZones = shape.LabelEntity.IsEntityObjectCopyAcrossZones() || shape.LabelEntity.IsEntityObjectCopied();
                if (isDataBound || objectCopyAcrossZones)
                {
                    var e = shape.LabelEntity;
                    return new EntityBase[] { e };
                }
                return Enumerable.Empty<EntityBase>();
            }
            return container.Shapes.SelectMany(internalShape => GetEntitiesFromShape(internalShape));
        }

        /// <summary>
        /// Flags regions in order and stops at the first already flagged one: with regions A unset,
        /// B set and C unset, A is set, the loop stops at B and C is left unchanged. Nothing
        /// happens unless duplicate ends is on.
        /// </summary>
        private void SetRegionHasMirrorLinkedEntitiesProperty()
        {
            if (IsDuplicateEnds)
            {
                foreach (Region region in Regions)
                {
                    if (region.HasMirrorLinkedEntities)
                    {
                        break;
                    }
                    region.HasMirrorLinkedEntities = true;
                }
            }
        }

        /// <summary>
        /// Same walk as the mirror-linked flag, for rotated ends: regions are flagged in order
        /// until one already flagged stops the loop.
        /// </summary>
        private void SetRegionHasRotatedEndsProperty()
        {
            if (IsRotateEnds)
            {
                foreach (Region region in Regions)
                {
                    if (region.HasRotatedEnds)
                    {
                        break;
                    }
                    region.HasRotatedEnds = true;
                }
            }
        }

        /// <summary>
        /// A leaf counts only if it has the mirror-linked key; it is returned with all its
        /// partners, looked up in the active region rather than the entity's own region.
        /// </summary>
        private IEnumerable<EntityWithDynamicProperties> GetMirrorLinkedEntitiesFromShape(IShape shape)
        {
            IShapeContainer container = shape as IShapeContainer;
            var dynamicEntities = new List<EntityWithDynamicProperties>();
            if (container == null)
            {
                EntityWithDynamicProperties dynamicEntity = shape.LabelEntity as EntityWithDynamicProperties;
                if (dynamicEntity == null || !dynamicEntity.HasMirrorLinkedEntitiesKey())
                {
                    return dynamicEntities;
                }
                dynamicEntities.Add(dynamicEntity);
                dynamicEntities.AddRange(ActiveRegion.GetAllMirrorLinkedEntities(dynamicEntity));
                return dynamicEntities;
            }
            return container.Shapes.SelectMany(x => { return GetMirrorLinkedEntitiesFromShape(x); });
        }

        /// <summary>
        /// Accepts either plain EntityProperties or a composite holding an EntityProperties part;
        /// any other type gives null.
        /// </summary>
        private EntityProperties TryExtractEntityProperties(IEntityProperties entityProperties)
        {
            var entProps = entityProperties as EntityProperties;
            if (entProps == null)
            {
                var compositeEntityProperties = entityProperties as CompositeLabelEntityProperties;
                if (compositeEntityProperties != null)
                {
                    entProps = (EntityProperties)compositeEntityProperties.Get(typeof(EntityProperties));
                }
            }
            return entProps;
        }

        /// <summary>
        /// Tri-state: null when either side lacks EntityProperties or a position, so callers can
        /// tell "unknown" from "unchanged". Any nonzero difference counts, so X moving from 10 to
        /// 10.5 gives true and equal positions give false.
        /// </summary>
        private bool? PositionHasChanged(IEntityProperties oldEntityProperties, IEntityProperties newEntityProperties)
        {
            EntityProperties oldProps = TryExtractEntityProperties(oldEntityProperties);
            EntityProperties newProps = TryExtractEntityProperties(newEntityProperties);

            if (oldProps == null || newProps == null)
                return null;

            if (!oldProps.Position.HasValue || !newProps.Position.HasValue)
                return null;

            double xDiff = Math.Abs(oldProps.Position.Value.X - newProps.Position.Value.X);
            double yDiff = Math.Abs(oldProps.Position.Value.Y - newProps.Position.Value.Y);

            return xDiff > double.Epsilon || yDiff > double.Epsilon;
        }

        /// <summary>
        /// Propagates a parent shape's property change to the entities linked to this one, always
        /// excluding the entity itself. Non-unique data-bound entities use the region's
        /// data-binding lookup, and all others use their object-copy relations.
        /// </summary>
        private void UpdateBoundEntityProperties(EntityBase entity, IEntityProperties oldParentShapeProperties, IEntityProperties newParentShapeProperties, Point? overrideOffset)
        {
            IDataBoundEntity dataBoundEntity = entity as IDataBoundEntity;

            bool isCopyAcrossZones = entity.IsEntityObjectCopyAcrossZones();
            bool isObjectCopied = entity.IsEntityObjectCopied();
            Guid standardObjectCopyId = Guid.Empty;
            entity.GetObjectCopiedId(out standardObjectCopyId);
            Guid acrossZonesObjectCopyId = entity.GetAcrossZonesObjectCopyId();
            Guid tempGuid = Guid.Empty;

            Func<EntityBase, bool> selectCondition;

            // The predicate passes an entity only when it shares the passed entity's copy kind and
            // copy id. Because && binds tighter than ||, the cross-zone and standard tests are
            // separate alternatives. A missing key compares as Guid.Empty.
            if (dataBoundEntity != null && !dataBoundEntity.IsUnique)
            {
                selectCondition = e => e.IsEntityObjectCopyAcrossZones() && isCopyAcrossZones
                                  && acrossZonesObjectCopyId == (e.TryGetValue(EntityWithDynamicProperties.AcrossZonesObjectCopiedIdKey, out tempGuid) ? tempGuid : Guid.Empty)

                                  || e.IsEntityObjectCopied() && isObjectCopied
                                  && standardObjectCopyId == (e.TryGetValue(EntityWithDynamicProperties.ObjectCopiedIdKey, out tempGuid) ? tempGuid : Guid.Empty);

                // Candidates must share the scheme, column and column format index of the passed
                // entity as well as pass the copy predicate.
                EntityBase[] allLinkedEntities = dataBoundEntity.ParentRegion.GetDataAllBoundEntities(dataBoundEntity.DataSchemeId, dataBoundEntity.DataColumn, dataBoundEntity.ColumnFormatIndex, selectCondition).ToArray();

                EntityBase[] allLinkedEntitiesExceptPassed = allLinkedEntities.Except(new EntityBase[] { entity }).ToArray();
                UpdateBoundAndLinkedEntityProperties(allLinkedEntitiesExceptPassed, oldParentShapeProperties, newParentShapeProperties, overrideOffset);

                return;
            }

            // Both copy sources are merged, since cross-zone copies come from the entity and
            // standard copies come from the design.
            List<EntityBase> relatedCopiedEntities = entity.GetRelatedCopiedObjects().ToArray().ToList();
            List<EntityBase> relatedCopyEntities = ObjectCopiesHelper.GetRelatedEntities(LabelDesign, entity).ToList();
            IEnumerable<EntityBase> entities = relatedCopiedEntities.Union(relatedCopyEntities);
            EntityBase[] entitiesExceptPassed = entities.Except(new EntityBase[] { entity }).ToArray();
            UpdateBoundAndLinkedEntityProperties(entitiesExceptPassed, oldParentShapeProperties, newParentShapeProperties, overrideOffset);
        }

        /// <summary>
        /// Builds the same copy-matching predicate as the inline one in UpdateBoundEntityProperties
        /// from precomputed flags and ids. The captured tempGuid is only an out target and is read
        /// straight after each TryGetValue.
        /// </summary>
        private Func<EntityBase, bool> GenerateObjectCopyFilterFunction(bool isCopyAcrossZones, bool isObjectCopied, Guid standardObjectCopyId, Guid acrossZonesObjectCopyID)
        {
            Guid tempGuid = Guid.Empty;
            return e => e.IsEntityObjectCopyAcrossZones()
                        && isCopyAcrossZones
                        && acrossZonesObjectCopyID == (e.TryGetValue(EntityWithDynamicProperties.AcrossZonesObjectCopiedIdKey, out tempGuid) ? tempGuid : Guid.Empty)

                        || e.IsEntityObjectCopied() && isObjectCopied
                        && standardObjectCopyId == (e.TryGetValue(EntityWithDynamicProperties.ObjectCopiedIdKey, out tempGuid) ? tempGuid : Guid.Empty);
        }

        /// <summary>
        /// Passes the change to every mirror partner in the entity's own region except the entity
        /// itself, with no offset argument.
        /// </summary>
        private void UpdateMirrorLinkedEntityProperties(EntityWithDynamicProperties linkedEntity, IEntityProperties oldParentShapeProperties, IEntityProperties newParentShapeProperties)
        {
            EntityWithDynamicProperties[] allLinkedEntities = linkedEntity.ParentRegion.GetAllMirrorLinkedEntities(linkedEntity).ToArray();

            EntityBase[] allLinkedEntitiesExceptPassed = allLinkedEntities.Except(new EntityBase[] { linkedEntity }).ToArray();
            UpdateBoundAndLinkedEntityProperties(allLinkedEntitiesExceptPassed, oldParentShapeProperties, newParentShapeProperties);
        }

        /// <summary>
        /// The first selected entity whose shape is found becomes the reference shape and sets both
        /// label bounds. The result turns true only when that entity occurs on more than one label,
        /// and any later entity that breaks the pattern clears it.
        /// </summary>
        private bool TryGetSelectedLinkedShape(out IShape linkedShape, out int startLabel, out int endLabel)
        {
            bool sameObjectMultiSelect = false;
            linkedShape = null;
            startLabel = 0;
            endLabel = 0;

            foreach (var labelNumber in SelectedLabelSurfaceNumbers)
            {
                foreach (Region region in Regions)
                {
                    foreach (var entity in SelectionManager.GetSelectedEntitiesOnLabel(labelNumber, region).ToList())
                    {
                        if (linkedShape == null)
                        {
                            // Only reached while no reference shape has been found, so this branch
                            // can run again for later entities if earlier ones had no matching
                            // label or shape.
                            var label = GetLabelSurfaceFromLabelNumber(labelNumber).Labels.Where(x => x.Region == region).FirstOrDefault();
                            if (label != null)
                            {
                                if (IsLineMode)
                                {
                                    linkedShape = label.GetShapes().OfType<IStackedTextShape>().SelectMany(x => x.Shapes).Where(x => x.LabelEntity == entity).FirstOrDefault();
                                }
                                else
                                {
                                    linkedShape = label.GetShapes().Where(x => x.LabelEntity == entity).FirstOrDefault();
                                }

                                if (linkedShape != null)
                                {
                                    startLabel = labelNumber;
                                    endLabel = labelNumber;

                                    if(region.GetLabelEntityLabelCount(entity) > 1)
                                    {
                                        sameObjectMultiSelect = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ZoneContainerEntity zoneEntity = null;
                            if (IsLineMode)
                            {
                                Guid? testZoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);
                                if (testZoneId.HasValue)
                                {
                                    zoneEntity = region.GetZoneContainer(testZoneId.Value, labelNumber, false);
                                }
                            }

                            if (IsLineMode && zoneEntity != null && zoneEntity.IsWiremarked)
                            {
                                var lineFrequency = zoneEntity.LineNumberOfLastOriginalText + 1;

                                if ((((RichTextEntity)linkedShape.LabelEntity).LineNumber - ((RichTextEntity)entity).LineNumber) % lineFrequency != 0)
                                {
                                    sameObjectMultiSelect = false;
                                }
                            }
                            else if (linkedShape.ContainsLabelEntity(entity))
                            {
                                //and are consequential/adjacent labels  (labelNumber - previousLabelNumber == 1)
                                if ((labelNumber - endLabel) == 1)
                                {
                                    endLabel = labelNumber;
                                }
                                else
                                {
                                    sameObjectMultiSelect = false;
                                }
                            }
                            else
                            {
                                //handle case that not all shape objects are in sameObjectMultiSelect mode
                                sameObjectMultiSelect = false;
                            }
                        }
                    }
                }
            }

            return sameObjectMultiSelect;
        }

        /// <summary>
        /// Reaching the maximum already counts as exceeded: 100 labels with a maximum of 100
        /// returns true.
        /// </summary>
        private bool LimitExceed()
        {
            if (TotalNumberOfLabels < MaximumSupportedLabels)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each internal child is cast to LabelSurface, and every label on it redraws all its
        /// shapes.
        /// </summary>
        private void RedrawAllLabels()
        {
            for (int ii = 0; ii < InternalChildren.Count; ii++)
            {
                foreach (Label label in ((LabelSurface)InternalChildren[ii]).Labels)
                {
                    label.RedrawAllShapes();
                }
            }
        }

        /// <summary>
        /// The visual is invalidated even when nobody is subscribed, so any property notification
        /// also triggers a redraw.
        /// </summary>
        private void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Starts at Int32.MaxValue so any real surface number replaces it. The count check
        /// overrides the result with -1 when nothing is selected.
        /// </summary>
        private int SmallestSelectedLabelNumber()
        {
            var number = Int32.MaxValue;

            foreach (LabelSurface labelSurface in SelectedLabelSurfaces)
            {
                if (labelSurface.LabelSurfaceNumber < number)
                {
                    number = labelSurface.LabelSurfaceNumber;
                }
            }

            if (SelectedLabelSurfaceNumbers.Count == 0)
            {
                number = -1;
            }

            return number;
        }

        /// <summary>
        /// Outside line mode no line check runs and false is returned. In line mode the result of
        /// the lines-not-on-label check is passed on.
        /// </summary>
        private bool HandleLineChangesAfterPropertyChanged(IEnumerable<EntityBase> entities)
        {
            if (!IsLineMode)
            {
                return false;
            }

            return CheckForLinesNotOnLabelAfterPropertyChanged(entities);
        }
    }
}
