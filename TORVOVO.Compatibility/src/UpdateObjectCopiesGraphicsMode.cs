/*
 * Rewrites the object-copy properties of a label design's entities during a migration. Each public
 * method has the same shape: it skips designs with a zone container, then walks the regions in
 * order. In each region it tags every entity that has more than one content item, clones those
 * entities into the region's label contents, and removes the original tagged entities from every
 * region. The VELMENIX variant also turns old copy-to-all entities and existing all-labels copy
 * sets into clones in every label content that lacks them. The two private helpers serve only that
 * variant.
 */
namespace TORVOVO.Compatibility
{
    using PrintEngine;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.UDF;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class UpdateObjectCopiesGraphicsMode
    {
        /// <summary>
        /// Manipulate the object copy entity on an LMS5-to-33 migration.
        /// <para>We will set duplicate configurable graphics to use the same new object copy id, but with the ObjectCopyLayoutType.AllOtherLabels.
        /// We will then insert any AllOtherLabels entities into the other LC's.</para>
        /// </summary>
        public static void ManipulateObjectCopiesEntitiesForLM5(Design design)
        {
            if (design == null) throw new NullReferenceException("Design passed in cannot be null.");

            // If any region holds a zone container entity, the method returns and the design is
            // left unchanged.
            if (design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any()) return;

            // Builds up across all regions, so entities from earlier regions stay in the list for
            // later ID matches and removals.
            var configurableGraLabelEnts = new List<EntityWithDynamicProperties>();
            // Shared by all regions so that each region tags only the entities it appended. For
            // example, if region one adds 2 entities (idx 0–1) and region two adds 3, the second
            // pass tags indices 2–4.
            int idx = 0;
            foreach (var currRegion in design.Regions)
            {
                configurableGraLabelEnts.
                    AddRange(currRegion.LabelEntities.
                    OfType<EntityWithDynamicProperties>().
                    Where(x => x.Contents.Count() > 1));

                // Each tagged entity gets its own new Guid as its copied-set key.
                for (; idx < configurableGraLabelEnts.Count(); idx++)
                {
                    configurableGraLabelEnts[idx].
                        SetProperty(
                        "ObjectCopiedSetIdKey", Guid.NewGuid().ToString());

                    configurableGraLabelEnts[idx].
                        SetProperty(
                        "ObjectCopyLayoutType", ObjectCopyLayoutType.AllOtherLabels.ToString());
                }

                foreach (var currLabelContent in currRegion.LabelContents)
                {
                    var entsToAdd = new List<EntityBase>();
                    // Clones are gathered in entsToAdd and appended after this loop, so the
                    // collection being enumerated is not changed during the enumeration.
                    foreach (var currEnt in currLabelContent.LabelEntities)
                    {
                        if (configurableGraLabelEnts.Any())
                        {
                            var dynamicEnt = currEnt as EntityWithDynamicProperties;
                            if (dynamicEnt != null)
                            {
                                // Matches by ID against every entity collected so far, including
                                // entities from earlier regions.
                                var cloneEnt = configurableGraLabelEnts.
                                    FirstOrDefault(x => x.ID == dynamicEnt.ID);
                                if (cloneEnt != null)
                                {
                                    var entClone = new EntityWithDynamicProperties();
                                    entClone.SetProperty("ObjectCopiedSetIdKey", cloneEnt.GetStringProperty("ObjectCopiedSetIdKey"));
                                    entClone.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AllOtherLabels.ToString());

                                    // The entity added is the clone of the matched entity. It
                                    // replaces the instance built just above.
                                    entClone = (EntityWithDynamicProperties)cloneEnt.Clone();
                                    entsToAdd.Add(entClone);
                                }
                            }
                        }
                    }
                    // The same clone objects go into both the label content and its region's
                    // entity list.
                    currLabelContent.LabelEntities.AddRange(entsToAdd);
                    currRegion.LabelEntities.AddRange(entsToAdd);
                }

                // Runs once per region, inside the region loop, so every region loses all entities
                // collected up to this point. Only the clones appended above remain.
                foreach (var region in design.Regions)
                    region.RemoveLabelEntites(configurableGraLabelEnts);
            }
        }

