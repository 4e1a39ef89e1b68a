/*
 * Fits the lines of a stacked-text zone container to its rotated height. It adds blank cloned
 * lines while they fit and drops lines that overflow, then renumbers, re-links mirrored entities
 * and, for wiremarked containers, sets the lock line and restarts the wiremark. The entry method
 * picks a routine by vertical alignment. The centered routine first trims blank lines outside the
 * used range, cuts lines from the end and then adds copies in pairs. The top/bottom routine adds
 * copies below the last line or above the first. CloneTextLine supplies every blank copy.
 * MoveEntitiesForBottomAndTopAlignment is a separate pass that reorders existing lines so used
 * text sits at the top or bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace TORVOVO.Compatibility
{
    internal static class CompatibilityZoneContainerExtensions
    {
        /// <summary>
        /// Returns true when lines were added or removed. A wiremarked container is left alone
        /// unless the call comes from a rotation. useAllLines only matters for centered containers,
        /// and alwaysHaveLinesTopToBottom only for top or bottom ones.
        /// </summary>
        internal static bool CompatibilityAddRemoveLinesToStackedText(this ZoneContainerEntity zoneContainerEntity, bool useAllLines = false, bool addOrRemoveLinesDueToRotation = false, bool alwaysHaveLinesTopToBottom = false)
        {
            if (zoneContainerEntity.IsWiremarked && !addOrRemoveLinesDueToRotation)
            {
                return false;
            }

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                return AddRemoveLinesToStackedTextVerticallyAlignedCentered(zoneContainerEntity, useAllLines);

            return AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(zoneContainerEntity, alwaysHaveLinesTopToBottom);
        }

        /// <summary>
        /// Builds an empty line from an existing one. The copy belongs to this container, wraps
        /// text, can't resize, has its hint cleared if it was a placeholder or pick list, loses its
        /// dynamic properties and text, and spans the container's rotated width. Its position and
        /// height are whatever Clone returned, so callers shift it themselves.
        /// </summary>
        public static RichTextEntity CloneTextLine(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            if (richTextEntity == null)
            {
                throw new ArgumentNullException("richTextEntity");
            }

            var cloned = (RichTextEntity)richTextEntity.Clone();
            cloned.Parent = zoneContainerEntity;
            cloned.ParentRegion = zoneContainerEntity.ParentRegion;
            cloned.IsWrapText = true;
            cloned.CanResize = false;

            if (cloned.IsPlaceholderOrHasPickList())
            {
                cloned.HintText = new RichTextDocument();
            }

            cloned.RemoveAllProperties();


            cloned.Value.Text = string.Empty;
            cloned.Width = zoneContainerEntity.RotatedBoundsInInches().Width;

            // A wiremarked container keeps the data scheme on its new lines; other containers
            // clear it.
            if (!zoneContainerEntity.IsWiremarked)
                cloned.DataSchemeId = Guid.Empty;

            cloned.RenderedWidthInLinemode = zoneContainerEntity.RotatedBoundsInInches().Width;
            return cloned;
        }



        /// <summary>
        /// The number of lines to add is computed once, before any are added. Each new line is
        /// shifted one line height from the line it was cloned from: downward for top alignment or
        /// forced top-to-bottom order, and upward from the first line for bottom alignment.
        /// </summary>
        private static bool AddRemoveLinesToStackedTextVerticallyAlignedTopBottom(ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
                throw new ArgumentException("This method should not be called for vertical centering.");

            var madeEdit = false;

            var linesToRemove = new List<RichTextEntity>();

            var numberOfLinesToAdd = GetNumberOfLinesToAdd(zoneContainerEntity);

            for (var i = 0; i < numberOfLinesToAdd; i++)
            {
                // The default case clones the last line. The bottom-aligned branch replaces this
                // with a clone of the first line.
                var linesToAdd = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.Last());

                //If it is aligned to the bottom we need to move the cloned line above the existing line
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom && !alwaysHaveLinesTopToBottom)
                {
                    linesToAdd = zoneContainerEntity.CloneTextLine((RichTextEntity)zoneContainerEntity.LabelEntities.First());
                    linesToAdd.Position = new Point(linesToAdd.Position.X, linesToAdd.Position.Y -
                                                                           linesToAdd.Height);
                }
                else
                {
                    linesToAdd.Position = new Point(linesToAdd.Position.X, linesToAdd.Position.Y +
                                                                            linesToAdd.Height);
                }

                linesToAdd.RemoveBoolProperty("HAS_PICKLIST");
                linesToAdd.RemoveBoolProperty(DynamicPropertyConstants.Placeholder);
                linesToAdd.RemoveStringProperty("TEMPLATE_PROMPT");


                if (!zoneContainerEntity.IsWiremarked)
                    linesToAdd.DataSchemeId = Guid.Empty;
                linesToAdd.Value.Text = string.Empty;
                // New lines start empty, so PreserveOnEmptyText marks them to be kept rather than
                // discarded as empty.
                linesToAdd.PreserveOnEmptyText = true;

                // Here the top case continues numbering after the cloned line and the bottom case
                // gets LineNumber 0, marking it as the first line. RenumberLines further down
                // reassigns all numbers after the edits.
                if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top | alwaysHaveLinesTopToBottom)
                {
                    linesToAdd.LineNumber++;
                    zoneContainerEntity.AddLabelEntity(linesToAdd);
                }
                else
                {
                    linesToAdd.LineNumber = 0;
                    zoneContainerEntity.AddLabelEntity(linesToAdd);
                }

                madeEdit = true;
            }

            //Now remove all blank entries that do not fit
            if (zoneContainerEntity.IsWiremarked)
            {
                // Wiremarked containers drop every line past the height, even one with text. Other
                // containers drop only blank lines.
                linesToRemove = GetLinesToRemoveForWiremark(zoneContainerEntity);
            }
            else
            {
                linesToRemove = GetLinesToRemove(zoneContainerEntity);
            }

            //Don't remove lines if there are preserved LineNumber lines
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom & alwaysHaveLinesTopToBottom)
            {
                linesToRemove.Clear();
            }

            // The flag counts removal candidates even when the guard below skips them.
            madeEdit = madeEdit || linesToRemove.Count() > 0;

            foreach (var lineToRemove in linesToRemove)
            {
                // Keeps at least one line: once a single line is left, the remaining candidates
                // are skipped.
                if (zoneContainerEntity.LabelEntities.Count > 1)
                {
                    zoneContainerEntity.LabelEntities.Remove(lineToRemove);

                    // Each mirror-linked counterpart is looked up by ID among the region's
                    // non-container entities and removed from its own zone container. An ID with
                    // no match is ignored.
                    if (lineToRemove.GetMirrorLinkedEntityIds().Any())
                    {
                        foreach (var textEntityGuid in lineToRemove.GetMirrorLinkedEntityIds())
                        {
                            var mirrorLink = lineToRemove.ParentRegion.LabelEntities.GetNonContainerEntities()
                                .FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                            mirrorLink?.ParentZoneContainer.RemoveLabelEntity(mirrorLink);
                        }
                    }
                }
            }

            // Renumbering runs once, after all additions and removals, so the interim LineNumber
            // values above only matter until this point.
            zoneContainerEntity.RenumberLines();

            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                // Re-establishes mirror links for every label content whose LabelNumber appears in
                // the Labels of this container's LabelContents entry, so the edited line set is
                // linked again.
                foreach (var lc in zoneContainerEntity.ParentRegion.LabelContents
                             .Where(lc => zoneContainerEntity.ParentRegion.LabelContents
                                 .FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(lc);
                }
            }

            if (zoneContainerEntity.IsWiremarked)
            {
                //We need to lock the WireMark now that all lines have been added
                var firstLine = (RichTextEntity)zoneContainerEntity.LabelEntities.FirstOrDefault(le =>
                    !((RichTextEntity)le).Value.IsEmpty);
                if (firstLine != null)
                    zoneContainerEntity.LineNumberOfLastOriginalText = firstLine.LineNumber;

                zoneContainerEntity.StartWireMark();
            }

            return madeEdit;
        }

        /// <summary>
        /// Adds up line heights in order. Once the running total passes the rotated height, each
        /// line whose Text is exactly empty becomes a candidate; lines with text are kept. For
        /// bottom alignment, lines with text are sorted first (false sorts before true, and OrderBy
        /// is stable), so blank lines are counted last. Example: height 1.0, four 0.3 lines [blank,
        /// text, blank, text] become text, text, blank, blank with totals 0.3, 0.6, 0.9, 1.2, so
        /// only the last blank line is removed.
        /// </summary>
        private static List<RichTextEntity> GetLinesToRemove(ZoneContainerEntity zoneContainerEntity)
        {
            var rotatedBoundsInInches = zoneContainerEntity.RotatedBoundsInInches();

            double currentHeight = 0;
            double targetHeight = rotatedBoundsInInches.Height;
            var linesToRemove = new List<RichTextEntity>();

            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                foreach (var le in zoneContainerEntity.LabelEntities.OrderBy(e => string.IsNullOrEmpty((e as RichTextEntity).Value.Text)).Cast<RichTextEntity>())
                {
                    currentHeight += le.Height;
                    if (currentHeight > targetHeight && le.Value.Text == string.Empty)
                    {
                        linesToRemove.Add(le);
                    }
                }
            }
            else
            {
                foreach (RichTextEntity le in zoneContainerEntity.LabelEntities)
                {
                    currentHeight += le.Height;
                    if (currentHeight > targetHeight && le.Value.Text == string.Empty)
                    {
                        linesToRemove.Add(le);
                    }
                }
            }

            return linesToRemove;
        }

        /// <summary>
        /// Every line whose cumulative height passes the rotated height is returned, in collection
        /// order and regardless of text. Example: height 1.0 and four 0.3 lines give totals 0.3,
        /// 0.6, 0.9, 1.2, so only the fourth line is returned.
        /// </summary>
        private static List<RichTextEntity> GetLinesToRemoveForWiremark(ZoneContainerEntity zoneContainerEntity)
        {
            double currentHeight = 0;
            double targetHeight = zoneContainerEntity.RotatedBoundsInInches().Height;
            var linesToRemove = new List<RichTextEntity>();

            foreach (RichTextEntity le in zoneContainerEntity.LabelEntities)
            {
                currentHeight += le.Height;
                if (currentHeight > targetHeight)
                {
                    linesToRemove.Add(le);
                }
            }

            return linesToRemove;
        }

        /// <summary>
        /// Returns floor((rotated height − total line bounds) / last line height), which needs at
        /// least one line. Example: 1.0 − 0.6 = 0.4, and 0.4 / 0.15 = 2.67, which gives 2. When the
        /// lines already overflow, the result is negative and the caller's loop doesn't run.
        /// </summary>
        private static int GetNumberOfLinesToAdd(ZoneContainerEntity zoneContainerEntity)
        {
            var rotatedBoundsInInches = zoneContainerEntity.RotatedBoundsInInches();

            var totalBounds = zoneContainerEntity.GetTotalLineBounds();

            var lastLine = zoneContainerEntity.LabelEntities.Last();

            var heightLeft = rotatedBoundsInInches.Height - totalBounds;

            return (int)Math.Floor(heightLeft / lastLine.Height);
        }

        private static bool AddRemoveLinesToStackedTextVerticallyAlignedCentered(ZoneContainerEntity zoneContainerEntity, bool useAllLines)
        {
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top ||
                zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
                throw new ArgumentException("This method should not be called for vertical top/bottom.");

            // A result of -1 means no line is in use. All lines are then kept, and the blank-line
            // trim is skipped.
            if (zoneContainerEntity.GetLastUsedLineNumber() == -1) useAllLines = true;

            var madeEdit = false;

            if (!useAllLines)
            {
                madeEdit = zoneContainerEntity.DeleteBlankLinesForVerticalCenterAlignment();
            }

            var rotatedBoundsInInches = zoneContainerEntity.RotatedBoundsInInches();

            var totalBounds = zoneContainerEntity.GetTotalLineBounds();
            var targetBounds = rotatedBoundsInInches.Height;

            //Remove all lines that don't fit
            for (var i = zoneContainerEntity.LabelEntities.Count - 1; i > 0 && totalBounds > targetBounds; i--)
            {
                // Walks from the last index down to index 1, subtracting each removed height until
                // the total fits. Index 0 is never removed. Mirror counterparts here are searched
                // through GetAllEntities.
                var toRemove = zoneContainerEntity.LabelEntities[i];
                totalBounds -= toRemove.Height;
                zoneContainerEntity.RemoveLabelEntity(toRemove);

                if (toRemove.GetMirrorLinkedEntityIds().Any())
                {
                    foreach (var textEntityGuid in toRemove.GetMirrorLinkedEntityIds())
                    {
                        var mirrorLink = toRemove.ParentRegion.LabelEntities.GetAllEntities()
                            .FirstOrDefault(le => le.ID.Equals(textEntityGuid)) as RichTextEntity;
                        mirrorLink?.ParentZoneContainer.RemoveLabelEntity(mirrorLink);
                    }
                }

                madeEdit = true;
            }

            {
                // The last line is captured once, so every copy clones it and uses its height.
                var lastLine = (RichTextEntity)zoneContainerEntity.LabelEntities.Last();
                var entityHeight = lastLine.Height;

                // Lines are added in pairs, one above and one below, as long as two more line
                // heights fit. Example: target 1.0, total 0.4, height 0.2: 0.4 + 0.4 = 0.8 fits,
                // so a pair is added and the total becomes 0.8; then 0.8 + 0.4 = 1.2 overflows, so
                // the loop stops.
                while (totalBounds < targetBounds)
                {
                    //If adding the cloned line will overflow we should stop adding.
                    if (totalBounds + (entityHeight * 2) > targetBounds)
                    {
                        break;
                    }

                    var scheme = zoneContainerEntity.ParentRegion.OwnerDesign.GetDataScheme((zoneContainerEntity.LabelEntities.First() as RichTextEntity).DataSchemeId);

                    var linesToAdd = zoneContainerEntity.CloneTextLine(lastLine);

                    // LineNumber 0 marks this copy as the line above. It is added only when the
                    // first line has no data scheme or its scheme has fewer than two columns.
                    linesToAdd.LineNumber = 0;

                    if (scheme == null || (scheme != null && scheme.Columns.Count() < 2))
                    {
                        zoneContainerEntity.AddLabelEntity(linesToAdd);
                    }


                    linesToAdd = zoneContainerEntity.CloneTextLine(lastLine);

                    // The second copy of each pair always goes to the end.
                    zoneContainerEntity.AppendEntityToEnd(linesToAdd);

                    totalBounds += (entityHeight * 2);

                    madeEdit = true;
                }
            }

            // Finishes the same way as the top/bottom routine: renumbering, mirror re-linking and
            // the wiremark lock.
            zoneContainerEntity.RenumberLines();

            if (zoneContainerEntity.ParentRegion != null && zoneContainerEntity.ParentRegion.HasMirrorLinkedEntities)
            {
                foreach (var lc in zoneContainerEntity.ParentRegion.LabelContents
                             .Where(lc => zoneContainerEntity.ParentRegion.LabelContents
                                 .FindLabelEntity(zoneContainerEntity).Labels.Contains(lc.LabelNumber)))
                {
                    zoneContainerEntity.ParentRegion.EnsureEntitiesAreMirrorLinked(lc);
                }
            }

            if (zoneContainerEntity.IsWiremarked)
            {
                //We need to lock the WireMark now that all lines have been added
                var firstLine = (RichTextEntity)zoneContainerEntity.LabelEntities.FirstOrDefault(le =>
                    !((RichTextEntity)le).Value.IsEmpty);
                if (firstLine != null)
                    zoneContainerEntity.LineNumberOfLastOriginalText = firstLine.LineNumber;

                zoneContainerEntity.StartWireMark();
            }

            return madeEdit;
        }

        private static bool DeleteBlankLinesForVerticalCenterAlignment(this ZoneContainerEntity zoneContainerEntity, int? lineNumberToTreatAsNotEmpty = null)
        {
            if (zoneContainerEntity.VerticalAlignment != VerticalAlignment.Center)
                return false;

            var edit = false;

            int firstUsedLine = zoneContainerEntity.GetFirstUsedLine();
            int lastUsedLine = zoneContainerEntity.GetLastUsedLine();

            var linesToRemove = new List<RichTextEntity>();
            foreach (var le in zoneContainerEntity.LabelEntities.Cast<RichTextEntity>())
            {
                if (le.LineNumber < firstUsedLine || le.LineNumber > lastUsedLine)
                {
                    //Do not delete a blank line if it is a wiremark lock line.
                    if (!lineNumberToTreatAsNotEmpty.HasValue || lineNumberToTreatAsNotEmpty.Value != le.LineNumber)
                        linesToRemove.Add(le);
                }
            }

            foreach (var lineToRemove in linesToRemove)
            {
                edit = true;
                zoneContainerEntity.LabelEntities.Remove(lineToRemove);

            }

            zoneContainerEntity.RenumberLines();

            return edit;
        }

        internal static void MoveEntitiesForBottomAndTopAlignment(this ZoneContainerEntity zoneContainerEntity, bool alwaysHaveLinesTopToBottom = false)
        {
            int lastUsed = zoneContainerEntity.GetLastUsedLine();
            int firstUsed = zoneContainerEntity.GetFirstUsedLine();
            int last = zoneContainerEntity.LabelEntities.Count - 1;

            var collectionTemp = new EntityCollection();

            bool isEmpty = false;

            if (lastUsed == firstUsed && lastUsed == 0)
            {
                isEmpty = !((RichTextEntity)zoneContainerEntity.LabelEntities[0]).RichTextEntityIsUsedInLineMode();
            }

            //The entities must be ordered top-> bottom and the Y must be 0 to Height
            if (alwaysHaveLinesTopToBottom)
            {
                // The target order puts the used lines firstUsed to lastUsed first, in their
                // original order, because they are inserted at 0 from lastUsed down. The leading
                // lines follow them, and lines after lastUsed aren't listed, so they stay last.
                // Example: five lines with 2–3 used give temp [2,3,0,1], and the final order is
                // 2,3,0,1,4.
                for (int j = 0; j <= firstUsed - 1; j++)
                {
                    collectionTemp.Add(zoneContainerEntity.LabelEntities[j]);
                }

                for (int i = lastUsed; i >= firstUsed; i--)
                {
                    collectionTemp.Insert(0, zoneContainerEntity.LabelEntities[i]);
                }
            }
            else
            {
                switch (zoneContainerEntity.VerticalAlignment)
                {
                    case VerticalAlignment.Top:

                        for (int i = 0; i <= firstUsed - 1; i++)
                        {
                            collectionTemp.Add(zoneContainerEntity.LabelEntities[i]);
                        }
                        for (int i = lastUsed; i >= firstUsed; i--)
                        {
                            collectionTemp.Insert(0, zoneContainerEntity.LabelEntities[i]);
                        }


                        break;
                    case VerticalAlignment.Bottom:
                        if (!isEmpty)
                        {
                            // The lines after lastUsed are moved to the front in their original
                            // order, pushing used text to the bottom. Example: five lines with
                            // lastUsed 2 give [3,4,0,1,2]. If the container is empty, nothing
                            // moves.
                            for (int i = 0; i <= lastUsed; i++)
                            {
                                collectionTemp.Add(zoneContainerEntity.LabelEntities[i]);
                            }

                            for (int i = last; i > lastUsed; i--)
                            {
                                collectionTemp.Insert(0, zoneContainerEntity.LabelEntities[i]);
                            }
                        }

                        break;
                }
            }

            // Each entity is moved to its index in the temp list. Positions are filled in temp
            // order and every moved entity sits at or after its target, so earlier positions stay
            // intact. Center alignment has no case, leaves temp empty and only renumbers.
            foreach (var tempEntity in collectionTemp)
            {
                var index = collectionTemp.IndexOf(tempEntity);

                var actualEntityInstance = zoneContainerEntity.LabelEntities.FirstOrDefault(e => e.Equals(tempEntity));
                if (actualEntityInstance != null)
                {
                    var indexOfActualInstance = zoneContainerEntity.LabelEntities.IndexOf(actualEntityInstance);

                    zoneContainerEntity.LabelEntities.RemoveAt(indexOfActualInstance);
                    zoneContainerEntity.LabelEntities.Insert(index, actualEntityInstance);
                }
            }

            zoneContainerEntity.RenumberLines();
        }
    }
}
