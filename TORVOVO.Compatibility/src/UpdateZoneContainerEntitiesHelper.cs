/*
 * Normalizes the line-mode zone container entities of a loaded label design for one of three file
 * formats, VELMENIX, LM6 or LM5, chosen by a format string. Each format path first reshapes the
 * design: it folds loose rich text into containers, re-keys object-copied text and, for LM5, fills
 * in data scheme editors. It then picks a template container for each zone of each region and
 * walks every label content. Empty containers are replaced by clones of the template with the text
 * cleared, and filled ones are normalized and become the new template. Barcode-zone containers and
 * empty contents are removed at the end, and default font sizes read from settings XML are cached
 * in static fields.
 */
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using PrintEngine.Renderers;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace TORVOVO.Compatibility
{
    /// <summary>
    /// Holds no state apart from the settings path and the two cached font sizes. Every entry point
    /// changes the Design passed to it in place and returns nothing.
    /// </summary>
    public static class UpdateZoneContainerEntitiesHelper
    {
        /// <summary>
        /// Common application data folder, resolved once when the type initializes. Both font-size
        /// readers build their settings paths from it, joined with backslash separators.
        /// </summary>
        private static string userProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Cached LM5 default font size. It stays null until a DEFAULT_FONT_SIZE node has been
        /// found, so a missing settings file is looked for again on every call.
        /// </summary>
        private static double? lm5DefaultLineHeight = null;
        /// <summary>
        /// Cached LM6 default font size, filled only when a DefaultFontSize node is found; it
        /// follows the same rule as the LM5 cache.
        /// </summary>
        private static double? lm6DefaultLineHeight = null;

        /// <summary>
        /// Routes to the format-specific update by exact, case-sensitive string comparison with the
        /// Constants values. A format that matches none of the six constants leaves the design
        /// untouched, and isAutoSizeLabel and forceFixedSize are passed through unchanged to
        /// whichever branch runs.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForFileFormat(string fileFormat, Design design, LabelPartInfo part, bool isAutoSizeLabel, bool forceFixedSize = false)
        {
            // Files and templates of one format share a path; the VELMENIX pair is tested first,
            // then LM6, then LM5.
            if ((fileFormat == Constants.VELMENIXTemplate || fileFormat == Constants.VELMENIXFile))
            {
                UpdateZoneContainerEntitiesForVELMENIX(design, part, isAutoSizeLabel, forceFixedSize);
            }
            else
            {
                if (fileFormat == Constants.LM6File || fileFormat == Constants.LM6Template)
                {
                    UpdateZoneContainerEntitiesForLM6(design, part, isAutoSizeLabel, forceFixedSize);
                }
                else if (fileFormat == Constants.LM5File || fileFormat == Constants.LM5Template)
                {
                    UpdateZoneContainerEntitiesForLM5(design, part, isAutoSizeLabel, forceFixedSize);
                }
            }
        }

        /// <summary>
        /// Public entry for VELMENIX files and templates. It forwards to the private worker with
        /// every argument supplied, so the worker's parameter defaults play no part here.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForVELMENIX(Design design, LabelPartInfo part, bool isAutoSizeLabel,
            bool forceFixedSize = false)
        {
            ManipulateZoneContainerEntitiesForVELMENIX(design, part, isAutoSizeLabel, forceFixedSize);
        }

        /// <summary>
        /// Public entry for LM6 files and templates; it forwards every argument to the LM6 worker.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForLM6(Design design, LabelPartInfo part, bool isAutoSizeLabel,
            bool forceFixedSize = false)
        {
            ManipulateZoneContainerEntitiesForLM6(design, part, isAutoSizeLabel, forceFixedSize);
        }

        /// <summary>
        /// Public entry for LM5 files and templates; it forwards every argument to the LM5 worker.
        /// </summary>
        public static void UpdateZoneContainerEntitiesForLM5(Design design, LabelPartInfo part, bool isAutoSizeLabel,
            bool forceFixedSize = false)
        {
            ManipulateZoneContainerEntitiesForLM5(design, part, isAutoSizeLabel, forceFixedSize);
        }

        /// <summary>
        /// Works in four stages. It absorbs loose rich text into the containers it overlaps,
        /// computes the fixed-size flag and re-keys object-copied lines through
        /// ReplaceLineModeObjectCopiesVELMENIX. Then, per region, it picks a template container per
        /// zone and normalizes or refills every container. The part supplies zone bounds and zone
        /// types. With a null part, no template is created for a zone lacking a filled container,
        /// and SetZoneContainerPosition leaves positions alone.
        /// </summary>
        private static void ManipulateZoneContainerEntitiesForVELMENIX(Design design, LabelPartInfo part = null, bool IsAutoSizeLabel = false, bool forceFixedSize = false)
        {
            if (design == null)
            {
                // A null design is rejected before anything is modified.
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            // Only entities held directly by the regions are checked. A design with no zone
            // container there is returned unchanged, which also means at least one region exists
            // before Regions[0] is read below.
            if (!design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            bool FixedSize;

            // The absorbing pass runs only when the first region's own entities include a
            // RichTextEntity; when it runs, it then covers every region.
            if (design.Regions[0].LabelEntities.Any(x => x is RichTextEntity))
            {
                foreach (var region in design.Regions)
                {
                    foreach (var labelContent in region.LabelContents)
                    {
                        // Per label content, these lists hold the containers found in it, the
                        // loose rich text entities beside them, and the loose ones that end up
                        // moved into some container.
                        List<ZoneContainerEntity> zcEntityList = new List<ZoneContainerEntity>();
                        List<RichTextEntity> additionalRT = new List<RichTextEntity>();
                        List<RichTextEntity> addedRichTextEntities = new List<RichTextEntity>();
                        ZoneContainerEntity zce = null;
                        RichTextEntity rt = null;

                        // Splits the content's entities into containers and loose rich text; any
                        // other entity type is ignored by this pass.
                        foreach (EntityBase entity in labelContent.LabelEntities)
                        {
                            zce = entity as ZoneContainerEntity;
                            rt = entity as RichTextEntity;

                            if (zce != null)
                            {
                                zcEntityList.Add(zce);
                            }
                            else if (rt != null)
                            {
                                additionalRT.Add(rt);
                            }
                        }

                        foreach (ZoneContainerEntity zoneContainer in zcEntityList)
                        {
                            // Anchors the container at the top-left corner of its ZoneBounds. The
                            // intersection test below also uses ZoneBounds rather than this
                            // position.
                            zoneContainer.Position = new System.Windows.Point(zoneContainer.ZoneBounds.X, zoneContainer.ZoneBounds.Y);

                            // Loose lines are visited in LineNumber order, so when two of them
                            // overlap the same container the lower-numbered one is added first.
                            foreach (RichTextEntity richTextEntity in additionalRT.OrderBy(y => y.LineNumber))
                            {
                                // An existing container line with the same LineNumber decides
                                // between dropping a blank loose line and replacing the
                                // container's line with the loose one.
                                var existingMatchingRTE = zoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.LineNumber == richTextEntity.LineNumber);

                                // A blank or whitespace-only loose line is removed from the region
                                // when the container already has that line number, whether or not
                                // it lies inside the zone.
                                if (existingMatchingRTE != null && String.IsNullOrWhiteSpace(richTextEntity.Value.Text))
                                {
                                    region.RemoveLabelEntity(richTextEntity);
                                    continue;
                                }

                                // Only loose lines whose bounds overlap the zone rectangle, even
                                // partly, are absorbed. A line lying wholly outside the zone stays
                                // loose and is removed from the region after all containers are
                                // handled.
                                if (zoneContainer.ZoneBounds.IntersectsWith(richTextEntity.GetBounds()))
                                {
                                    if (existingMatchingRTE != null)
                                    {
                                        // The loose line wins over the container's own line of the
                                        // same number, so this step never leaves two entities with
                                        // that number from a single absorb.
                                        zoneContainer.RemoveLabelEntity(existingMatchingRTE);
                                    }

                                    // The entity is taken off the region before being reparented,
                                    // so from here on it lives only in the container's
                                    // LabelEntities.
                                    region.RemoveLabelEntity(richTextEntity);

                                    richTextEntity.Parent = zoneContainer;
                                    zoneContainer.LabelEntities.Add(richTextEntity);
                                    addedRichTextEntities.Add(richTextEntity);
                                }
                            }

                            // A container that held nothing and absorbed nothing gets one
                            // placeholder line at its own position, with PreserveOnEmptyText set
                            // and the container as its parent.
                            if (zoneContainer.LabelEntities.Count() == 0)
                            {
                                RichTextEntity nullRte = new RichTextEntity();
                                nullRte.PreserveOnEmptyText = true;

                                nullRte.Position = new System.Windows.Point(zoneContainer.Position.X, zoneContainer.Position.Y);
                                nullRte.Parent = zoneContainer;
                                zoneContainer.LabelEntities.Add(nullRte);
                            }
                        }

                        // Loose lines that no container took, including blank ones already dropped
                        // above, are removed from the region. After this pass the collected loose
                        // rich text exists only inside containers.
                        foreach (RichTextEntity richTextEntity in additionalRT.Where(x => !addedRichTextEntities.Contains(x)))
                        {
                            region.RemoveLabelEntity(richTextEntity);
                        }
                    }
                }
            }

            // True when the first region has no content for label 0, or that content has no
            // OverrideLabelLength, and the label is not auto-sized; forceFixedSize makes it true
            // in every case. Traced: a missing label 0 gives null, negating null stays null, and
            // ?? turns it into true. A label 0 with OverrideLabelLength set gives false unless
            // forced.
            FixedSize = (((!design.Regions[0].LabelContents.Find(0)?.OverrideLabelLength.HasValue ?? true) && !IsAutoSizeLabel) || forceFixedSize);

            // Runs after the absorbing pass, so lines just moved into containers are also matched
            // against object-copied text and de-duplicated by LineNumber.
            ReplaceLineModeObjectCopiesVELMENIX(design, part);
            foreach (var region in design.Regions)
            {
                // Per-zone template containers for this region. Each starts as the first filled
                // container found for its zone and is replaced by the most recently normalized
                // container of that zone during the walk.
                List<ZoneContainerEntity> addedZoneContainerList = new List<ZoneContainerEntity>();
                List<EntityBase> emptyRichTextEntities;

                if (region.LabelContents.Any())
                {
                    // Zones are taken only from the containers of the region's first label
                    // content. A zone whose containers appear only in later contents gets no
                    // template, so its empty containers are left as they are.
                    foreach (var zoneId in region.LabelContents.First().LabelEntities.OfType<ZoneContainerEntity>().Select(z => z.ZoneId).ToList())
                    {
                        // Searches every content for the first one holding a container of this
                        // zone with at least one entity.
                        LabelContent firstLabelContentWithZoneId = region.LabelContents.FirstOrDefault(lc =>
                            lc.LabelEntities.OfType<ZoneContainerEntity>().Any(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0));

                        ZoneContainerEntity addedZCE = null;
                        // No content has a filled container for this zone. A new label 0 content
                        // is created and filled from the part's printable zone bounds, but only
                        // when a part is given and it lists this zone.
                        if (firstLabelContentWithZoneId == null)
                        {
                            if (part != null)
                            {
                                var printableZoneInfo = part.GetPrintableZoneBoundsInInchesForLabelContent().Where(z => z.ZoneID == zoneId);

                                if (!printableZoneInfo.Any())
                                {
                                    // Skips the zone without adding a template entry, so its empty
                                    // containers are left unchanged in the walk.
                                    continue;
                                }

                                // The label 0 content is created first. Any container of this zone
                                // it already carries is kept as emptyZCE so that it can be removed
                                // once a filled one exists.
                                LabelContent lc = region.LabelContents.CreateLabelContent(0);
                                var emptyZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.ZoneId == zoneId).FirstOrDefault();

                                // Builds initial text for the zone from default properties and an
                                // empty string. The new content is then searched again for a
                                // container of this zone that now has entities.
                                LineModeHelper.CreateAndFillInitialTextForZoneContainer(0, region, new DefaultProperties(), printableZoneInfo, part, "");
                                addedZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);
                                if (addedZCE != null)
                                {
                                    // IsFixedSize receives FixedSize on either side of the
                                    // conditional.
                                    addedZCE.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                                    if (emptyZCE != null)
                                    {
                                        // The empty container is removed only after a filled one
                                        // has been found, so a fill that produced nothing leaves
                                        // the content as created.
                                        region.RemoveLabelEntity(emptyZCE);
                                    }
                                    // The filled container is registered with the region under the
                                    // new content's label number.
                                    region.AddLabelEntity(addedZCE, lc.LabelNumber);
                                }
                            }
                        }
                        else
                        {
                            // First cannot fail here, because the content was selected by the same
                            // predicate.
                            addedZCE = firstLabelContentWithZoneId.LabelEntities.OfType<ZoneContainerEntity>().First(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                            // Without forceFixedSize, the template keeps the IsFixedSize it was
                            // loaded with.
                            if (forceFixedSize)
                            {
                                addedZCE.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                            }
                            // Normalized before the walk, so clones made from it for empty
                            // containers start from ordered, normalized lines.
                            OrderAndFillAndInitializeTextLinesVELMENIX(addedZCE);
                        }
                        addedZoneContainerList.Add(addedZCE);
                    }
                }

                // Snapshot of the contents, so adding and removing entities on the region during
                // the walk does not change which contents are visited.
                var allLabelContents = region.LabelContents.ToList();
                // Holds the barcode-zone containers that are removed from the region after the
                // walk.
                emptyRichTextEntities = new List<EntityBase>();

                foreach (LabelContent currentLabelContent in allLabelContents)
                {
                    // Copied to a list, because containers are removed from and added to this
                    // content while it is being iterated.
                    var currentZoneContainers = currentLabelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList();
                    // Positions containers from the part's printable zone bounds before they are
                    // examined; it does nothing when part is null.
                    SetZoneContainerPosition(currentZoneContainers, part);
                    foreach (ZoneContainerEntity zoneContainerEntity in currentZoneContainers)
                    {
                        // Barcode zones are filtered only when the part defines more than one
                        // zone. With a single zone, every container is processed even if that zone
                        // is a barcode.
                        if (part != null && part.Zones.Count > 1)
                        {
                            LabelZoneInfo zoneInfo =
                                part.Zones.FirstOrDefault(x => x.Id == zoneContainerEntity.ZoneId);
                            if (zoneInfo != null)
                            {
                                if (zoneInfo.ZoneType == ZoneType.Barcode)
                                {
                                    // Queued and removed after all contents have been visited. The
                                    // container is neither normalized nor used as a template.
                                    emptyRichTextEntities.Add(zoneContainerEntity);
                                    continue;
                                }
                            }
                        }

                        // Only a forced call touches IsFixedSize here; the LM6 and LM5 walks set
                        // it on every container.
                        if (forceFixedSize)
                        {
                            zoneContainerEntity.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                        }

                        // An empty container is replaced by a clone of its zone's current
                        // template, with the text lines cleared, and added under this content's
                        // label number. When the zone has no template, the empty container stays.
                        if (zoneContainerEntity.LabelEntities.Count == 0)
                        {
                            ZoneContainerEntity sameZoneIdZoneContainerEntity = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (sameZoneIdZoneContainerEntity != null)
                            {
                                var clonedZCE = LineModeHelper.CloneLineModeZoneContainerAndClearTextLines(sameZoneIdZoneContainerEntity);
                                region.RemoveLabelEntity(zoneContainerEntity);
                                region.AddLabelEntity(clonedZCE, currentLabelContent.LabelNumber);
                            }
                        }
                        else
                        {
                            // A filled container is normalized and then made the zone's template
                            // by removing the old entry and appending this one, so later empty
                            // containers copy the nearest preceding filled one. For example, with
                            // contents 1 filled, 2 empty, 3 filled and 4 empty in that stored
                            // order, label 2 clones label 1's container and label 4 clones label
                            // 3's.
                            OrderAndFillAndInitializeTextLinesVELMENIX(zoneContainerEntity);
                            ZoneContainerEntity addedZCE = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (addedZCE != null)
                            {
                                addedZoneContainerList.Remove(addedZCE);
                                addedZoneContainerList.Add(zoneContainerEntity);
                            }
                        }
                    }
                }

                // Clean up barcodes incorrectly placed in rich text entities, this could happen if the label has multiple zones
                region.RemoveLabelEntites(emptyRichTextEntities, true);

                // Clean odd empty content
                region.LabelContents.RemoveEmptyContents();
            }
        }

        /// <summary>
        /// Follows the same per-region template walk as the VELMENIX path, but without the
        /// loose-text absorbing pass. Object copies are re-keyed by ReplaceLineModeObjectCopiesLM6
        /// first, containers are normalized by the LM6 routine, and every non-barcode container
        /// visited in the walk has IsFixedSize set to FixedSize, not only when forced.
        /// </summary>
        private static void ManipulateZoneContainerEntitiesForLM6(Design design, LabelPartInfo part = null, bool IsAutoSizeLabel = false, bool forceFixedSize = false)
        {
            if (design == null)
            {
                // A null design is rejected before anything is modified.
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            // A design with no zone container among its regions' entities is returned unchanged;
            // passing this check also means Regions[0] exists.
            if (!design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            // Computed before the object-copy pass from label 0 of the first region. It is true
            // unless label 0 has an OverrideLabelLength or the label auto-sizes, and it is true
            // whenever forceFixedSize is set.
            bool FixedSize = (((!design.Regions[0].LabelContents.Find(0)?.OverrideLabelLength.HasValue ?? true) && !IsAutoSizeLabel) || forceFixedSize);

            // Re-keys object-copied lines and removes repeated line numbers in every container
            // before templates are chosen, so the template search sees de-duplicated containers.
            ReplaceLineModeObjectCopiesLM6(design);

            foreach (var region in design.Regions)
            {
                List<ZoneContainerEntity> addedZoneContainerList = new List<ZoneContainerEntity>();

                if (region.LabelContents.Any())
                {
                    // As in the VELMENIX path, only zones present in the first label content get
                    // templates.
                    foreach (var zoneId in region.LabelContents.First().LabelEntities.OfType<ZoneContainerEntity>().Select(z => z.ZoneId).ToList())
                    {
                        var firstLabelContentWithZoneId = region.LabelContents.FirstOrDefault(lc =>
                            lc.LabelEntities.OfType<ZoneContainerEntity>().Any(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0));

                        ZoneContainerEntity addedZCE = null;
                        if (firstLabelContentWithZoneId == null)
                        {
                            if (part != null)
                            {
                                // Printable bounds of this zone only. An empty result means the
                                // part does not know the zone, and it gets no template.
                                var printableZoneInfo = part.GetPrintableZoneBoundsInInchesForLabelContent().Where(z => z.ZoneID == zoneId);

                                if (!printableZoneInfo.Any())
                                {
                                    continue;
                                }

                                // A new label 0 content is created to receive the zone's initial
                                // text.
                                var lc = region.LabelContents.CreateLabelContent(0);
                                var emptyZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.ZoneId == zoneId).FirstOrDefault();

                                // Fills the zone with default text properties; the new content is
                                // then searched for a container of this zone that has entities.
                                LineModeHelper.CreateAndFillInitialTextForZoneContainer(0, region, new DefaultProperties(), printableZoneInfo, part, "");
                                addedZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);
                                if (addedZCE != null)
                                {
                                    // IsFixedSize receives FixedSize on either side of the
                                    // conditional.
                                    addedZCE.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                                    if (emptyZCE != null)
                                    {
                                        region.RemoveLabelEntity(emptyZCE);
                                    }
                                    region.AddLabelEntity(addedZCE, lc.LabelNumber);
                                }
                            }
                        }
                        else
                        {
                            // The first filled container of this zone becomes the template; First
                            // matches because the content was found with the same predicate.
                            addedZCE = firstLabelContentWithZoneId.LabelEntities.OfType<ZoneContainerEntity>().First(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                            if (forceFixedSize)
                            {
                                addedZCE.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                            }
                            // Template normalized before the walk, so later clones start from its
                            // ordered lines.
                            OrderAndFillAndInitializeTextLinesLM6(addedZCE);
                        }
                        addedZoneContainerList.Add(addedZCE);
                    }
                }

                // Snapshot of the contents, so entity changes on the region during the walk do not
                // alter the visiting order.
                var allLabelContents = region.LabelContents.ToList();
                List<EntityBase> emptyRichTextEntities = new List<EntityBase>();

                foreach (LabelContent currentLabelContent in allLabelContents)
                {
                    // Copied to a list, because the loop below removes and adds containers in this
                    // content.
                    var currentZoneContainers = currentLabelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList();
                    SetZoneContainerPosition(currentZoneContainers, part);
                    foreach (ZoneContainerEntity zoneContainerEntity in currentZoneContainers)
                    {
                        // Barcode zones are skipped and queued for removal only when the part has
                        // more than one zone.
                        if (part != null && part.Zones.Count > 1)
                        {
                            LabelZoneInfo zoneInfo = part.Zones.FirstOrDefault(x => x.Id == zoneContainerEntity.ZoneId);
                            if (zoneInfo != null)
                            {
                                if (zoneInfo.ZoneType == ZoneType.Barcode)
                                {
                                    emptyRichTextEntities.Add(zoneContainerEntity);
                                    continue;
                                }
                            }
                        }

                        // Applied to every non-barcode container, empty or filled. A container
                        // later replaced by a clone is removed together with the value set here.
                        zoneContainerEntity.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;

                        // An empty container takes a cleared clone of the zone's current template
                        // when one exists; otherwise it stays empty.
                        if (zoneContainerEntity.LabelEntities.Count == 0)
                        {
                            ZoneContainerEntity sameZoneIdZoneContainerEntity = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (sameZoneIdZoneContainerEntity != null)
                            {
                                var clonedZCE = LineModeHelper.CloneLineModeZoneContainerAndClearTextLines(sameZoneIdZoneContainerEntity);
                                region.RemoveLabelEntity(zoneContainerEntity);
                                region.AddLabelEntity(clonedZCE, currentLabelContent.LabelNumber);
                            }
                        }
                        else
                        {
                            // Filled containers are normalized and then replace the zone's
                            // template, so later empty containers copy the nearest preceding
                            // filled one.
                            OrderAndFillAndInitializeTextLinesLM6(zoneContainerEntity);
                            ZoneContainerEntity addedZCE = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (addedZCE != null)
                            {
                                addedZoneContainerList.Remove(addedZCE);
                                addedZoneContainerList.Add(zoneContainerEntity);
                            }
                        }
                    }
                }

                // Clean up barcodes incorrectly placed in rich text entities, this could happen if the label has multiple zones
                region.RemoveLabelEntites(emptyRichTextEntities, true);

                // Clean odd empty content
                region.LabelContents.RemoveEmptyContents();
            }
        }

        /// <summary>
        /// Adds two steps before the template walk. Data schemes without an editor id get one, and
        /// ReAssociatedEntitiesWithZoneContainerEntities absorbs loose text, removes empty
        /// containers of duplicated zones and returns clones of object-copied text. The walk then
        /// runs over the contents in reverse stored order, skips label 0, and queues for removal
        /// the contents without containers and the trailing ones whose containers hold only empty
        /// text.
        /// </summary>
        private static void ManipulateZoneContainerEntitiesForLM5(Design design, LabelPartInfo part = null, bool IsAutoSizeLabel = false, bool forceFixedSize = false)
        {
            if (design == null)
            {
                // A null design is rejected before anything is modified.
                throw new NullReferenceException("Design passed in cannot be null.");
            }

            // Returns before the scheme and entity passes when no region holds a zone container,
            // so such designs keep their schemes as loaded.
            if (!design.Regions.SelectMany(r => r.LabelEntities).OfType<ZoneContainerEntity>().Any())
            {
                return;
            }

            // Set Default Serialized Data Editor Type
            AdjustCurrentSchemesLM5(design);

            // Find Rich Text Entities that needed to be improperly associated with a zone container entity
            List<RichTextEntity> originalObjectCopiedRichTextEntities;
            // The out list holds clones that keep the original IDs and carry a start label, step,
            // set key and layout type. It is passed to every LM5 normalization call in this
            // method.
            ReAssociatedEntitiesWithZoneContainerEntities(design, out originalObjectCopiedRichTextEntities);

            // Computed after the re-association pass; it follows the same rule as the other
            // formats.
            bool FixedSize = (((!design.Regions[0].LabelContents.Find(0)?.OverrideLabelLength.HasValue ?? true) && !IsAutoSizeLabel) || forceFixedSize);

            foreach (var region in design.Regions)
            {
                List<ZoneContainerEntity> addedZoneContainerList = new List<ZoneContainerEntity>();
                if (region.LabelContents.Any())
                {
                    // As in the other formats, only zones present in the first label content
                    // receive templates.
                    foreach (var zoneId in region.LabelContents.First().LabelEntities.OfType<ZoneContainerEntity>().Select(z => z.ZoneId).ToList())
                    {
                        var firstLabelContentWithZoneId = region.LabelContents.FirstOrDefault(lc =>
                            lc.LabelEntities.OfType<ZoneContainerEntity>().Any(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0));

                        ZoneContainerEntity addedZCE = null;
                        if (firstLabelContentWithZoneId == null)
                        {
                            if (part != null)
                            {
                                // Printable bounds of this zone; none means the zone is skipped
                                // without a template.
                                var printableZoneInfo = part.GetPrintableZoneBoundsInInchesForLabelContent().Where(z => z.ZoneID == zoneId);

                                if (!printableZoneInfo.Any())
                                {
                                    continue;
                                }

                                // A new label 0 content is created for the zone's initial text.
                                var lc = region.LabelContents.CreateLabelContent(0);
                                var emptyZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.ZoneId == zoneId).FirstOrDefault();


                                // Fills the zone with default text properties; the new content is
                                // then searched for a filled container of this zone.
                                LineModeHelper.CreateAndFillInitialTextForZoneContainer(0, region, new DefaultProperties(), printableZoneInfo, part, "");
                                addedZCE = lc.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);
                                if (addedZCE != null)
                                {
                                    // Assigned directly from FixedSize, which already accounts for
                                    // forceFixedSize.
                                    addedZCE.IsFixedSize = FixedSize;
                                    if (emptyZCE != null)
                                    {
                                        region.RemoveLabelEntity(emptyZCE);
                                    }
                                    region.AddLabelEntity(addedZCE, lc.LabelNumber);
                                }
                            }
                        }
                        else
                        {
                            addedZCE = firstLabelContentWithZoneId.LabelEntities.OfType<ZoneContainerEntity>().First(z => z.ZoneId == zoneId && z.LabelEntities.Count > 0);

                            if (forceFixedSize)
                            {
                                // Only a forced call assigns FixedSize to an existing template.
                                addedZCE.IsFixedSize = FixedSize;
                            }

                            // The LM5 routine sets the template's IsFixedSize to true at its
                            // start, replacing any value assigned just above.
                            OrderAndFillAndInitializeTextLinesLM5(addedZCE, originalObjectCopiedRichTextEntities);
                        }
                        addedZoneContainerList.Add(addedZCE);
                    }
                }


                // Reverse of the stored order, materialized into a list. Walking backward lets
                // trailing contents with only empty text be recognized before the first filled one
                // is reached.
                var allLabelContents = region.LabelContents.Reverse().ToList();
                // Contents that are removed from the region after the walk.
                List<LabelContent> LabelContentsOfEmptyZoneContainers = new List<LabelContent>();
                // Barcode-zone containers that are removed from the region after the walk.
                List<EntityBase> emptyRichTextEntities = new List<EntityBase>();

                // Turns true at the first content, walking backward, that has a container holding
                // a non-empty line. From then on, contents with containers are kept.
                bool hasFoundFirstZoneContainer = false;
                foreach (LabelContent currentLabelContent in allLabelContents)
                {
                    // Label 0 is neither normalized nor queued for removal.
                    if (currentLabelContent.LabelNumber == 0)
                    {
                        // Label 0 doesn't contain any ZCEs
                        continue;
                    }

                    var currentZoneContainers = currentLabelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList();
                    // Positions this content's containers from the part's printable zone bounds;
                    // it does nothing for a null part.
                    SetZoneContainerPosition(currentZoneContainers, part);
                    foreach (ZoneContainerEntity zoneContainerEntity in currentZoneContainers)
                    {
                        // Barcode zones are skipped only when the part has more than one zone.
                        if (part != null && part.Zones.Count > 1)
                        {
                            LabelZoneInfo zoneInfo =
                                part.Zones.FirstOrDefault(x => x.Id == zoneContainerEntity.ZoneId);
                            if (zoneInfo != null)
                            {
                                if (zoneInfo.ZoneType == ZoneType.Barcode)
                                {
                                    emptyRichTextEntities.Add(zoneContainerEntity);
                                    continue;
                                }
                            }
                        }

                        // Every non-barcode container gets FixedSize here, but the LM5
                        // normalization below sets IsFixedSize to true on filled containers.
                        zoneContainerEntity.IsFixedSize = forceFixedSize ? FixedSize : FixedSize;
                        if (zoneContainerEntity.LabelEntities.Count == 0)
                        {
                            // An empty container takes a cleared clone of its zone's current
                            // template, when one exists.
                            ZoneContainerEntity sameZoneIdZoneContainerEntity = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (sameZoneIdZoneContainerEntity != null)
                            {
                                var clonedZCE = LineModeHelper.CloneLineModeZoneContainerAndClearTextLines(sameZoneIdZoneContainerEntity);
                                region.RemoveLabelEntity(zoneContainerEntity);
                                region.AddLabelEntity(clonedZCE, currentLabelContent.LabelNumber);
                            }
                        }
                        else
                        {
                            // Filled containers are normalized with the object-copy clones and
                            // then replace the zone's template.
                            OrderAndFillAndInitializeTextLinesLM5(zoneContainerEntity, originalObjectCopiedRichTextEntities);

                            ZoneContainerEntity addedZCE = addedZoneContainerList.FirstOrDefault(z => z.ZoneId == zoneContainerEntity.ZoneId);
                            if (addedZCE != null)
                            {
                                addedZoneContainerList.Remove(addedZCE);
                                addedZoneContainerList.Add(zoneContainerEntity);
                            }
                        }
                    }

                    // A content with no container is queued whatever else it holds. Barcode
                    // containers still count here, because they are removed only after the walk.
                    if (!currentLabelContent.LabelEntities.Any(x => x is ZoneContainerEntity))
                    {
                        LabelContentsOfEmptyZoneContainers.Add(currentLabelContent);
                    }
                    else
                    {
                        if (!hasFoundFirstZoneContainer)
                        {
                            // Example: with labels 1 to 5 where 4 and 5 hold only empty text,
                            // walking 5, 4, 3 queues 5 and 4, and label 3 with text sets the flag,
                            // so an empty label 2 is kept. A container without any rich text also
                            // counts as empty here.
                            if (currentLabelContent.LabelEntities.OfType<ZoneContainerEntity>().All(x => x.LabelEntities.OfType<RichTextEntity>().All(y => y.Value.IsEmpty)))
                            {
                                // Add the Empty Label Content since we haven't found the first one we want to keep around, but we don't know for sure this one should be removed
                                LabelContentsOfEmptyZoneContainers.Add(currentLabelContent);
                                continue;
                            }
                        }

                        if (currentLabelContent.LabelEntities.Count > 0 || currentLabelContent.LabelCopies > 1 || currentLabelContent.RowCopies > 1)
                        {
                            hasFoundFirstZoneContainer = true;
                        }
                        else
                        {
                            LabelContentsOfEmptyZoneContainers.Add(currentLabelContent);
                        }
                    }
                }

                // Clean up barcodes incorrectly placed in rich text entities, this could happen if the label has multiple zones
                region.RemoveLabelEntites(emptyRichTextEntities, true);

                // Clean additional content that was left around from the Backward compatibility
                foreach (var contentToRemove in LabelContentsOfEmptyZoneContainers)
                {
                    // Queued contents, including those whose containers held only empty text, are
                    // removed from the region's LabelContents.
                    region.LabelContents.Remove(contentToRemove);
                }
            }

            // Called once after every region has been processed, so it sees the contents left
            // after removal.
            ManipulateDesign.VerifyAndGenerateEndOfLabelContentsLineMode(design);
        }

        /// <summary>
        /// Iterates through the specific RichTextEntities within the Zone Container's Label Entities.
        /// Removes any empty lines after the first empty line, then renumbers all lines if not contiguous.
        /// Calculates a reasonable default line height based off the active font size and arranges all the height
        /// so all text becomes visible within the containing zone container's bounds.
        /// This method handles the case of an empty zone container by pre-pending and appending an empty line.
        /// Other than that if empty lines are encountered in the middle of the stack the system
        /// searches for a line with the same line number, or the first line with a line number greater
        /// than the empty line, to verify if the RTE was assigned to a different zone contrainer (as opposed to being empty.)
        /// Finally, the ZoneContainer's lines are arranged and if WireMarking, the system handles the state accordingly.
        /// Finally, the System checks if the zone container has been manually resized
        /// </summary>
        /// <param name="zoneContainerEntity">Zone Container Entity with text to remove empty lines from, align lines and add additional lines if needed.</param>
        /// <returns>Zone Container Entity may be re-indexed if changes occurred. Function is recursive checking all RichTextEntities for blank entries and removing them.</returns>
        private static void OrderAndFillAndInitializeTextLinesLM6(ZoneContainerEntity zoneContainerEntity)
        {
            // Duplicates are removed and lines arranged before measuring, so the gap calculations
            // below see the lines in their arranged positions.
            zoneContainerEntity.RemoveEmptyDuplicateLines();
            zoneContainerEntity.ArrangeTextItems();

            double currentPosition = 0;
            // Free space below the last entity: the container's rotated top plus its Height, minus
            // the last entity's bottom. It needs at least one entity; both callers pass only
            // containers whose LabelEntities was non-empty. Example: top 1.0 and height 2.0 with a
            // last line at 2.2 and height 0.3 leave 0.5.
            double spaceAvailable = (zoneContainerEntity.GetRotatedBounds().Y + zoneContainerEntity.Height) - (zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Position.Y + zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Height);

            // Default font size from the LM6 settings file. Zero means the file, the node or a
            // parsable value was missing, and 11 is used instead.
            double defaultLineHeightInInches = GetLM6DefaultFontHeight();
            if (defaultLineHeightInInches == 0)
            {
                defaultLineHeightInInches = 11;
            }

            // Height of one line at that font size from GetLineHeight, converted with
            // DotsToInches; it is the unit for every gap count below.
            double lineHeightInInches = GetLineHeight(defaultLineHeightInInches).DotsToInches();

            bool isTopLine = true;
            // Queued insertions are applied only after the scan over LabelEntities has finished.
            var retObjectList = new List<InsertEntityMetadata>();

            //WireMark needs to determine Text later to calculate below - skip this step to prevent order from being off
            if (zoneContainerEntity.IsWiremarked == false)
            {
                foreach (RichTextEntity item in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
                {
                    if (isTopLine)
                    {
                        // For the top line, the gap from the container's rotated top to this line,
                        // counted in whole line heights, decides whether one blank line is queued
                        // above it at position 0.
                        int linesToInsert = CalculateNumberOfLinesToInsert(item, zoneContainerEntity.GetRotatedBounds().Y, lineHeightInInches);
                        CalculateRemainingSpace(item, zoneContainerEntity.GetRotatedBounds().Y);
                        if (linesToInsert > 0)
                        {
                            // The queued line number is one less than the top line's, clamped at
                            // 0. Only one entry is queued, however large the gap.
                            var lineNum = item.LineNumber - 1;
                            if(lineNum < 0)
                            {
                                lineNum = 0;
                            }
                            retObjectList.Add(new InsertEntityMetadata(lineNum, item.ID, currentPosition, true));
                        }
                        // Later gaps are measured from this line's bottom.
                        currentPosition = item.Position.Y + item.Height;
                        isTopLine = false;
                        continue;
                    }

                    // The gap between the previous line's bottom and this line's top, in whole
                    // line heights, gives the number of blank lines queued in front of this line,
                    // stacked one line height apart. Example: with height 0.2, a previous bottom
                    // of 0.5 and a top of 0.95, the gap is 2.25, so two lines are queued at 0.5
                    // and 0.7.
                    int numberOfLinesToInsert = CalculateNumberOfLinesToInsert(item, currentPosition, lineHeightInInches);
                    for (int i = 0; i < numberOfLinesToInsert; i++)
                    {
                        retObjectList.Add(new InsertEntityMetadata(item.LineNumber, item.ID, currentPosition, true));
                        currentPosition += lineHeightInInches;
                    }
                    currentPosition = item.Position.Y + item.Height;
                }

                // One blank line is appended after the last entity when more than one line height
                // of space remains below it. With the 0.5 of free space from above and a 0.2 line
                // height, one append is queued.
                if (spaceAvailable > lineHeightInInches)
                {
                    RichTextEntity lastExistingRichTextEntity = zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1] as RichTextEntity;
                    retObjectList.Add(new InsertEntityMetadata(zoneContainerEntity.LabelEntities.Count - 1, lastExistingRichTextEntity.ID,
                        currentPosition, false));
                }
            }

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                int insertAtBeginningCount = retObjectList.Where(x => x.ShouldPrePendEntry && x.LineNumber == 0).Count();
                int appendCount = retObjectList.Where(x => !x.ShouldPrePendEntry).Count();

                if (insertAtBeginningCount != appendCount)
                {
                    if (insertAtBeginningCount > appendCount)
                    {                        
                        // When prepends outnumber appends, this loop runs the difference plus one
                        // times. For example, three line-0 prepends and one append remove three
                        // prepend entries.
                        for (int i = 0; i <= insertAtBeginningCount - appendCount; i++)
                        {
                            retObjectList.Remove(retObjectList.Where(x => x.ShouldPrePendEntry).FirstOrDefault());
                        }
                    }
                    else
                    {
                        // When appends outnumber prepends, exactly the difference is removed from
                        // the appends, earliest first.
                        for (int i = 0; i < (appendCount - insertAtBeginningCount); i++)
                        {
                            retObjectList.Remove(retObjectList.Where(x => !x.ShouldPrePendEntry).FirstOrDefault());
                        }
                    }
                }
            }
            // Entries are applied in queue order, so later entries see lines inserted by earlier
            // ones when matching by LineNumber.
            foreach (var insertTuple in retObjectList)
            {
                // The anchor is the first line with the queued LineNumber. If there is none and
                // every line is numbered higher, the first entity is used.
                RichTextEntity matchingRichTextEntity = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.LineNumber == insertTuple.LineNumber);
                if (matchingRichTextEntity == null && zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().All(x => x.LineNumber > insertTuple.LineNumber))
                {
                    matchingRichTextEntity = zoneContainerEntity.LabelEntities[0] as RichTextEntity;
                }
                RichTextEntity newRichTextEntity = new RichTextEntity();

                // The new line takes the container's X and the queued Y, which travels in the
                // LineHeightInInches field.
                newRichTextEntity.Position = new System.Windows.Point(zoneContainerEntity.Position.X, insertTuple.LineHeightInInches);
                newRichTextEntity.LineNumber = insertTuple.LineNumber;
                // The measured line height is used unless it is negative, in which case the
                // anchor's height is taken.
                double heightToUse = lineHeightInInches;
                if (heightToUse < 0)
                {
                    heightToUse = matchingRichTextEntity.Height;
                }

                newRichTextEntity.Height = heightToUse;
                newRichTextEntity.Value.Text = string.Empty;
                // The font size is the default scaled by 4/3 and set on the value, on each
                // paragraph and on each run. A default of 11 gives about 14.67.
                newRichTextEntity.Value.Font.Size = defaultLineHeightInInches * 1.3333333333333333;

                foreach (var paragraph in newRichTextEntity.Value.Paragraphs)
                {
                    paragraph.Font.Size = defaultLineHeightInInches * 1.3333333333333333;
                    foreach (var run in paragraph.Runs)
                    {
                        run.Font.Size = defaultLineHeightInInches * 1.3333333333333333;
                    }
                }
                // Prepends go at the anchor's index, pushing the anchor down; appends go right
                // after it.
                int index = insertTuple.ShouldPrePendEntry ? 0 : 1;
                zoneContainerEntity.LabelEntities.Insert(zoneContainerEntity.LabelEntities.IndexOf(matchingRichTextEntity) + index, newRichTextEntity);
            }

            // Inserted lines reuse existing LineNumber values, so a renumber follows whenever
            // duplicates appear.
            if (zoneContainerEntity.ContainsDuplicateLines())
            {
                zoneContainerEntity.RenumberLines();
            }

            // Each line is reattached to the container, marked PreserveOnEmptyText and given the
            // container's vertical alignment.
            foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.Parent == null || rte.PreserveOnEmptyText == false)
                {
                    rte.Parent = zoneContainerEntity;
                    rte.PreserveOnEmptyText = true;
                }
                if (rte.VerticalTextAlignment != zoneContainerEntity.VerticalAlignment)
                {
                    rte.VerticalTextAlignment = zoneContainerEntity.VerticalAlignment;
                }
                // Metrics are measured with wrapping off before the width change. They are used
                // only to fill in a height of zero.
                var textMetrics = CommonTextHelper.CalculateTextMetrics(rte.Value, System.Windows.TextWrapping.NoWrap, null);
                rte.IsWrapText = true;
                // We Want to set the rich text to the size of the Zone Container it is ina  nd it will grow when text is wrapping
                // So, we are making the render size large enough to not wrap text. The Set rich text width (which is also called later to trigger different render methods)           
                rte.SetRichTextWidthForZoneContainer(null, false);
                // Width is at least the container's rotated width, so no line is narrower than its
                // zone.
                rte.Width = Math.Max(rte.Width, zoneContainerEntity.GetRotatedBounds().Width);

                if (rte.Height == 0)
                {
                    rte.Height = textMetrics.Height.DotsToInches();
                }
            }

            // Runs after all insertions and renumbering, so it works on the final set of lines.
            zoneContainerEntity.AssignEntitiesToMatchLineNumbers();

            // Bottom-aligned containers have their lines shifted by the compatibility helper
            // before the final arrange.
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                CompatibilityZoneContainerExtensions.MoveEntitiesForBottomAndTopAlignment(zoneContainerEntity);
            }

            zoneContainerEntity.ArrangeTextItems();

            // Wiremarked containers restart wire marking after the arrange. Other containers may
            // gain or lose stacked lines, and are arranged again only when that call reports true.
            if (zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StopWireMark();
                zoneContainerEntity.StartWireMark();
            }
            else if(CompatibilityZoneContainerExtensions.CompatibilityAddRemoveLinesToStackedText(zoneContainerEntity))
            {
                zoneContainerEntity.ArrangeTextItems();
            }
        }

        /// <summary>
        /// LM5 variant of the normalization. It works like the LM6 routine, but the gap scan also
        /// runs for wiremarked containers, the top gap may queue several lines, and anchors are
        /// matched by entity ID. The container and every line are forced to IsFixedSize true, and
        /// lines are arranged only at the end rather than also before measuring.
        /// </summary>
        private static void OrderAndFillAndInitializeTextLinesLM5(ZoneContainerEntity zoneContainerEntity, List<RichTextEntity> originalObjectCopiedRichTextEntities)
        {
            zoneContainerEntity.RemoveEmptyDuplicateLines();
            // Set before any measuring, replacing whatever FixedSize the caller assigned.
            zoneContainerEntity.IsFixedSize = true;

            double currentPosition = 0;
            // Space below the last entity, measured from Position.Y rather than from the rotated
            // bounds; it needs at least one entity.
            double spaceAvailable = (zoneContainerEntity.Position.Y + zoneContainerEntity.Height) - (zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Position.Y + zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1].Height);
            // Falls back to 10 when the LM5 settings give no size.
            double defaultLineHeightInInches = GetLM5DefaultFontHeight();
            if (defaultLineHeightInInches == 0)
            {
                defaultLineHeightInInches = 10;
            }

            double lineHeightInInches = GetLineHeight(defaultLineHeightInInches).DotsToInches();

            bool isTopLine = true;
            var retObjectList = new List<InsertEntityMetadata>();
            foreach (RichTextEntity item in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (isTopLine)
                {
                    // The top gap is measured from the top of the container's bounding box after
                    // rotation about its center, computed by the overload taking a container.
                    int linesToInsert = CalculateNumberOfLinesToInsert(item, zoneContainerEntity, lineHeightInInches);
                    CalculateRemainingSpace(item, zoneContainerEntity.Position.Y);
                    if (linesToInsert > 0)
                    {
                        for (int i = 0; i < linesToInsert; i++)
                        {
                            if (item.LineNumber - 1 >= 0)
                            {
                                retObjectList.Add(new InsertEntityMetadata(item.LineNumber, item.ID, currentPosition, true));
                                zoneContainerEntity.LineNumberOfLastOriginalText++;
                                currentPosition += lineHeightInInches;
                            }
                        }
                    }
                    // The next gap is measured from this line's bottom, not from the advanced
                    // prepend position.
                    currentPosition = item.Position.Y + item.Height;
                    isTopLine = false;
                    continue;
                }

                int numberOfLinesToInsert = CalculateNumberOfLinesToInsert(item, currentPosition, lineHeightInInches);
                for (int i = 0; i < numberOfLinesToInsert; i++)
                {
                    retObjectList.Add(new InsertEntityMetadata(item.LineNumber, item.ID, currentPosition, true));
                    currentPosition += lineHeightInInches;
                }
                currentPosition = item.Position.Y + item.Height;
            }

            // Wiremarked containers still get gap lines, but no trailing blank line.
            if (!zoneContainerEntity.IsWiremarked)
            {
                if (spaceAvailable > lineHeightInInches)
                {
                    RichTextEntity lastExistingRichTextEntity = zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1] as RichTextEntity;
                    // The append is anchored on the last entity's own LineNumber and ID.
                    retObjectList.Add(new InsertEntityMetadata(lastExistingRichTextEntity.LineNumber, lastExistingRichTextEntity.ID,
                        currentPosition, false));
                }
            }

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                int insertAtBeginningCount = retObjectList.Where(x => x.ShouldPrePendEntry && x.LineNumber == 0).Count();
                int appendCount = retObjectList.Where(x => !x.ShouldPrePendEntry).Count();

                if (insertAtBeginningCount != appendCount)
                {
                    if (insertAtBeginningCount > appendCount)
                    {
                        // When prepends outnumber appends, the difference plus one prepends are
                        // removed, earliest first.
                        for (int i = 0; i <= insertAtBeginningCount - appendCount; i++)
                        {
                            retObjectList.Remove(retObjectList.Where(x => x.ShouldPrePendEntry).FirstOrDefault());
                        }
                    }
                    else
                    {
                        // When appends outnumber prepends, exactly the difference is removed from
                        // the appends.
                        for (int i = 0; i < (appendCount - insertAtBeginningCount); i++)
                        {
                            retObjectList.Remove(retObjectList.Where(x => !x.ShouldPrePendEntry).FirstOrDefault());
                        }
                    }
                }
            }
            foreach (var insertMetadata in retObjectList)
            {
                // Anchors are found by the queued entity ID, whereas the LM6 routine matches on
                // LineNumber.
                RichTextEntity matchingRichTextEntity = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.ID == insertMetadata.MatchingEntityID);
                if (matchingRichTextEntity == null && zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().All(x => x.LineNumber > insertMetadata.LineNumber))
                {
                    matchingRichTextEntity = zoneContainerEntity.LabelEntities[0] as RichTextEntity;
                }
                RichTextEntity newRichTextEntity = new RichTextEntity();

                // X comes from the container's rotated bounds, and Y from the queued position.
                newRichTextEntity.Position = new System.Windows.Point(zoneContainerEntity.GetRotatedBounds().X, insertMetadata.LineHeightInInches);
                newRichTextEntity.LineNumber = insertMetadata.LineNumber;
                double heightToUse = lineHeightInInches;
                if (heightToUse < 0)
                {
                    heightToUse = matchingRichTextEntity.Height;
                }

                newRichTextEntity.Height = heightToUse;
                newRichTextEntity.Value.Text = string.Empty;
                // Font size is the default scaled by 4/3, set on the value, paragraphs and runs; a
                // default of 10 gives about 13.33.
                newRichTextEntity.Value.Font.Size = defaultLineHeightInInches * 1.3333333333333333;

                foreach (var paragraph in newRichTextEntity.Value.Paragraphs)
                {
                    paragraph.Font.Size = defaultLineHeightInInches * 1.3333333333333333;
                    foreach (var run in paragraph.Runs)
                    {
                        run.Font.Size = defaultLineHeightInInches * 1.3333333333333333;
                    }
                }
                int index = insertMetadata.ShouldPrePendEntry ? 0 : 1;
                // Prepends go at the anchor's index; appends go right after it.
                zoneContainerEntity.LabelEntities.Insert(zoneContainerEntity.LabelEntities.IndexOf(matchingRichTextEntity) + index, newRichTextEntity);
            }

            // Inserted lines share numbers with their anchors, so duplicates trigger a renumber.
            if (zoneContainerEntity.ContainsDuplicateLines())
            {
                zoneContainerEntity.RenumberLines();
            }

            foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.Parent == null || rte.PreserveOnEmptyText == false)
                {
                    rte.Parent = zoneContainerEntity;
                    rte.PreserveOnEmptyText = true;
                }
                if (rte.VerticalTextAlignment != zoneContainerEntity.VerticalAlignment)
                {
                    rte.VerticalTextAlignment = zoneContainerEntity.VerticalAlignment;
                }
                var textMetrics = CommonTextHelper.CalculateTextMetrics(rte.Value, System.Windows.TextWrapping.NoWrap, null);
                rte.IsWrapText = true;
                // We Want to set the rich text to the size of the Zone Container it is ina  nd it will grow when text is wrapping
                // So, we are making the render size large enough to not wrap text. The SetRichTextWidthForZoneContainer (which is also called later to trigger different render methods)           
                rte.SetRichTextWidthForZoneContainer(null, false);
                rte.Width = Math.Max(rte.Width, zoneContainerEntity.GetRotatedBounds().Width);
                // Each line is made fixed-size as well as the container.
                rte.IsFixedSize = true;
                if (rte.Height == 0)
                {
                    rte.Height = textMetrics.Height.DotsToInches();
                }
            }

            // Runs after all insertions and renumbering.
            zoneContainerEntity.AssignEntitiesToMatchLineNumbers();
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                CompatibilityZoneContainerExtensions.MoveEntitiesForBottomAndTopAlignment(zoneContainerEntity);
            }

            zoneContainerEntity.ArrangeTextItems();
            // Wiremarked containers restart wire marking; others may gain or lose stacked lines
            // and are arranged again only when that call reports true.
            if (zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StopWireMark();
                zoneContainerEntity.StartWireMark();
            }
            else if(CompatibilityZoneContainerExtensions.CompatibilityAddRemoveLinesToStackedText(zoneContainerEntity))
            {
                zoneContainerEntity.ArrangeTextItems();
            }
        }

        /// <summary>
        /// Adjusts the default serialized data schemes counters from integers to sequence counters
        /// </summary>
        /// <param name="design">Design for scheme</param>
        private static void AdjustCurrentSchemesLM5(Design design)
        {
            // Every scheme is listed once through an accept-all filter; only those with a blank
            // EditorId are changed.
            var schemeList = design.GetDataSchemes(x => true).ToList();
            foreach (var scheme in schemeList)
            {
                if (string.IsNullOrWhiteSpace(scheme.EditorId))
                {
                    // Serialized-data schemes get a sequence editor chosen by their counter count.
                    if (scheme.TypeId == BoundDataTypeGuids.SerializedData)
                    {
                        if (scheme.DataAdapter is SerializedDataAdapter adapter)
                        {
                            // One counter selects the sequence editor; zero or several counters
                            // select the advanced sequence editor.
                            if (adapter.Counters.Count == 1)
                            {
                                scheme.EditorId = Constants.SequenceID;
                            }
                            else
                            {
                                scheme.EditorId = Constants.AdvancedSequenceID;
                            }

                            // Every counter of the adapter is then checked for a missing end
                            // value.
                            for (int i = 0; i < adapter.Counters.Count; i++)
                            {
                                AdjustCounter(adapter.Counters[i], adapter);
                            }
                        }

                    }
                    else if (scheme.TypeId == BoundDataTypeGuids.DatabaseData)
                    {
                        // Database-bound schemes without an editor get the advanced import editor;
                        // schemes of any other type are left as they are.
                        scheme.EditorId = Constants.AdvancedImportID;
                    }
                }
            }
        }

        /// <summary>
        /// Fills in a blank EndValue. MaxLabels becomes one less than the adapter's NumberOfLabels,
        /// so 10 labels give 9, and EndValue is then taken from GetMaximum. A counter that already
        /// has an end value is not touched.
        /// </summary>
        private static void AdjustCounter(SerializedCounter counter, SerializedDataAdapter adapter)
        {
            if (string.IsNullOrWhiteSpace(counter.EndValue))
            {
                counter.MaxLabels = adapter.NumberOfLabels - 1;
                counter.EndValue = counter.GetMaximum();
            }
        }

        /// <summary>
        /// Iterates through the specific RichTextEntities within the Zone Container's Label Entities.
        /// Removes any empty lines after the first empty line, then renumbers all lines if not contiguous.
        /// Calculates a reasonable default line height based off the active font size and arranges all the height
        /// so all text becomes visible within the containing zone container's bounds.
        /// This method handles the case of an empty zone container by pre-pending and appending an empty line.
        /// Other than that if empty lines are encountered in the middle of the stack the system
        /// searches for a line with the same line number, or the first line with a line number greater
        /// than the empty line, to verify if the RTE was assigned to a different zone contrainer (as opposed to being empty.)
        /// Finally, the ZoneContainer's lines are arranged and if WireMarking, the system handles the state accordingly.
        /// Finally, the System checks if the zone container has been manually resized
        /// </summary>
        /// <param name="zoneContainerEntity">Zone Container Entity with text to remove empty lines from, align lines and add additional lines if needed.</param>
        /// <returns>Zone Container Entity may be re-indexed if changes occurred. Function is recursive checking all RichTextEntities for blank entries and removing them.</returns>
        private static void OrderAndFillAndInitializeTextLinesVELMENIX(ZoneContainerEntity zoneContainerEntity)
        {
            // Unlike the LM5 and LM6 routines, no blank lines are inserted for gaps. The lines are
            // only de-duplicated, renumbered when needed and normalized.
            zoneContainerEntity.RemoveEmptyDuplicateLines();

            if (zoneContainerEntity.ContainsDuplicateLines())
            {
                zoneContainerEntity.RenumberLines();
            }

            foreach (var rte in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (rte.Parent == null || rte.PreserveOnEmptyText == false)
                {
                    rte.Parent = zoneContainerEntity;
                    rte.PreserveOnEmptyText = true;
                }
                // The rotation anchor point is reset on every line, which the other formats'
                // routines do not do.
                rte.SetRotationAnchorPoint(null);

                if (rte.VerticalTextAlignment != zoneContainerEntity.VerticalAlignment)
                {
                    rte.VerticalTextAlignment = zoneContainerEntity.VerticalAlignment;
                }
                // Metrics are measured unwrapped and used only to fill in a height of zero.
                var textMetrics = CommonTextHelper.CalculateTextMetrics(rte.Value, System.Windows.TextWrapping.NoWrap, null);
                rte.IsWrapText = true;
                // We Want to set the rich text to the size of the Zone Container it is ina  nd it will grow when text is wrapping
                // So, we are making the render size large enough to not wrap text. The SetRichTextWidthForZoneContainer (which is also called later to trigger different render methods)           
                rte.SetRichTextWidthForZoneContainer(null, false);
                // Width is at least the container's rotated width.
                rte.Width = Math.Max(rte.Width, zoneContainerEntity.GetRotatedBounds().Width);

                if (rte.Height == 0)
                {
                    rte.Height = textMetrics.Height.DotsToInches();
                }
            }

            // Runs after any renumbering, so it sees the final line numbers.
            zoneContainerEntity.AssignEntitiesToMatchLineNumbers();

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                CompatibilityZoneContainerExtensions.MoveEntitiesForBottomAndTopAlignment(zoneContainerEntity);
            }

            zoneContainerEntity.ArrangeTextItems();

            // Wiremarked containers restart wire marking. Otherwise, stacked lines are added or
            // removed only when the container does not implement a fixed line count, and a second
            // arrange follows only when that call reports true.
            if (zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StopWireMark();
                zoneContainerEntity.StartWireMark();
            }
            else if(!zoneContainerEntity.IsFixedLineCountImplemented && CompatibilityZoneContainerExtensions.CompatibilityAddRemoveLinesToStackedText(zoneContainerEntity))
            {
                zoneContainerEntity.ArrangeTextItems();
            }
        }

        /// <summary>
        /// One queued blank-line insertion: the LineNumber given to the new line, the anchor
        /// entity's ID, the Y where the new line goes, and whether it goes before the anchor or
        /// after it.
        /// </summary>
        private class InsertEntityMetadata
        {
            /// <summary>
            /// Becomes the new line's LineNumber. The LM6 routine also uses it to find the anchor
            /// line.
            /// </summary>
            public int LineNumber
            {
                get;
                set;
            }

            /// <summary>
            /// ID of the line that produced the entry; the LM5 routine finds its anchor by this
            /// value.
            /// </summary>
            public Guid MatchingEntityID
            {
                get;
                set;
            }

            /// <summary>
            /// Callers pass the running Y position here, and the insert loops use it as the new
            /// line's Y.
            /// </summary>
            public double LineHeightInInches
            {
                get;
                set;
            }

            /// <summary>
            /// True inserts at the anchor's index, ahead of it; false inserts right after the
            /// anchor.
            /// </summary>
            public bool ShouldPrePendEntry
            {
                get;
                set;
            }

            public InsertEntityMetadata(int lineNum, Guid matchingID, double lineHeight, bool shouldPrePend)
            {
                this.LineNumber = lineNum;
                this.MatchingEntityID = matchingID;
                this.LineHeightInInches = lineHeight;
                this.ShouldPrePendEntry = shouldPrePend;
            }
        }

        /// <summary>
        /// Rotates the rectangle built from the container's Position, Width and Height about its
        /// center by Rotation, and measures from the top of the resulting bounding box. Example: a
        /// 2 by 1 rectangle at 0,0 turned 90 degrees becomes a 1 by 2 box at 0.5,-0.5, so the gap
        /// is measured from Y -0.5.
        /// </summary>
        private static int CalculateNumberOfLinesToInsert(RichTextEntity richTextEntity, ZoneContainerEntity zce, double defaultLineHeight)
        {
            Rect boundsRect = new Rect(zce.Position.X, zce.Position.Y, zce.Width, zce.Height);
            var rotation = new RotateTransform(zce.Rotation, boundsRect.GetCenter().X, boundsRect.GetCenter().Y);

            Rect rotatedBounds = rotation.TransformBounds(boundsRect);
            return CalculateNumberOfLinesToInsert(richTextEntity, rotatedBounds.Y, defaultLineHeight);
        }

        private static int CalculateNumberOfLinesToInsert(
            RichTextEntity richTextEntity,
            double comparePosition,
            double defaultLineHeight)
        {
            // Distance in line heights, rounded to two decimals before flooring so that float
            // noise such as 2.996 counts as 3. Example: Y 0.75, compare 0.1 and height 0.2 give
            // 3.25, so 3 lines. The direction is ignored, so a line above the compare position
            // counts the same as one below it.
            double diff = Math.Round(Math.Abs(richTextEntity.Position.Y - comparePosition) / defaultLineHeight, 2);
            int linesToInsert = 0;

            // Parsing the floored value's text yields 0 whenever that text is not an integer in
            // int range, such as NaN or infinity from a zero line height, or a very large gap.
            int.TryParse(Math.Floor(diff).ToString(), out linesToInsert);

            return linesToInsert;
        }

        /// <summary>
        /// Absolute vertical distance between the line's top and the compare position, rounded to
        /// two decimals.
        /// </summary>
        private static double CalculateRemainingSpace(
            RichTextEntity richTextEntity,
            double comparePosition)
        {
            return Math.Round(Math.Abs(richTextEntity.Position.Y - comparePosition), 2);
        }

        /// <summary>
        /// Reads DEFAULT_FONT_SIZE from an all-users settings XML under the common application data
        /// folder and caches it. It returns 0 when the folder, the file or the node is missing or
        /// reading throws, and callers then use their own fallback. An unparsable node value is
        /// cached as 0.
        /// </summary>
        private static double GetLM5DefaultFontHeight()
        {
            if (lm5DefaultLineHeight.HasValue)
            {
                return lm5DefaultLineHeight.Value;
            }

            double lineHeight = 0;
            XmlDocument doc = new XmlDocument();
            // The settings folder path ends with a backslash so the file name can be appended
            // directly.
            string settingsFolder = userProgramDataPath + @"\Syranex\LabelMark\Settings\";
            string allUserSettings = "LabelMarkAllUsersSettings.xml";
            try
            {
                if (Directory.Exists(settingsFolder) && File.Exists(settingsFolder + allUserSettings))
                {
                    doc.Load(settingsFolder + allUserSettings);

                    // Only direct children of the root element are searched, and the first node
                    // with that name is used.
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        if (node.Name == "DEFAULT_FONT_SIZE")
                        {
                            // TryParse leaves lineHeight at 0 on failure, and that 0 is cached.
                            double.TryParse(node.InnerText, out lineHeight);
                            lm5DefaultLineHeight = lineHeight;
                            break;
                        }
                    }
                }
                
            }
            catch (Exception) 
            {
                // Any exception, such as malformed XML, is caught and written to the console. The
                // cache stays null, so the next call reads the file again.
                Console.WriteLine("Labelmark5 installation not found");
            }

            return lineHeight;
        }

        /// <summary>
        /// LM6 counterpart, reading DefaultFontSize from a separate settings file under the same
        /// folder root, with the same caching and zero-on-failure rules.
        /// </summary>
        private static double GetLM6DefaultFontHeight()
        {
            if (lm6DefaultLineHeight.HasValue)
            {
                return lm6DefaultLineHeight.Value;
            }

            // Attempt to get the Container Entity's default font size from the user's Settings XML LabelMark 6
            // If anything errors out the zone container entity will be initialized to the closest size Text will fit without overlapping
            // the maximum possible size.
            double lineHeight = 0;

            XmlDocument doc = new XmlDocument();
            string settingsFolder = userProgramDataPath + @"\Syranex\LabelMark6\Settings\";
            string allUserSettings = "LabelMark.SettingsModule.CommonApplicationSettings.xml";
            try
            {
                if (Directory.Exists(settingsFolder) && File.Exists(settingsFolder + allUserSettings))
                {
                    doc.Load(settingsFolder + allUserSettings);

                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        if (node.Name == "DefaultFontSize")
                        {
                            // An unparsable value is cached as 0, which callers replace with their
                            // fallback size.
                            double.TryParse(node.InnerText, out lineHeight);
                            lm6DefaultLineHeight = lineHeight;
                            break;
                        }
                    }
                }                
            }
            catch (Exception)
            {
                // Caught exceptions leave the cache null and return 0.
                Console.WriteLine("Labelmark6 installation not found");
            }

            return lineHeight;
        }
        /// <summary>
        /// Measures the height WPF's FormattedText reports for the text Wg in normal Arial at the
        /// given size times 4/3, using the current culture. The result is in WPF device-independent
        /// units, and both callers convert it with DotsToInches. The default of 10 applies only
        /// when no argument is passed.
        /// </summary>
        private static double GetLineHeight(double FontSizeToMeasure = 10)
        {
            //The Label printer paints text at 4/3 the default text size we are given in Label Mark.
            double currentSizeConvertedToLabelPrinterFontSize = FontSizeToMeasure * 1.3333333333333333;
            FormattedText formattedText = new FormattedText("Wg", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), currentSizeConvertedToLabelPrinterFontSize, Brushes.Black);
            return formattedText.Height;
        }

        /// <summary>
        /// Re-keys object-copied text and tidies containers for LM6. Region-level rich text that
        /// appears in more than one label content gets a fresh set key and the within-copy-width
        /// layout type, and container lines with the same ID are replaced by new entities carrying
        /// that key. Each container is then moved to its zone bounds, adjusted for rotation,
        /// stripped of repeated line numbers and given a placeholder line if it is left empty.
        /// </summary>
        private static void ReplaceLineModeObjectCopiesLM6(Design design)
        {
            List<RichTextEntity> additionalObjectsCopiedRichText = new List<RichTextEntity>();
            // Shared across regions, so each region stamps only the entries it has just added to
            // the list.
            int alreadyInspectedCount = 0;
            // The default ObjectCopiedLayouType for LM6 is ToAllLabelsWithinCopyWidth.  But sometimes data for a rich text is missing from previous labels.
            // What then happens is the copied text prints the first label that is valid data in the parent label.  So if you have 7 labels with OC turned on in rowcopy2,
            // but you have no text on your first label, you get an OC starting at label 2 where you expect 0.
            foreach (var region in design.Regions)
            {
                // Non-container rich text shown in more than one label content and not produced by
                // wire marking; Distinct drops repeated references.
                additionalObjectsCopiedRichText.AddRange(region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(x => x.Contents.Count() > 1 && x.IsWiremarkGenerated() == false).Distinct());

                while (alreadyInspectedCount < additionalObjectsCopiedRichText.Count())
                {
                    // Each object-copied entity gets its own new GUID as set key.
                    additionalObjectsCopiedRichText[alreadyInspectedCount].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    additionalObjectsCopiedRichText[alreadyInspectedCount].SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabelsWithinCopyWidth.ToString());

                    alreadyInspectedCount++;
                }

                foreach (var labelContent in region.LabelContents)
                {
                    List<ZoneContainerEntity> zcEntityList = new List<ZoneContainerEntity>();
                    List<RichTextEntity> additionalRT = new List<RichTextEntity>();
                    ZoneContainerEntity zce = null;
                    RichTextEntity rt = null;

                    // Splits the content's entities into containers and loose rich text.
                    foreach (EntityBase entity in labelContent.LabelEntities)
                    {
                        zce = entity as ZoneContainerEntity;
                        rt = entity as RichTextEntity;

                        if (zce != null)
                        {
                            zcEntityList.Add(zce);
                        }
                        else if (rt != null)
                        {
                            additionalRT.Add(rt);
                        }
                    }

                    foreach (ZoneContainerEntity zoneContainer in zcEntityList)
                    {
                        if (additionalObjectsCopiedRichText.Any())
                        {
                            // Indexes are walked so that a matched line can be replaced in place
                            // at the same position.
                            for (int i = 0; i < zoneContainer.LabelEntities.Count(); i++)
                            {
                                RichTextEntity rte = zoneContainer.LabelEntities[i] as RichTextEntity;
                                if (rte != null)
                                {
                                    // A line is matched by ID against the stamped entities. The
                                    // replacement takes the set key of the match and the
                                    // within-copy-width layout type, CopyFields is applied from
                                    // the old line to it, and it is put at the same index.
                                    RichTextEntity matchingParentRte = additionalObjectsCopiedRichText.FirstOrDefault(x => x.ID == rte.ID);
                                    if (matchingParentRte != null)
                                    {
                                        RichTextEntity newObjectCopiedText = new RichTextEntity();
                                        newObjectCopiedText.SetProperty("ObjectCopiedSetIdKey", matchingParentRte.GetStringProperty("ObjectCopiedSetIdKey"));
                                        newObjectCopiedText.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabelsWithinCopyWidth.ToString());

                                        rte.CopyFields(newObjectCopiedText, true);
                                        newObjectCopiedText.Parent = zoneContainer;
                                        zoneContainer.LabelEntities[i] = newObjectCopiedText;
                                    }
                                }
                            }
                        }
                        // Positioned at the zone's top-left after the replacements and before the
                        // rotation adjustment.
                        zoneContainer.Position = new System.Windows.Point(zoneContainer.ZoneBounds.X, zoneContainer.ZoneBounds.Y);

                        zoneContainer.AdjustEntitiesBasedOnRotation();
                        HashSet<int> hash = new HashSet<int>();
                        var copies = zoneContainer.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();

                        for (int i = 0; i < copies.Count(); i++)
                        {
                            RichTextEntity duplicateRte = copies.ElementAt(i) as RichTextEntity;
                            zoneContainer.LabelEntities.Remove(duplicateRte);
                        }

                        // Runs after duplicates are removed, so each LineNumber appears once.
                        zoneContainer.AssignEntitiesToMatchLineNumbers();

                        // A container left empty gets a placeholder line at its position;
                        // otherwise every line is marked PreserveOnEmptyText.
                        if (zoneContainer.LabelEntities.Count() == 0)
                        {
                            RichTextEntity nullRte = new RichTextEntity();
                            nullRte.PreserveOnEmptyText = true;

                            nullRte.Position = new System.Windows.Point(zoneContainer.Position.X, zoneContainer.Position.Y);
                            nullRte.Parent = zoneContainer;
                            zoneContainer.LabelEntities.Add(nullRte);
                        }
                        else
                        {
                            foreach(RichTextEntity rte in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                            {
                                rte.PreserveOnEmptyText = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// VELMENIX counterpart of ReplaceLineModeObjectCopiesLM6 with two differences. When the
        /// part has exactly one Normal zone, every container's ZoneId is set to that zone. The
        /// layout type comes from each entity's CopyToAllLabels flag through
        /// SetObjectCopiedLayoutType.
        /// </summary>
        private static void ReplaceLineModeObjectCopiesVELMENIX(Design design, LabelPartInfo part)
        {
            List<RichTextEntity> additionalObjectsCopiedRichText = new List<RichTextEntity>();

            // A null part yields no zones, since the callers' parameter
            // defaults to null.
            var zoneInfo = part?.Zones.Where(x => x.ZoneType == ZoneType.Normal) ?? Enumerable.Empty<LabelZoneInfo>();

            // Exactly one Normal zone triggers the ZoneId rewrite below; zero or several leave
            // ZoneIds as loaded.
            bool onlyOneNormalZoneInLabel = zoneInfo.Count() == 1;

            // Shared across regions, so each region stamps only its newly added entries.
            int alreadyInspectedCount = 0;
            // The default ObjectCopiedLayouType for LM6 is ToAllLabelsWithinCopyWidth.  But sometimes data for a rich text is missing from previous labels.
            // What then happens is the copied text prints the first label that is valid data in the parent label.  So if you have 7 labels with OC turned on in rowcopy2,
            // but you have no text on your first label, you get an OC starting at label 2 where you expect 0.
            foreach (var region in design.Regions)
            {
                // Non-container rich text in more than one label content and not produced by wire
                // marking, with repeated references removed.
                additionalObjectsCopiedRichText.AddRange(region.LabelEntities.GetNonContainerEntities().OfType<RichTextEntity>().Where(x => x.Contents.Count() > 1 && x.IsWiremarkGenerated() == false).Distinct());

                while (alreadyInspectedCount < additionalObjectsCopiedRichText.Count())
                {
                    additionalObjectsCopiedRichText[alreadyInspectedCount].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    // The layout type is taken from the entity's own CopyToAllLabels flag, which
                    // is then removed.
                    SetObjectCopiedLayoutType(additionalObjectsCopiedRichText[alreadyInspectedCount]);

                    alreadyInspectedCount++;
                }

                foreach (var labelContent in region.LabelContents)
                {
                    List<ZoneContainerEntity> zcEntityList = new List<ZoneContainerEntity>();
                    List<RichTextEntity> additionalRT = new List<RichTextEntity>();
                    ZoneContainerEntity zce = null;
                    RichTextEntity rt = null;

                    foreach (EntityBase entity in labelContent.LabelEntities)
                    {
                        zce = entity as ZoneContainerEntity;
                        rt = entity as RichTextEntity;

                        if (zce != null)
                        {
                            zcEntityList.Add(zce);
                            // In a label with one Normal zone, each container whose ZoneId differs
                            // is pointed at that zone.
                            if(onlyOneNormalZoneInLabel && zce.ZoneId != zoneInfo.First().Id)
                            {
                                zce.ZoneId = zoneInfo.First().Id;
                            }
                        }
                        else if (rt != null)
                        {
                            additionalRT.Add(rt);
                        }
                    }

                    foreach (ZoneContainerEntity zoneContainer in zcEntityList)
                    {
                        if (additionalObjectsCopiedRichText.Any())
                        {
                            for (int i = 0; i < zoneContainer.LabelEntities.Count(); i++)
                            {
                                RichTextEntity rte = zoneContainer.LabelEntities[i] as RichTextEntity;
                                if (rte != null)
                                {
                                    RichTextEntity matchingParentRte = additionalObjectsCopiedRichText.FirstOrDefault(x => x.ID == rte.ID);
                                    if (matchingParentRte != null)
                                    {
                                        RichTextEntity newObjectCopiedText = new RichTextEntity();
                                        newObjectCopiedText.SetProperty("ObjectCopiedSetIdKey", matchingParentRte.GetStringProperty("ObjectCopiedSetIdKey"));
                                        // The replacement copies the layout type stamped on the
                                        // matching entity rather than a fixed value.
                                        newObjectCopiedText.SetProperty("ObjectCopyLayoutType", matchingParentRte.GetStringProperty("ObjectCopyLayoutType"));


                                        rte.CopyFields(newObjectCopiedText, true);
                                        newObjectCopiedText.Parent = zoneContainer;
                                        zoneContainer.LabelEntities[i] = newObjectCopiedText;
                                    }
                                }
                            }
                        }
                        // Positioned at the zone's top-left before the rotation adjustment.
                        zoneContainer.Position = new System.Windows.Point(zoneContainer.ZoneBounds.X, zoneContainer.ZoneBounds.Y);

                        zoneContainer.AdjustEntitiesBasedOnRotation();
                        HashSet<int> hash = new HashSet<int>();
                        // Selects every entity whose LineNumber was already seen, evaluated before
                        // removal; each entity is cast to RichTextEntity.
                        var copies = zoneContainer.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();
                        {
                            for (int i = 0; i < copies.Count(); i++)
                            {
                                RichTextEntity duplicateRte = copies.ElementAt(i) as RichTextEntity;
                                zoneContainer.LabelEntities.Remove(duplicateRte);
                            }
                        }

                        zoneContainer.AssignEntitiesToMatchLineNumbers();

                        // An empty container gets a placeholder line; otherwise all lines are
                        // marked PreserveOnEmptyText.
                        if (zoneContainer.LabelEntities.Count() == 0)
                        {
                            RichTextEntity nullRte = new RichTextEntity();
                            nullRte.PreserveOnEmptyText = true;

                            nullRte.Position = new System.Windows.Point(zoneContainer.Position.X, zoneContainer.Position.Y);
                            nullRte.Parent = zoneContainer;
                            zoneContainer.LabelEntities.Add(nullRte);
                        }
                        else
                        {
                            foreach (RichTextEntity rte in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                            {
                                rte.PreserveOnEmptyText = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets ToAllLabels when the entity has a true CopyToAllLabels flag, and
        /// ToAllLabelsWithinCopyWidth otherwise. The flag is removed afterwards in both cases.
        /// </summary>
        private static void SetObjectCopiedLayoutType(EntityWithDynamicProperties entityWithDynamicProperty)
        {
            if (entityWithDynamicProperty.ContainsBooleanPropertyKey("CopyToAllLabels") && entityWithDynamicProperty.GetBoolProperty("CopyToAllLabels"))
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabels.ToString());
            }
            else
            {
                entityWithDynamicProperty.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabelsWithinCopyWidth.ToString());
            }
            entityWithDynamicProperty.RemoveBoolProperty("CopyToAllLabels");
        }

        /// <summary>
        /// LM5 pre-pass. It clones object-copied rich text with a start label, step and set key,
        /// and replaces container lines that have matching IDs. It removes empty containers where a
        /// zone is duplicated within a content, and moves loose rich text that overlaps a zone into
        /// that container. The clones are returned through the out list.
        /// </summary>
        private static void ReAssociatedEntitiesWithZoneContainerEntities(Design design, out List<RichTextEntity> clonedObjectCopiedObjectsWithIdenticalIDs)
        {
            clonedObjectCopiedObjectsWithIdenticalIDs = new List<RichTextEntity>();
            // Shared across regions, so each region processes only the entries it just added.
            int alreadyInspectedCount = 0;

            foreach (var region in design.Regions)
            {
                // Unlike the LM6 and VELMENIX passes, the region's entities are taken directly,
                // without GetNonContainerEntities or Distinct.
                clonedObjectCopiedObjectsWithIdenticalIDs.AddRange(region.LabelEntities.OfType<RichTextEntity>().Where(x => x.Contents.Count() > 1 && !x.IsWiremarkGenerated()));
                while (alreadyInspectedCount < clonedObjectCopiedObjectsWithIdenticalIDs.Count())
                {
                    var idAsGuid = clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].ID;
                    // The start label is the lowest label number among the entity's contents, and
                    // the step is the distance to the second lowest. Example: contents at labels
                    // 2, 5 and 8 give start 2 and step 3.
                    var parentOCCount = clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].Contents.Min(x => x.LabelNumber);
                    int springOCCount = -1;

                    if (clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].Contents.Count() > 1)
                    {
                        springOCCount = clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].Contents.OrderBy(labelContent => labelContent.LabelNumber).Select(labelContent => labelContent.LabelNumber).ElementAt(1);
                    }
                    else
                    {
                        springOCCount = parentOCCount + 1;
                    }
                    // The list entry is replaced by a clone that receives the properties. The
                    // clone's ID is then set back to the original's, so container lines can still
                    // be matched by ID.
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount] = (RichTextEntity)clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].Clone();
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].SetProperty(Constants.OBJECT_COPY_STARTING_LABEL_NUMBER_TEMP, parentOCCount);
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].SetProperty("ObjectCopyStepNumber", springOCCount - parentOCCount);
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].SetProperty("ObjectCopiedSetIdKey", Guid.NewGuid().ToString());
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabelsWithinCopyWidth.ToString());
                    clonedObjectCopiedObjectsWithIdenticalIDs[alreadyInspectedCount].ID = idAsGuid;
                    alreadyInspectedCount++;
                }

                foreach (var labelContent in region.LabelContents)
                {
                    List<ZoneContainerEntity> zcEntityList = new List<ZoneContainerEntity>();
                    List<RichTextEntity> additionalRT = new List<RichTextEntity>();
                    List<RichTextEntity> addedRichTextEntities = new List<RichTextEntity>();
                    ZoneContainerEntity zce = null;
                    RichTextEntity rt = null;
                    var zoneEntities = new List<ZoneContainerEntity>();
                    foreach (EntityBase entity in labelContent.LabelEntities)
                    {
                        zce = entity as ZoneContainerEntity;
                        rt = entity as RichTextEntity;

                        if (zce != null)
                        {
                            zcEntityList.Add(zce);
                        }
                        else if (rt != null)
                        {
                            additionalRT.Add(rt);
                        }
                    }

                    // Only when some zone appears in more than one container of this content is
                    // every container in it without non-empty text removed, both from the region
                    // and from this pass.
                    if (zcEntityList.GroupBy(x => x.ZoneId).Where(y => y.Count() > 1).Any())
                    {
                        var nonEmptyZoneContainers = zcEntityList.Where(x => x.LabelEntities.OfType<RichTextEntity>().Where(y => !string.IsNullOrEmpty(y.Value.Text)).Any());
                        zoneEntities = zcEntityList.Where(x => !nonEmptyZoneContainers.Any(y => y.ID == x.ID)).ToList();
                        region.RemoveLabelEntites(zoneEntities, true);
                    }

                    foreach (var zoneEntity in zoneEntities)
                    {
                        zcEntityList.Remove(zoneEntity);
                    }

                    foreach (ZoneContainerEntity zoneContainer in zcEntityList)
                    {
                        if (clonedObjectCopiedObjectsWithIdenticalIDs.Any())
                        {
                            for (int i = 0; i < zoneContainer.LabelEntities.Count(); i++)
                            {
                                RichTextEntity rte = zoneContainer.LabelEntities[i] as RichTextEntity;
                                if (rte != null)
                                {
                                    // Container lines are matched by ID against the clones.
                                    RichTextEntity matchingParentRte = clonedObjectCopiedObjectsWithIdenticalIDs.FirstOrDefault(x => x.ID == rte.ID);
                                    if (matchingParentRte != null)
                                    {
                                        RichTextEntity newObjectCopiedText = new RichTextEntity();
                                        // Besides the set key and layout type, the replacement
                                        // carries the step number from the clone.
                                        newObjectCopiedText.SetProperty("ObjectCopyStepNumber", matchingParentRte.GetIntProperty("ObjectCopyStepNumber"));
                                        newObjectCopiedText.SetProperty("ObjectCopiedSetIdKey", matchingParentRte.GetStringProperty("ObjectCopiedSetIdKey"));
                                        newObjectCopiedText.SetProperty("ObjectCopyLayoutType", ObjectCopyLayoutType.ToAllLabelsWithinCopyWidth.ToString());


                                        rte.CopyFields(newObjectCopiedText, true);
                                        newObjectCopiedText.Parent = zoneContainer;
                                        zoneContainer.LabelEntities[i] = newObjectCopiedText;
                                    }
                                }
                            }
                        }

                        // Set the Zone Container Container to the Zone boundaries if possible. If the object is rotated the bounds of the rotated item needs to be used.
                        zoneContainer.Position = new System.Windows.Point(zoneContainer.ZoneBounds.X, zoneContainer.ZoneBounds.Y);
                        // Adjusted for rotation after being moved to the zone's top-left, before
                        // loose text is tested against the zone.
                        zoneContainer.AdjustEntitiesBasedOnRotation();

                        // After Setting The zone container's bounds, move any text contained within the zone container into the zone container
                        // When method exits the kept rich text entities for that Zone Container should be positioned within the Zone Container Bounds
                        // Remove Them From the current label content and add them to the zone container.

                        foreach (RichTextEntity richTextEntity in additionalRT.OrderBy(y => y.Position.Y))
                        {
                            var existingMatchingRTE = zoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.LineNumber == richTextEntity.LineNumber);

                            // A blank loose line is dropped when the container already has its
                            // LineNumber.
                            if (existingMatchingRTE != null && String.IsNullOrWhiteSpace(richTextEntity.Value.Text))
                            {
                                region.RemoveLabelEntity(richTextEntity);
                                continue;
                            }

                            if (zoneContainer.ZoneBounds.IntersectsWith(richTextEntity.GetBounds()))
                            {
                                if (existingMatchingRTE != null)
                                {
                                    // The container's own line of that number is dropped only when
                                    // it is blank or has the same text as the loose line;
                                    // otherwise both are kept.
                                    if (String.IsNullOrWhiteSpace(existingMatchingRTE.Value.Text) || String.Compare(existingMatchingRTE.Value.Text, richTextEntity.Value.Text) == 0)
                                    {
                                        zoneContainer.RemoveLabelEntity(existingMatchingRTE);
                                    }
                                }
                                
                                region.RemoveLabelEntity(richTextEntity);

                                richTextEntity.Parent = zoneContainer;

                                // Inserted before the first container line lying lower on the
                                // label, keeping the lines ordered by Y; with none lower, it is
                                // appended. Example: with lines at Y 0.2 and 0.6, a loose line at
                                // 0.4 goes between them.
                                RichTextEntity firstLargerLineEntity = zoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(x => x.Position.Y > richTextEntity.Position.Y);
                                if (firstLargerLineEntity != null)
                                {
                                    zoneContainer.LabelEntities.Insert(zoneContainer.LabelEntities.IndexOf(firstLargerLineEntity), richTextEntity);
                                    addedRichTextEntities.Add(richTextEntity);
                                }
                                else
                                {
                                    zoneContainer.LabelEntities.Add(richTextEntity);
                                    addedRichTextEntities.Add(richTextEntity);
                                }
                            }
                        }

                        // An empty container gets a placeholder line; otherwise all lines are
                        // marked PreserveOnEmptyText.
                        if(zoneContainer.LabelEntities.Count() == 0)
                        {
                            RichTextEntity nullRte = new RichTextEntity();
                            nullRte.PreserveOnEmptyText = true;

                            nullRte.Position = new System.Windows.Point(zoneContainer.Position.X, zoneContainer.Position.Y);
                            nullRte.Parent = zoneContainer;
                            zoneContainer.LabelEntities.Add(nullRte);
                        }
                        else
                        {
                            foreach (RichTextEntity rte in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                            {
                                rte.PreserveOnEmptyText = true;
                            }
                        }
                    }

                    // Loose lines that no container took are removed from the region.
                    foreach (RichTextEntity richTextEntity in additionalRT.Where(x => !addedRichTextEntities.Contains(x)))
                    {
                        region.RemoveLabelEntity(richTextEntity);
                    }
                }
            }
        }

        /// <summary>
        /// For each printable zone of the part, moves the first container in the list with that
        /// ZoneId to the zone's top-left. Other containers with the same ZoneId keep their
        /// positions, and a null part leaves all positions unchanged.
        /// </summary>
        private static void SetZoneContainerPosition(List<ZoneContainerEntity> zoneContainerList, LabelPartInfo part)
        {
            if (part == null)
            {
                return;
            }
            foreach (var zoneInfo in part.GetPrintableZoneBoundsInInchesForLabelContent().ToList())
            {
                ZoneContainerEntity container = zoneContainerList.Where(z => z.ZoneId == zoneInfo.ZoneID).FirstOrDefault();
                if (container != null)
                {
                    container.Position = zoneInfo.Bounds.TopLeft;
                }
            }
        }
    }
}
