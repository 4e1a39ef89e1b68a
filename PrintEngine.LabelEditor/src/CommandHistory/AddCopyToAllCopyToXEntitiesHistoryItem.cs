/*
 * Records a copy-to-all object-copy operation: Redo clones one source entity onto the other labels
 * in its region, and Undo deletes the related copies. Redo reads the entity's object-copy set ID
 * and layout type, then skips labels that already hold a member of the set. For the increment
 * layout it copies only onto labels whose number has the same remainder as the source's modulo the
 * step. Entities inside a zone are re-parented to that label's zone container, which is grown to
 * fit the line before insertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.BuildUDF;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class AddCopyToAllCopyToXEntitiesHistoryItem : IHistoryItem
    {
        /// <summary>
        /// Design whose regions receive the copies and from which Undo later deletes them.
        /// </summary>
        private readonly Design _designToWorkWith;
        /// <summary>
        /// Source entity that is cloned; its ParentRegion picks the region, and its first content's
        /// label number sets the increment remainder.
        /// </summary>
        private readonly EntityBase _copiedEntity;
        /// <summary>
        /// Label-number step for the increment layout; it is a modulo divisor there, so it must be
        /// nonzero when that layout is used.
        /// </summary>
        private readonly Int32 _stepNumber;

        public AddCopyToAllCopyToXEntitiesHistoryItem(Design design, EntityBase eb, int objectCopyStepNumber)
        {
            _designToWorkWith = design;
            _copiedEntity = eb;
            _stepNumber = objectCopyStepNumber;
        }

        public void Redo()
        {
            // Label numbers that must not receive a copy; nullable because an entity with no
            // contents yields null.
            List<Int32?> localIgnoredLabelContents = new List<Int32?>();
            foreach (Region region in this._designToWorkWith.Regions)
            {
                // Only the source's own region is processed; every other region is passed over.
                if (ReferenceEquals(_copiedEntity.ParentRegion, region))
                {
                    // Get Properties
                    string layoutType = string.Empty;
                    Guid objectCopiedId = Guid.Empty;
                    bool isIncrementAsYouCopy = false;

                    // Without an object-copy set ID, Redo stops without copying anything.
                    if (!_copiedEntity.GetObjectCopiedId(out objectCopiedId))
                        return;

                    // A missing layout type leaves the plain copy-to-all behaviour in place.
                    if (_copiedEntity.GetObjectCopiedLayoutType(out layoutType))
                        isIncrementAsYouCopy = layoutType == ObjectCopyLayoutType.Increment_As_You_Copy.ToString();

                    // Get Related LabelContents
                    IEnumerable<EntityBase> entitiesInTheSet = ObjectCopiesHelper.GetRelatedEntities(_designToWorkWith, _copiedEntity);
                    // Labels already holding a member of the set are excluded so they do not get a
                    // second copy.
                    localIgnoredLabelContents.AddRange(entitiesInTheSet.Select(x => x.Contents.FirstOrDefault()?.LabelNumber));
                    // The source's own label is excluded too.
                    localIgnoredLabelContents.Add(_copiedEntity.Contents.FirstOrDefault()?.LabelNumber);

                    foreach (LabelContent labelContent in region.LabelContents.Where(x => !localIgnoredLabelContents.Contains(x.LabelNumber)))
                    {
                        if (isIncrementAsYouCopy)
                        {
                            EntityBase tempEB = _copiedEntity;
                            // A fresh clone is made for each label, so every copy is a separate
                            // entity.
                            EntityBase newEntity = tempEB.Clone() as EntityBase;
                            ZoneContainerEntity parentZone = newEntity?.Parent as ZoneContainerEntity;
                            // Example: a step of 3 with the source on label 2 gives remainder 2,
                            // so labels 5, 8 and 11 receive copies while labels 3, 4, 6 and 7 do
                            // not.
                            int remainder = tempEB.Contents.First().LabelNumber % _stepNumber;
                            
                            if (labelContent.LabelNumber % _stepNumber == remainder)
                            {
                                if (parentZone != null && ReferenceEquals(newEntity.ParentRegion, region))
                                {
                                    // Zone container with the same zone ID on the target label;
                                    // the clone is moved into it.
                                    ZoneContainerEntity zce = newEntity.ParentRegion.GetZoneContainer(parentZone.ZoneId, labelContent.LabelNumber);
                                    newEntity.Parent = zce;

                                    // The clone is treated as rich text, and a line number past
                                    // the container's last index means lines are missing. Example:
                                    // LineNumber 5 with 3 entities (last index 2) gives 3 lines to
                                    // add.
                                    int totalLinesRequired = ((RichTextEntity)newEntity).LineNumber - (zce.LabelEntities.Count - 1);
                                    if (totalLinesRequired > 0)
                                    {
                                        zce.AddLines(totalLinesRequired);
                                    }

                                    // The clone is added only once the container reaches its line
                                    // number.
                                    if (zce.LabelEntities.Count - 1 >= ((RichTextEntity)newEntity).LineNumber)
                                    {
                                        region.AddLabelEntity(newEntity, labelContent.LabelNumber, parentZone.ZoneId);
                                    }

                                    // Recomputes the last used line after the change, and restarts
                                    // wire marking for wire-marked containers.
                                    zce.LineNumberOfLastOriginalText = zce.GetLastUsedLineNumber();
                                    if (zce.IsWiremarked)
                                    {
                                        zce.StartWireMark();
                                    }
                                }
                                else if (ReferenceEquals(newEntity.ParentRegion, region))
                                {
                                    // Entities outside a zone are added straight to the label.
                                    region.AddLabelEntity(newEntity, labelContent.LabelNumber);
                                }
                            }
                        }
                        else
                        {
                            // Same zone handling as the increment branch, applied to every label
                            // that is not excluded.
                            EntityBase newEntity = _copiedEntity.Clone() as EntityBase;
                            ZoneContainerEntity parentZone = newEntity?.Parent as ZoneContainerEntity;
                            if (parentZone != null && ReferenceEquals(newEntity.ParentRegion, region))
                            {
                                ZoneContainerEntity zce = newEntity.ParentRegion.GetZoneContainer(parentZone.ZoneId, labelContent.LabelNumber);
                                newEntity.Parent = zce;

                                int totalLinesRequired = ((RichTextEntity)newEntity).LineNumber - (zce.LabelEntities.Count - 1);
                                if (totalLinesRequired > 0)
                                {
                                    zce.AddLines(totalLinesRequired);
                                }

                                if (zce.LabelEntities.Count - 1 >= ((RichTextEntity)newEntity).LineNumber)
                                {
                                    region.AddLabelEntity(newEntity, labelContent.LabelNumber, parentZone.ZoneId);
                                }


                                zce.LineNumberOfLastOriginalText = zce.GetLastUsedLineNumber();
                                if (zce.IsWiremarked)
                                {
                                    zce.StartWireMark();
                                }
                            }
                            else if (ReferenceEquals(newEntity.ParentRegion, region))
                            {
                                region.AddLabelEntity(newEntity, labelContent.LabelNumber);
                            }
                        }
                    }
                }
            }
        }

        public void Undo()
        {
            // Removes the copies related to the source entity; the CreatedEntities of the returned
            // model supply the zones tidied below.
            CreatedAndDeletedEntityModel entityModel =
                ObjectCopiesHelper.DeleteRelatedCopiedEntities(_designToWorkWith,
                    new List<EntityBase> { _copiedEntity });

            // Line counts are re-enforced only when the first zone's fixed line count equals
            // LINECOUNT_VARIES; otherwise Undo ends here.
            if (_designToWorkWith.GetFixedLineCountOfFirstZone() != ZoneContainerEntity.LINECOUNT_VARIES)
                return;

            foreach (ZoneContainerEntity zone in
                                entityModel.CreatedEntities.Select(e => e.LabelEntity.Parent as ZoneContainerEntity)
                                           .Where(i => i != null))
            {
                // Re-applies each zone's own fixed line count without touching its last original
                // text line, which is then set from the last used line.
                zone.EnforceFixedLineCount(zone.FixedLineCount, doNotUpdateLineNumberOfLastOriginalText: true);
                        zone.LineNumberOfLastOriginalText = zone.GetLastUsedLineNumber();
            }
        }
    }
}