        /// <summary>
        /// Manipulate the object copy entity on an VELMENIX4-to-BWSR8 migration.
        /// <para>We will set duplicate configurable graphics to use the same new object copy id, and use the same copy all guid.
        /// We will then insert any copy all entities into the other LC's.</para>
        /// </summary>
        public static void ManipulateObjectCopiesEntitiesForVELMENIX(Design design)
        {
            if (design == null) throw new NullReferenceException("Design passed in cannot be null.");

            if (design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any()) return;

            var configurableGraLabelEnts = new List<EntityWithDynamicProperties>();
            // Both lists are assigned again for each region by the helper, so they hold only that
            // region's entities.
            List<EntityWithDynamicProperties> oldCopyAllEnts;
            List<Tuple<Guid, EntityWithDynamicProperties>> copyAllGuids;
            int idx = 0;
            foreach (var currRegion in design.Regions)
            {
                configurableGraLabelEnts.
                    AddRange(currRegion.LabelEntities.
                    OfType<EntityWithDynamicProperties>().
                    Where(x => x.Contents.Count() > 1));

                // Runs before the loop below clears CopyToAllLabels, so entities still carrying
                // that flag are classified as old copy-all entities.
                GetOldCopyAllEntitiesAndCopyAllGuids(region: currRegion,
                    oldCopyAllEnts: out oldCopyAllEnts, copyAllGuids: out copyAllGuids);

                for (; idx < configurableGraLabelEnts.Count(); idx++)
                {
                    configurableGraLabelEnts[idx].
                        SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());

                    // Sets the layout type from the entity's CopyToAllLabels flag instead of
                    // always using AllOtherLabels, and removes that flag.
                    SetObjectCopiedLayoutType(configurableGraLabelEnts[idx]);
                }

                // Each old copy-all entity drops its flag and gets a fresh copied-set key with the
                // AllLabels layout type. These are the property values its clones will be made
                // from below.
                foreach (var curr in oldCopyAllEnts)
                {
                    curr.RemoveBoolProperty("CopyToAllLabels");

                    curr.SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    curr.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AllLabels.ToString());
                }

                foreach (var currLabelContent in currRegion.LabelContents)
                {
                    var entsToAdd = new List<EntityBase>();
                    foreach (var currEnt in currLabelContent.LabelEntities)
                    {
                        if (configurableGraLabelEnts.Any())
                        {
                            var dynamicEnt = currEnt as EntityWithDynamicProperties;
                            if (dynamicEnt != null)
                            {
                                var cloneEnt = configurableGraLabelEnts.
                                    FirstOrDefault(x => x.ID == dynamicEnt.ID);
                                if (cloneEnt != null)
                                {
                                    var entClone = new EntityWithDynamicProperties();
                                    entClone.SetProperty("ObjectCopiedSetIdKey", cloneEnt.GetStringProperty("ObjectCopiedSetIdKey"));
                                    entClone.SetProperty("ObjectCopyLayoutType", cloneEnt.GetStringProperty("ObjectCopyLayoutType"));

                                    entClone = (EntityWithDynamicProperties)cloneEnt.Clone();
                                    entsToAdd.Add(entClone);
                                }
                            }
                        }
                    }

                    // An old copy-all entity is cloned only into label contents with no entity of
                    // the same ID. The check looks only at the content's existing entities, not at
                    // clones already queued in entsToAdd.
                    if (oldCopyAllEnts.Any())
                    {
                        foreach (var dynamicEnt in oldCopyAllEnts)
                        {
                            if (currLabelContent.LabelEntities.FirstOrDefault(x => x.ID == dynamicEnt.ID) == null)
                            {
                                entsToAdd.Add(dynamicEnt.Clone());
                            }
                        }
                    }
                    // For each distinct AllLabels set key found in the region, the stored template
                    // entity is cloned into any label content where no dynamic entity reports that
                    // key.
                    if (copyAllGuids.Any())
                    {
                        Guid tempObjectCopySetId = Guid.Empty; //.Note: used to avoid creating a new Guid on each iteration
                        foreach (var tuple in copyAllGuids)
                        {
                            // GetObjectCopiedId writes to tempObjectCopySetId inside the lambda.
                            // The comparison then uses that freshly written value for the same
                            // entity.
                            if (currLabelContent.LabelEntities.OfType<EntityWithDynamicProperties>().
                                    FirstOrDefault(x => x.GetObjectCopiedId(out tempObjectCopySetId) && tempObjectCopySetId == tuple.Item1) == null)
                            {
                                entsToAdd.Add(tuple.Item2.Clone());
                            }
                        }
                    }
                    // Appends both kinds of clones to the content and to the region, as the LM5
                    // method does.
                    currLabelContent.LabelEntities.AddRange(entsToAdd);
                    currRegion.LabelEntities.AddRange(entsToAdd);
                }

