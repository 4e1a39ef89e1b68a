/*
 * Copies one label entity (the prototype) and its human-readable companions onto a set of label
 * positions across the zones of the prototype's region, then deletes the prototype and records
 * undo data. The caller sets StartLabelCopyObject, PartInfo, DataValue, ZoneId, LineNumber and
 * IsCopyObjectToAll, and EntityProtoType, and then calls CopyObjectsAcrossZones. That method
 * clones the prototype once per affected index, places each clone in a zone, and gives all clones
 * one shared copy id. In copy-to-all mode it first works out a source and target zone and its own
 * index range, shifts the prototype onto the target zone for the copy, and afterwards shifts it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace TORVOVO.Common.Components
{
    public class AcrossZonesObjectCopyHelper
    {
        /// <summary>
        /// Holds the index range built by SetupZonesToMoveEntityInCopyToAll, which is 0 to zones
        /// times label contents minus one. CopyObjectsAcrossZones swaps it with the caller's index
        /// array for the duration of the loop.
        /// </summary>
        private int[] _affectedLabelCopyToAll = new int[] {};
        private string _dataValue = string.Empty;
        /// <summary>
        /// The zone closest to the prototype in copy-to-all mode. It is set only by
        /// SetupZonesToMoveEntityInCopyToAll.
        /// </summary>
        private PrintEngine.LabelEditor.ZoneItem _sourceZoneItem;
        /// <summary>
        /// The first printable zone in the Down direction, starting from the source zone. It is set
        /// only by SetupZonesToMoveEntityInCopyToAll.
        /// </summary>
        private PrintEngine.LabelEditor.ZoneItem _targetZoneItem;
        private int? _startLabelCopyObject;
        private bool _isCopyObjectToAll;
        private Guid? _zoneId;
        private int? _lineNumber;
        private LabelPartInfo _partInfo;
        private EntityBase _entityPrototype;
        private IEnumerable<EntityBase> _humanReadablePrototypes;

        /// <summary>
        /// True only when both zones are known and differ. Only then is the prototype shifted
        /// before the copy and shifted back afterwards.
        /// </summary>
        private bool MustMoveEntityPrototype
        {
            get
            {
                if (_sourceZoneItem == null || _targetZoneItem == null)
                    return false;
                if (_sourceZoneItem.Id == _targetZoneItem.Id)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The first label number used for copies. CopyObjectsAcrossZones reads .Value, so it must
        /// be set before the call or an InvalidOperationException is thrown.
        /// </summary>
        public int? StartLabelCopyObject
        {
            get => _startLabelCopyObject;
            set
            {
                if (_startLabelCopyObject == value)
                    return;
                _startLabelCopyObject = value;
            }
        }

        public bool IsCopyObjectToAll
        {
            get => _isCopyObjectToAll;
            set
            {
                if (_isCopyObjectToAll == value)
                    return;
                _isCopyObjectToAll = value;
            }
        }

        /// <summary>
        /// When set, copies are added in line mode: each add passes the id of the zone chosen for
        /// that copy, and the prototype is removed per zone at the end. When null, clones are
        /// repositioned over their zone instead.
        /// </summary>
        public Guid? ZoneId
        {
            get => _zoneId;
            set
            {
                if (_zoneId == value)
                    return;
                _zoneId = value;
            }
        }

        public int? LineNumber
        {
            get => _lineNumber;
            set
            {
                if (_lineNumber == value)
                    return;
                _lineNumber = value;
            }
        }

        public LabelPartInfo PartInfo
        {
            get => _partInfo;
            set
            {
                if (_partInfo == value)
                    return;
                _partInfo = value;
            }
        }

        public string DataValue
        {
            get => _dataValue;
            set
            {
                if (_dataValue == value)
                    return;
                _dataValue = value;
            }
        }
        
        /// <summary>
        /// Setting a new prototype also overwrites HumanReadablePrototypes with the defaults
        /// derived from it. Assign this before any custom HumanReadablePrototypes, or those will be
        /// replaced.
        /// </summary>
        public EntityBase EntityProtoType
        {
            get => _entityPrototype;
            set
            {
                if (_entityPrototype == value)
                    return;
                _entityPrototype = value;
                HumanReadablePrototypes = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(_entityPrototype);
            }
        }

        public IEnumerable<EntityBase> HumanReadablePrototypes
        {
            get => _humanReadablePrototypes;
            set
            {
                if (_humanReadablePrototypes == value)
                    return;
                _humanReadablePrototypes = value;
            }
        }

        /// <summary>
        /// Always returns true; failures surface as exceptions. affectedLabelNumbers must be
        /// non-empty, because Max throws on an empty array. Each index i in it maps to zone (i +
        /// dropped zone index) mod zone count and label (i + dropped zone index) / zone count +
        /// StartLabelCopyObject. For example, with 4 zones, dropped index 1 and start 3: i=2 goes
        /// to zone 3 on label 3, and i=3 goes to zone 0 on label 4.
        /// </summary>
        public bool CopyObjectsAcrossZones(Design design, int[] affectedLabelNumbers,
            out UndoHistoryCopyObjectsAcrossZoneModel undoHistory)
        {
            undoHistory = new UndoHistoryCopyObjectsAcrossZoneModel();
            // In copy-to-all mode, the caller's indices are replaced by the computed full range.
            // The prototype is also placed on the target zone, so clones are laid out from there.
            if (IsCopyObjectToAll)
            {
                SetupZonesToMoveEntityInCopyToAll(EntityProtoType, PartInfo);
                if (MustMoveEntityPrototype)
                {
                    MoveEntityToZone(EntityProtoType, _sourceZoneItem, _targetZoneItem);
                    foreach (var hrPrototype in HumanReadablePrototypes)
                    {
                        MoveEntityToZone(hrPrototype, _sourceZoneItem, _targetZoneItem);
                    }
                }

                // This replaces only the local parameter variable. The caller's array is left
                // untouched, and the field receives a copy of it until the swap after the loop.
                SwitchArrays(ref _affectedLabelCopyToAll, ref affectedLabelNumbers);
            }

            // Stamped on every clone and its human-readable copies, so the group can later be
            // found as related copies. It is also stored as the new id in the undo history.
            var newObjectCopyId = Guid.NewGuid();
            var currentLabelCount = StartLabelCopyObject.Value;
            var deletedEntities = new List<DeletedEntity>();
            var createdEntities = new List<EntityBase>();
            var maxLabelIndex = affectedLabelNumbers.Max();
            // Walks every index up to the maximum and skips those not listed. Gaps keep their
            // positional meaning in the zone and label arithmetic.
            for (int i = 0; i <= maxLabelIndex; i++)
            {
                if (!affectedLabelNumbers.Contains(i))
                {
                    continue;
                }
                var region = EntityProtoType.ParentRegion;
                // currentLabelCount here still holds the value from the previous iteration, or
                // StartLabelCopyObject on the first pass. It may have been incremented there after
                // the last zone of a label.
                var newZoneItems = UdfObjectOperations.CreateZones(region, currentLabelCount, PartInfo);
                var entityPrototype = EntityProtoType.Clone();
                // Pairs the clone with its own human-readable prototypes, based on the shared
                // HumanReadablePrototypes. These are the list that is then stamped and positioned
                // with the clone.
                var entityPrototypeHumanReadableList = entityPrototype.GetHumanReadablePrototypeList(HumanReadablePrototypes);

                if (entityPrototype is IDataBoundEntity dbEntity)
                {
                    SetValueFromData(dbEntity, DataValue);
                }

                AdjustDynamicPropertiesForProtoTypes(entityPrototype, entityPrototypeHumanReadableList,
                    newObjectCopyId);

                // Finds the zone the prototype was dropped or copied into among the freshly built
                // zones. Its index in the evaluation order offsets every copy's zone and label.
                var droppedOrCopiedZone =
                    DataLayoutManagerHelper.FindDroppedZone(ZoneId, entityPrototype, newZoneItems);
                    
                var zonesToEvaluate =
                    DataLayoutManagerHelper.GetPrintablesZonesToEvaluate(droppedOrCopiedZone, newZoneItems,
                        LabelProcessingDirection.Down);
                var zonesToEvaluateCount = zonesToEvaluate.Count;
                var indexOfDroppedOrCopiedZone = zonesToEvaluate.IndexOf(droppedOrCopiedZone);
                var originalZoneId = ZoneId;
                var zoneEntityIndex = (i + indexOfDroppedOrCopiedZone) % zonesToEvaluateCount;
                var newZone = zonesToEvaluate[zoneEntityIndex];
                currentLabelCount =
                    (i + indexOfDroppedOrCopiedZone) / zonesToEvaluateCount + StartLabelCopyObject.Value;

                // ZoneId is temporarily overwritten with the chosen zone's id so that
                // AddEntityToRegion places the clone there. It is restored right after, so later
                // iterations and the final deletion see the original value.
                if (ZoneId != null)
                {
                    ZoneId = newZone.Id;
                    deletedEntities.AddRange(DataLayoutManagerHelper.AddEntityToRegion(entityPrototype, region, StartLabelCopyObject.Value,
                        currentLabelCount, Guid.Empty, ZoneId, LineNumber));

                    ZoneId = originalZoneId;
                }
                else
                {
                    // Without a zone id, the clone and each human-readable clone are moved by the
                    // offset between the dropped zone and the chosen zone. They are then added,
                    // and their human-readable entities registered on the same label.
                    DataLayoutManagerHelper.SetupNewEntityPositionOverZone(entityPrototype, droppedOrCopiedZone,
                        newZone);
                    foreach (var hrEntityPrototype in entityPrototypeHumanReadableList)
                    {
                        DataLayoutManagerHelper.SetupNewEntityPositionOverZone(hrEntityPrototype, droppedOrCopiedZone,
                            newZone);
                    }

                    deletedEntities.AddRange(DataLayoutManagerHelper.AddEntityToRegion(entityPrototype, region, StartLabelCopyObject.Value,
                        currentLabelCount, Guid.Empty, ZoneId, LineNumber));
                    entityPrototype.AddHumanReadableEntitiesPrototypes(entityPrototypeHumanReadableList,
                        currentLabelCount, true);
                    DataLayoutManagerHelper.AddHumanReadableEntityToRegion(entityPrototype, StartLabelCopyObject.Value,
                        currentLabelCount, Guid.Empty, ZoneId, LineNumber, deletedEntities);
                }

                // After the index that fills the last zone of a label, the counter moves to the
                // next label. This value is what the next iteration passes to CreateZones.
                if ((i + 1) % zonesToEvaluateCount == 0)
                {
                    currentLabelCount++;
                }

                createdEntities.Add(entityPrototype);
            }


            // Restores the prototype's original position and swaps the index arrays back, so the
            // field again holds the computed range.
            if (IsCopyObjectToAll)
            {
                if (MustMoveEntityPrototype)
                {
                    MoveEntityToZone(EntityProtoType, _targetZoneItem, _sourceZoneItem);
                    foreach (var hrPrototype in HumanReadablePrototypes)
                    {
                        MoveEntityToZone(hrPrototype, _targetZoneItem, _sourceZoneItem);
                    }
                }

                SwitchArrays(ref affectedLabelNumbers, ref _affectedLabelCopyToAll);
            }

            // The prototype itself is removed once all copies exist. The removal is in line mode
            // whenever a zone id was given.
            var deletedEntityFromEntity =
                DeleteAndGenerateDeletedEntityFromEntity(EntityProtoType, ZoneId.HasValue);
            deletedEntities.AddRange(deletedEntityFromEntity);

            SetupUndoRedoInformation(EntityProtoType, deletedEntities, createdEntities, newObjectCopyId, undoHistory);

            return true;
        }

        /// <summary>
        /// Fills the caller's undo model. OldAcrossZoneObjectCopyId is the prototype's previous
        /// group id, or Guid.Empty if there is no prototype.
        /// </summary>
        private void SetupUndoRedoInformation(EntityBase entityPrototype, IEnumerable<DeletedEntity> deletedEntities,
            IEnumerable<EntityBase> createdEntities, Guid newObjectCopyId,
            UndoHistoryCopyObjectsAcrossZoneModel undoHistory)
        {
            undoHistory.DeletedEntities = GetDeletedEntities(deletedEntities);
            undoHistory.CreatedEntities = GetCreatedEntities(createdEntities);
            undoHistory.NewAcrossZoneObjectCopyId = newObjectCopyId;
            undoHistory.OldAcrossZoneObjectCopyId = entityPrototype == null
                ? Guid.Empty : entityPrototype.GetAcrossZonesObjectCopyId();
        }

        /// <summary>
        /// Yields one tuple per non-null deleted entity. The label is the first of its recorded
        /// label numbers, or its single LabelNumber when none are recorded.
        /// </summary>
        private List<Tuple<EntityBase, int>> GetDeletedEntities(IEnumerable<DeletedEntity> deletedEntities)
        {
            var deletedEntityDictionary = new List<Tuple<EntityBase, int>>();
            foreach (var deletedEntity in deletedEntities)
            {
                if (deletedEntity == null) continue;
                var labelNumbers = deletedEntity.GetLabelNumbers();
                if (!labelNumbers.Any())
                {
                    deletedEntityDictionary.Add(new Tuple<EntityBase, int>(deletedEntity.LabelEntity,
                        deletedEntity.LabelNumber));
                }
                else
                {
                    deletedEntityDictionary.Add(new Tuple<EntityBase, int>(deletedEntity.LabelEntity,
                        labelNumbers.First()));
                }
            }

            return deletedEntityDictionary;
        }

        /// <summary>
        /// Replaces any existing copy id on the clone and its human-readable clones with the new
        /// one. CopyToAllLabels is cleared on the clone and set to true on all of them only in
        /// copy-to-all mode. The clone must be an EntityWithDynamicProperties; human-readable items
        /// of other types are skipped.
        /// </summary>
        private void AdjustDynamicPropertiesForProtoTypes(EntityBase entityPrototype,
            IEnumerable<EntityBase> humanReadableProtoTypes, Guid newObjectCopyId)
        {
            var entityPrototypeAsEntityWithDynamicProperties = entityPrototype as EntityWithDynamicProperties;
            if (entityPrototype == null)
                throw new ArgumentNullException(nameof(entityPrototype));
            if (HumanReadablePrototypes == null)
                throw new ArgumentNullException(nameof(humanReadableProtoTypes));
            entityPrototypeAsEntityWithDynamicProperties.RemoveStringProperty("AcrossZonesObjectCopyIdKey");
            entityPrototypeAsEntityWithDynamicProperties.SetProperty("AcrossZonesObjectCopyIdKey",
                newObjectCopyId.ToString());
            var humanReadableEntityPrototypeWithDynamicProperties =
                humanReadableProtoTypes.OfType<EntityWithDynamicProperties>();
            foreach (var hrProt in humanReadableEntityPrototypeWithDynamicProperties)
            {
                hrProt.RemoveStringProperty("AcrossZonesObjectCopyIdKey");
                hrProt.SetProperty("AcrossZonesObjectCopyIdKey", newObjectCopyId.ToString());
            }

            entityPrototypeAsEntityWithDynamicProperties.RemoveBoolProperty("CopyToAllLabels");
            if (IsCopyObjectToAll)
            {
                entityPrototypeAsEntityWithDynamicProperties.SetProperty("CopyToAllLabels",
                    true);
                foreach (var hrProt in humanReadableEntityPrototypeWithDynamicProperties)
                {
                    hrProt.SetProperty("CopyToAllLabels", true);
                }
            }
        }

        /// <summary>
        /// Expands each created entity into one tuple per label it appears on. It then does the
        /// same for each of its human-readable entities, so undo can address every placed instance.
        /// </summary>
        private List<Tuple<EntityBase, int>> GetCreatedEntities(IEnumerable<EntityBase> createdEntities)
        {
            var createdEntitiesDictionary = new List<Tuple<EntityBase, int>>();
            foreach (var entity in createdEntities)
            {
                if (entity == null) continue;

                foreach (var labelContent in entity.Contents)
                {
                    var currentLabelCount = labelContent.LabelNumber;
                    createdEntitiesDictionary.Add(new Tuple<EntityBase, int>(entity, currentLabelCount));
                }

                var humanReadableEntities = entity.GetAllHumanReadableEntities();
                foreach (var humanReadableEntity in humanReadableEntities)
                {
                    foreach (var labelContent in humanReadableEntity.Contents)
                    {
                        var currentLabelCount = labelContent.LabelNumber;
                        createdEntitiesDictionary.Add(
                            new Tuple<EntityBase, int>(humanReadableEntity, currentLabelCount));
                    }
                }
            }

            return createdEntitiesDictionary;
        }

        /// <summary>
        /// Wraps the plain string in a RichTextDocument, because the data-bound entity accepts its
        /// value in that form.
        /// </summary>
        private void SetValueFromData(IDataBoundEntity dbEntity, string dataValue)
        {
            var richTextDoc = new RichTextDocument();
            richTextDoc.Text = dataValue;
            dbEntity.SetValueFromData(richTextDoc);
        }

        /// <summary>
        /// Keeps the entity's offset within its zone while changing zones: new position = bounds -
        /// source origin + target origin, computed in dots and stored in inches. For example, X 150
        /// in a source at 100 moved to a target at 20 gives 70. Any null argument leaves the entity
        /// unchanged.
        /// </summary>
        private void MoveEntityToZone(EntityBase currentEntity, ZoneItem sourceZone, ZoneItem targetZone)
        {
            if (currentEntity == null || sourceZone == null || targetZone == null)
            {
                return;
            }
            var offsetX = currentEntity.GetBoundsInDots().X - sourceZone.BoundsRect.X + targetZone.BoundsRect.X;
            var offsetY = currentEntity.GetBoundsInDots().Y - sourceZone.BoundsRect.Y + targetZone.BoundsRect.Y;
            var offsetPoint = new System.Windows.Point(offsetX, offsetY);
            currentEntity.Position = offsetPoint.DotsToInches();
        }

        /// <summary>
        /// Uses the prototype's first label to build the zones and picks the zone closest to the
        /// prototype as the source. The first printable zone from there, going Down, is the target.
        /// The index range covers every zone on every label content, so 4 zones and 3 contents give
        /// indices 0 through 11. A null entity or part info leaves the previous state as it was.
        /// </summary>
        private void SetupZonesToMoveEntityInCopyToAll(EntityBase entityBase, LabelPartInfo partInfo)
        {
            if (entityBase == null || partInfo == null)
            {
                return;
            }
            var labelNumber = entityBase.Contents.FirstOrDefault().LabelNumber;
            var zonesList = UdfObjectOperations.CreateZones(entityBase.ParentRegion, labelNumber, partInfo);
            var closestZoneId =
                UdfObjectOperations.GetClosestZone(entityBase.GetBoundsInDots(), zonesList);
            var sourceZone = zonesList.FirstOrDefault(zone => zone.Id == closestZoneId);
            var zonesToEvaluate =
                DataLayoutManagerHelper.GetPrintablesZonesToEvaluate(sourceZone, zonesList,
                    LabelProcessingDirection.Down);
            var targetZone = zonesToEvaluate.FirstOrDefault();
            var contentsCountPerLabel = entityBase.ParentRegion.LabelContents.Count();
            var labelsToCopyCount = zonesToEvaluate.Count * contentsCountPerLabel;
            var affectedLabels = Enumerable.Range(0, labelsToCopyCount).ToArray();

            _affectedLabelCopyToAll = affectedLabels;
            _sourceZoneItem = sourceZone;
            _targetZoneItem = targetZone;
        }

        /// <summary>
        /// Exchanges the two arrays through fresh copies, so neither variable ends up sharing an
        /// instance with the other.
        /// </summary>
        private void SwitchArrays(ref int[] sourceArray, ref int[] targetArray)
        {
            var targetCopy = targetArray.ToArray();
            targetArray = sourceArray.ToArray();
            sourceArray = targetCopy.ToArray();
        }

        /// <summary>
        /// Removes the entity from every label it occupies and returns DeletedEntity records for
        /// undo. If it belongs to an across-zones copy group, all related copies are removed and
        /// recorded too.
        /// </summary>
        private IEnumerable<DeletedEntity> DeleteAndGenerateDeletedEntityFromEntity(EntityBase entityBase,
            bool isLineMode)
        {
            var entitiesDeleted = new List<DeletedEntity>();
            // In line mode each removal passes the zone id found for that entity. Related copies
            // look up their own zone id, and every record keeps that zone id.
            if (isLineMode)
            {
                var labelRange = new LabelRange();
                var previousZoneId = entityBase.ParentRegion.LabelContents.FindZoneIdByLabelEntity(entityBase);
                // Contents is copied with ToList because RemoveLabelEntity changes the collection
                // being iterated.
                foreach (var le in entityBase.Contents.ToList())
                {
                    var currentLabelNumber = le.LabelNumber;
                    entityBase.ParentRegion.RemoveLabelEntity(entityBase, currentLabelNumber, previousZoneId.Value,
                        true);
                    labelRange.AddLabel(currentLabelNumber);
                }

                var deletedEntity =
                    new DeletedEntity(entityBase, entityBase.ParentRegion, labelRange, previousZoneId);
                entitiesDeleted.Add(deletedEntity);
                if (entityBase.IsEntityObjectCopyAcrossZones())
                {
                    var relatedObjects = entityBase.GetRelatedCopiedObjects();
                    foreach (var relatedObject in relatedObjects)
                    {
                        labelRange = new LabelRange();
                        previousZoneId = entityBase.ParentRegion.LabelContents.FindZoneIdByLabelEntity(relatedObject);
                        foreach (var lc in relatedObject.Contents.ToList())
                        {
                            var currentLabelNumber = lc.LabelNumber;
                            entityBase.ParentRegion.RemoveLabelEntity(relatedObject, currentLabelNumber,
                                previousZoneId.Value, true);
                            labelRange.AddLabel(currentLabelNumber);
                        }

                        deletedEntity =
                            new DeletedEntity(relatedObject, entityBase.ParentRegion, labelRange, previousZoneId);
                        entitiesDeleted.Add(deletedEntity);
                    }
                }
            }
            else
            {
                var labelRange = new LabelRange();
                foreach (var le in entityBase.Contents.ToList())
                {
                    var currentLabelNumber = le.LabelNumber;
                    entityBase.ParentRegion.RemoveLabelEntity(entityBase, currentLabelNumber);
                    labelRange.AddLabel(currentLabelNumber);
                }

                var deletedEntity =
                    new DeletedEntity(entityBase, entityBase.ParentRegion, labelRange);

                // A barcode's human-readable entities are removed outright and recorded with the
                // barcode's label range, before the barcode's own record is added.
                if (entityBase is BarcodeEntity barcodeEntity)
                {
                    var barcodeHrEntities = barcodeEntity.GetAllHumanReadableEntities();
                    foreach (var barcodeHrEntity in barcodeHrEntities)
                    {
                        barcodeHrEntity.ParentRegion.RemoveLabelEntity(barcodeHrEntity);
                        entitiesDeleted.Add(new DeletedEntity(barcodeHrEntity, barcodeHrEntity.ParentRegion, labelRange));
                    }
                }
                
                entitiesDeleted.Add(deletedEntity);
                if (entityBase.IsEntityObjectCopyAcrossZones())
                {
                    var relatedObjects = entityBase.GetRelatedCopiedObjects();
                    // For a barcode, the related copies' human-readable entities are appended to
                    // the related list, so the loop below removes and records them as well.
                    if (entityBase is BarcodeEntity barcodeEntity2)
                    {
                        var barcodeHrEntities = new List<RichTextEntity>();
                        foreach (var relatedObject in relatedObjects)
                        {
                            barcodeHrEntities.AddRange(relatedObject.GetAllHumanReadableEntities());
                        }

                        relatedObjects.AddRange(barcodeHrEntities);
                    }

                    foreach (var relatedObject in relatedObjects)
                    {
                        // Each related object gets a fresh range, so its record lists only the
                        // labels it actually occupied.
                        labelRange = new LabelRange();
                        foreach (var lc in relatedObject.Contents.ToList())
                        {
                            var currentLabelNumber = lc.LabelNumber;
                            entityBase.ParentRegion.RemoveLabelEntity(relatedObject, currentLabelNumber);
                            labelRange.AddLabel(currentLabelNumber);
                        }

                        deletedEntity =
                            new DeletedEntity(relatedObject, entityBase.ParentRegion, labelRange);
                        entitiesDeleted.Add(deletedEntity);
                    }
                }
            }

            return entitiesDeleted;
        }
    }
}
