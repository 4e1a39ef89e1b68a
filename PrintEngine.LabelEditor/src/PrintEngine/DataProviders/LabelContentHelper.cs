/*
 * Finds rich-text entities that share a line number within the same zone container. One set of
 * methods removes the entities that clash with newly added ones; the other only reports whether
 * any clashing pair exists. All removal overloads funnel into DeleteDuplicateLines(Region,
 * IEnumerable). That method first collects every clashing older entity across the region's label
 * contents into DeletedEntity records, and only then removes them. The returned records tell the
 * caller what was removed. DoesDuplicateLinesExist changes nothing.
 */
namespace PrintEngine.DataProviders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PrintEngine.UDF;

    /// <summary>
    /// Label content helper class
    /// </summary>
    public class LabelContentHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelContentHelper" /> class.
        /// </summary>
        public LabelContentHelper()
        {
        }

        /// <summary>
        /// Delete duplicate lines across entire runtime region from the new object collection
        /// </summary>
        /// <param name="newObjects">New objects collection</param>
        /// <returns>Deleted entity collection</returns>
        public static IList<DeletedEntity> DeleteDuplicateLines(IEnumerable<EntityBase> newObjects)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            // Each new entity is handled on its own with its own parent region, so in that pass
            // any other new entity in the same zone counts as an existing one; entities without a
            // parent region are skipped.
            foreach (EntityBase entity in newObjects)
            {
                Region region = entity.ParentRegion;
                if (region != null)
                {
                    deletedEntities.AddRange(DeleteDuplicateLines(region, new[] { entity }));
                }
            }

            return deletedEntities;
        }

        /// <summary>
        /// Delete duplicate lines
        /// </summary>
        /// <param name="region">Runtime region</param>
        /// <param name="newObject">New object</param>
        /// <returns>List of deleted entities</returns>
        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, EntityBase newObject)
        {
            // Wraps the single entity in an array so it goes through the same matching as a batch.
            return DeleteDuplicateLines(region, new[] { newObject });
        }

        /// <summary>
        /// Delete duplicate lines
        /// </summary>
        /// <param name="region">Runtime region</param>
        /// <param name="newObjects">New objects</param>
        /// <returns>List of deleted entities</returns>
        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, IEnumerable<EntityBase> newObjects)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            foreach (LabelContent labelSideData in region.LabelContents)
            {
                foreach (ZoneContainerEntity zoneEntity in labelSideData.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    // New entities are matched against the other rich-text entities of the same
                    // zone container only, never across zones or label contents.
                    foreach (RichTextEntity newRtEntity in zoneEntity.LabelEntities.OfType<RichTextEntity>().Where(x => newObjects.Contains(x)))
                    {
                        // Contains re-enumerates newObjects for every candidate, and membership is
                        // decided by the collection's equality test.
                        foreach (RichTextEntity rtEntity in zoneEntity.LabelEntities.OfType<RichTextEntity>().Where(x => !newObjects.Contains(x)))
                        {
                            if (newRtEntity.LineNumber == rtEntity.LineNumber)
                            {
                                DeletedEntity deletedEntity = new DeletedEntity(rtEntity, region, labelSideData.LabelNumber, zoneEntity.ZoneId);
                                deletedEntities.Add(deletedEntity);
                            }
                        }
                    }
                }
            }

            // Removal waits until the scan is done, because removing from LabelEntities while it
            // is being enumerated would break the enumeration.
            foreach (DeletedEntity deletedEntity in deletedEntities)
            {
                deletedEntity.RemoveEntityFromRegion();
            }

            return deletedEntities;
        }

        /// <summary>
        /// Returns true if duplicate lines exist in the target region.
        /// </summary>
        /// <param name="region">Target region</param>
        /// <param name="newObjects">New entities</param>
        /// <returns>Flag</returns>
        public static bool DoesDuplicateLinesExist(Region region, IEnumerable<EntityBase> newObjects)
        {
            bool duplicateLinesExist = false;
            foreach (LabelContent labelSideData in region.LabelContents)
            {
                // Once one clashing pair is found, the remaining label contents and entities are
                // not scanned.
                if (duplicateLinesExist)
                {
                    break;
                }

                foreach (EntityBase compareEntity in labelSideData.LabelEntities)
                {
                    if (duplicateLinesExist)
                    {
                        break;
                    }

                    RichTextEntity sameEntity = null;
                    // Zone ids are compared as Nullable values, so two entities whose ids are both
                    // null also count as being in the same zone.
                    Guid? cmprZoneId = region.LabelContents.FindZoneIdByLabelEntity(compareEntity);

                    bool isAfter = false;
                    // Only entities after compareEntity in the list are compared, so each pair is
                    // checked once: for [A, B, C], A is compared with B and C, B with C, and C
                    // with nothing.
                    foreach (EntityBase entity in labelSideData.LabelEntities)
                    {
                        if (!isAfter)
                        {
                            if (entity == compareEntity)
                            {
                                isAfter = true;
                            }
                            continue;
                        }

                        Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);

                        if (cmprZoneId == zoneId)
                        {
                            RichTextEntity compareText = compareEntity as RichTextEntity;
                            RichTextEntity entityText = entity as RichTextEntity;

                            // Both entities must be rich text; other entity types never count as
                            // duplicates.
                            if (compareText != null && entityText != null && compareText.LineNumber == entityText.LineNumber)
                            {
                                sameEntity = entityText;
                                break;
                            }
                        }
                    }

                    duplicateLinesExist |= sameEntity != null;
                }
            }

            return duplicateLinesExist;
        }
    }
}