                // Removes only the configurable entities. The old copy-all originals and the set
                // templates stay in place.
                foreach (var region in design.Regions)
                    region.RemoveLabelEntites(configurableGraLabelEnts);
            }
        }

        /// <summary>
        /// Manipulate the object copy entity on an LMS6-to-33 migration.
        /// <para>We will set duplicate configurable graphics to use the same new object copy id, but with the ObjectCopyLayoutType.AllOtherLabels.
        /// We will then insert any AllOtherLabels entities into the other LC's.</para>
        /// </summary>
        public static void ManipulateObjectCopiesEntitiesForLM6(Design design)
        {
            // Same flow as the LM5 method: configurable entities always get AllOtherLabels, and no
            // copy-all handling is done.
            if (design == null) throw new NullReferenceException("Design passed in cannot be null.");

            if (design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any()) return;

            var configurableGraLabelEnts = new List<EntityWithDynamicProperties>();
            int idx = 0;
            foreach (var currRegion in design.Regions)
            {
                configurableGraLabelEnts.
                    AddRange(currRegion.LabelEntities.
                    OfType<EntityWithDynamicProperties>().
                    Where(x => x.Contents.Count() > 1));

                for (; idx < configurableGraLabelEnts.Count(); idx++)
                {
                    configurableGraLabelEnts[idx].
                        SetProperty(
                        "ObjectCopiedSetIdKey", Guid.NewGuid().ToString());

                    configurableGraLabelEnts[idx].
                        SetProperty(
                        "ObjectCopyLayoutType", ObjectCopyLayoutType.AllOtherLabels.ToString());
                }

                foreach (var currLabelContent in currRegion.LabelContents)
                {
                    var entsToAdd = new List<EntityBase>();
                    foreach (var currEnt in currLabelContent.LabelEntities)
                    {
                        if (configurableGraLabelEnts.Any())
                        {
                            var dynamicEnt = currEnt as EntityWithDynamicProperties;
                            if (dynamicEnt != null)
                            {
                                var cloneEnt = configurableGraLabelEnts.
                                    FirstOrDefault(x => x.ID == dynamicEnt.ID);
                                if (cloneEnt != null)
                                {
                                    var entClone = new EntityWithDynamicProperties();
                                    entClone.SetProperty("ObjectCopiedSetIdKey", cloneEnt.GetStringProperty("ObjectCopiedSetIdKey"));
                                    entClone.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.AllOtherLabels.ToString());

                                    entClone = (EntityWithDynamicProperties)cloneEnt.Clone();
                                    entsToAdd.Add(entClone);
                                }
                            }
                        }
                    }
                    currLabelContent.LabelEntities.AddRange(entsToAdd);
                    currRegion.LabelEntities.AddRange(entsToAdd);
                }

                foreach (var region in design.Regions)
                    region.RemoveLabelEntites(configurableGraLabelEnts);
            }
        }

        /// <summary>
        /// Sets the Graphics Object Mode to use based on the copy all graphics property and if All Others Labels enabled on the entity. 
        /// All new UDF will use the copy all graphics value properties. This is only for migrating from Designer4
        /// </summary>
        private static void SetObjectCopiedLayoutType(EntityWithDynamicProperties entityWithDynamicProperty)
        {
            // Needs both the key to exist and its value to be true. A missing key or a false value
            // both lead to AllOtherLabels.
            if (entityWithDynamicProperty.ContainsBooleanPropertyKey("CopyToAllLabels") && entityWithDynamicProperty.GetBoolProperty("CopyToAllLabels"))
            {
                entityWithDynamicProperty.
                    SetProperty(
                    "ObjectCopyLayoutType", ObjectCopyLayoutType.AllLabels.ToString());
            }
            else
            {
                entityWithDynamicProperty.
                    SetProperty(
                    "ObjectCopyLayoutType", ObjectCopyLayoutType.AllOtherLabels.ToString());
            }

            // The flag is removed in both branches, so after this call the entity carries only the
            // new layout type.
            entityWithDynamicProperty.RemoveBoolProperty("CopyToAllLabels");
        }

        /// <summary>
        /// Sorts a region's non-container dynamic entities into two groups. One holds entities
        /// flagged as copied to all labels. The other holds existing all-labels copy sets, each
        /// paired with its first entity as a template.
        /// </summary>
        private static void GetOldCopyAllEntitiesAndCopyAllGuids(Region region,
            out List<EntityWithDynamicProperties> oldCopyAllEnts, out List<Tuple<Guid, EntityWithDynamicProperties>> copyAllGuids)
        {
            // Reused as the out target for every entity. The Any lambda below reads the value for
            // the entity currently being examined.
            var tempID = Guid.Empty;
            oldCopyAllEnts = new List<EntityWithDynamicProperties>();
            copyAllGuids = new List<Tuple<Guid, EntityWithDynamicProperties>>();
            string tempLayoutMode;
            foreach (var curr in region.LabelEntities.GetNonContainerEntities().OfType<EntityWithDynamicProperties>())
            {
                // This check comes first, so an entity that is copied to all labels never goes
                // into copyAllGuids, even if it also has a set key.
                if (curr.IsCopiedToAllLabels())
                {
                    oldCopyAllEnts.Add(curr);
                }
                else if (curr.GetObjectCopiedId(out tempID) && curr.GetObjectCopiedLayoutType(out tempLayoutMode) &&
                    tempLayoutMode == ObjectCopyLayoutType.AllLabels.ToString())
                {
                    // Keeps one entry per key. For example, if two entities share key G, only the
                    // first one seen becomes the template.
                    if (!copyAllGuids.Any(x => x.Item1 == tempID))
                        copyAllGuids.Add(new Tuple<Guid, EntityWithDynamicProperties>(tempID, curr));
                }
            }
        }
    }
}
