/*
 * Extension methods that manage the stacked text lines of a ZoneContainerEntity. They add, remove,
 * renumber and vertically place the RichTextEntity lines in LabelEntities so they fit the
 * container's rotated bounds, and they keep a fixed line count when one is set. Most editing
 * methods end with RenumberLines and then ArrangeTextItems, because several lookups
 * (GetLastUsedLine, GetMaxHeight, the wiremark index math) treat a line's LineNumber as its index
 * in LabelEntities. Wiremark mode treats the first LineNumberOfLastOriginalText + 1 lines as
 * originals and appends whole copies of them below; StartWireMark builds the copies, and
 * StopWireMark blanks them and trims the zone again. Fit is measured by summing line heights
 * against the rotated bounds height, using the last line's height as the size of any line still to
 * be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Ink;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Properties;

namespace PrintEngine.UDF.Extensions
{
    /// <summary>
    /// Every method that walks LabelEntities with a RichTextEntity loop variable or cast expects
    /// only RichTextEntity lines there; any other entity type would throw on the cast.
    /// </summary>
    public static class ZoneContainerExtension
    {
        /// <summary>
        /// Stacks the lines top to bottom from a start Y chosen by VerticalAlignment, keeping each
        /// line's X. Top starts at the rotated bounds' Y, Center centers the summed line heights in
        /// the bounds, and Bottom ends them at the bounds' bottom. Example: bounds Y 0.5, height 2
        /// and lines totalling 1.2 give a start of 0.9 for Center and 1.3 for Bottom. Any other
        /// alignment leaves the start at 0. Each following line begins where the previous line's
        /// GetBounds height ends, so list order is the order on the zone.
        /// </summary>
        public static void ArrangeTextItems(this ZoneContainerEntity zoneContainerEntity)
        {
            var rotatedBounds = RotatedBoundsInInches(zoneContainerEntity);
            // Sum of every line's Height, used only to offset the Center and Bottom starts.
            var totalBounds = GetTotalLineBounds(zoneContainerEntity);
            var height = rotatedBounds.Height;

            var startingPos = 0D;


            // Advances in step with i, so it always indexes the line just placed.
            var lineStartingIndex = 0;

            switch (zoneContainerEntity.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    startingPos = rotatedBounds.Y;
                    break;
                case VerticalAlignment.Center:
                    startingPos = height / 2 - (totalBounds / 2) + rotatedBounds.Y;
                    break;
                case VerticalAlignment.Bottom:
                    startingPos = height - totalBounds + rotatedBounds.Y;
                    break;
            }

            for (var i = 0; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                zoneContainerEntity.LabelEntities[i].Position = new Point(zoneContainerEntity.LabelEntities[i].Position.X, startingPos);
                startingPos += zoneContainerEntity.LabelEntities[lineStartingIndex].GetBounds().Height;
                lineStartingIndex++;
            }
        }


        /// <summary>
        /// Sets each RichTextEntity line to the width of GetRotatedBounds; positions and heights
        /// are untouched.
        /// </summary>
        public static void UpdateAllLinesWidth(this ZoneContainerEntity zoneContainerEntity)
        {
            var rotatedBounds = zoneContainerEntity.GetRotatedBounds();

            foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                entity.Width = rotatedBounds.Width;
            }
        }


        /// <summary>
        /// Reports whether any line that is not wiremark-generated sticks out above the top or
        /// below the bottom of the container's rotated bounds. Edges within 0.0001 of each other
        /// count as touching, not overflowing. The loop stops at the first overflowing line.
        /// </summary>
        public static bool IsAnyLineOverflowed(this ZoneContainerEntity zoneContainerEntity)
        {
            var isAnyLineOverflowed = false;
            var parentBounds = zoneContainerEntity.GetRotatedBounds();

            foreach (RichTextEntity entity in zoneContainerEntity.LabelEntities)
            {
                // Wiremark copies are skipped; only the other lines decide overflow.
                if (entity.IsWiremarkGenerated()) continue;
                if (entity.Position.Y < parentBounds.Y && !AreFunctionallyEqual(entity.Position.Y, parentBounds.Y))
                {
                    isAnyLineOverflowed = true;
                    break;
                }

                // Example: with bounds Y 0 and height 2, a line at Y 1.8 with height 0.25 ends at
                // 2.05 and overflows; one ending at 2.00005 does not.
                if (entity.Position.Y + entity.Height > parentBounds.Y + parentBounds.Height && !AreFunctionallyEqual(entity.Position.Y + entity.Height, parentBounds.Y + parentBounds.Height))
                {
                    isAnyLineOverflowed = true;
                    break;
                }
            }

            return isAnyLineOverflowed;
        }

        /// <summary>
        /// Gives every line its list index as LineNumber, so LineNumber and position in
        /// LabelEntities match afterwards, which other methods here rely on. For a data-bound line
        /// that is not a wiremark copy, it also writes the line number into the first column format
        /// of that line's data scheme. With several columns it writes to the column whose index
        /// equals the line number, if one exists. With one column it writes to that column whatever
        /// the line number.
        /// </summary>
        public static void RenumberLines(this ZoneContainerEntity zoneContainerEntity)
        {
            var lineNumber = 0;

            foreach (var entity in zoneContainerEntity.LabelEntities)
            {
                var textEntity = (RichTextEntity)entity;

                textEntity.LineNumber = lineNumber;

                if (textEntity.IsDataBound && !textEntity.IsWiremarkGenerated())
                {
                    Design design = zoneContainerEntity.ParentRegion.OwnerDesign;
                    UdfDataScheme scheme = design.GetDataScheme(textEntity.DataSchemeId);

                    // A line whose scheme cannot be found still uses up its number, so later lines
                    // keep matching their indexes.
                    if(scheme == null)
                    {
                        lineNumber++;
                        continue;
                    }

                    List<DataSourceColumnMetadata> schemeData = scheme.Columns.ToList();

                    if (schemeData.Count > 1)
                    {
                        if (schemeData.ElementAtOrDefault(lineNumber) != null)
                            schemeData[lineNumber].ColumnFormats.FirstOrDefault().LineNumber = lineNumber;
                    }
                    else
                    {
                        // When several lines are bound to the same single-column scheme, the last
                        // of them renumbered leaves its number there.
                        schemeData.FirstOrDefault().ColumnFormats.FirstOrDefault().LineNumber = lineNumber;
                    }
                }

                lineNumber++;
            }
        }

        /// <remarks>
        /// This never changes LineNumberOfLastOriginalText: callers that pass
        /// doNotUpdateLineNumberOfLastOriginalText set it themselves afterwards.
        /// </remarks>
        public static List<EntityBase> EnforceFixedLineCount(this ZoneContainerEntity zoneContainerEntity, int fixedLineCountToEnforce, bool allowOverflow = false, bool removeBottomEmptyLines = false, bool onlyOverflowNonEmptyLines = false, bool doNotUpdateLineNumberOfLastOriginalText = false)
        {
            // Collects every line this call takes out so the caller can act on them; added lines
            // are not reported.
            var removedEntities = new List<EntityBase>();

            // For a fixed count, lines are added or removed toward it. With LINECOUNT_VARIES the
            // else branch can only trim empty lines at the bottom, and only when the zone had a
            // fixed count before this call or removeBottomEmptyLines is set.
            if (fixedLineCountToEnforce != ZoneContainerEntity.LINECOUNT_VARIES)
            {
                // When only non-empty lines may overflow, the difference is first measured as if
                // no overflow were allowed, so it is bounded by what fits in the height. The
                // removal below is then capped so that no used line is dropped.
                var newAllowOverflow = allowOverflow && !onlyOverflowNonEmptyLines;
                var lineDifference = GetNumberOfLinesToAddOrRemove(zoneContainerEntity, fixedLineCountToEnforce, newAllowOverflow);

                if (lineDifference < 0)
                {
                    if (allowOverflow && onlyOverflowNonEmptyLines)
                    {
                        //only allow drawing overflow up to last used line
                        var lastUsedLine = GetLastUsedLine(zoneContainerEntity);
                        var lineDifference_onlyUsedLines = (zoneContainerEntity.LabelEntities.Count - (lastUsedLine + 1)) * -1;
                        lineDifference = Math.Max(lineDifference, lineDifference_onlyUsedLines);
                    }


                    // Removes from the bottom but stops at one line, so the zone never becomes
                    // empty; the fit math and AddOneLine read the last line's height.
                    while (lineDifference < 0 && zoneContainerEntity.LabelEntities.Count > 1)
                    {
                        var lastitem = zoneContainerEntity.LabelEntities.ElementAt(zoneContainerEntity.LabelEntities.Count - 1);

                        if (lastitem != null)
                        {
                            removedEntities.Add(lastitem);
                            zoneContainerEntity.LabelEntities.Remove(lastitem);
                            lineDifference++;
                        }
                    }

                    // Renumbering before arranging keeps LineNumber equal to the index for the
                    // placement and for later lookups.
                    RenumberLines(zoneContainerEntity);
                    ArrangeTextItems(zoneContainerEntity);
                }
                else if (lineDifference > 0)
                {
                    // Adds one line at a time until the count is met or, without allowOverflow,
                    // until the next line would not fit; AddLines renumbers and arranges by
                    // itself.
                    AddLines(zoneContainerEntity, lineDifference, allowOverflow);
                }
            }
            else if (zoneContainerEntity.FixedLineCount != ZoneContainerEntity.LINECOUNT_VARIES || removeBottomEmptyLines)
            {
                // Trimming is skipped for wiremarked zones, whose lines below the originals belong
                // to the copies StartWireMark made.
                if (!zoneContainerEntity.IsWiremarked)
                {
                    var lastUsedLine = GetLastUsedLine(zoneContainerEntity);

                    // Compares list indexes with the LineNumber returned by GetLastUsedLine, which
                    // holds because lines are kept renumbered. If no line is used, GetLastUsedLine
                    // gives 0 and every line but the first is removed.
                    for (var i = zoneContainerEntity.LabelEntities.Count - 1; i > lastUsedLine; i--)
                    {
                        var lastitem = zoneContainerEntity.LabelEntities.ElementAtOrDefault(i);

                        if (lastitem != null)
                        {
                            zoneContainerEntity.LabelEntities.Remove(lastitem);
                            removedEntities.Add(lastitem);
                        }
                    }

                    RenumberLines(zoneContainerEntity);
                    ArrangeTextItems(zoneContainerEntity);
                }
            }
            // The requested count is stored even when no line changed, so a later call with
            // LINECOUNT_VARIES can tell that a fixed count was in force before.
            zoneContainerEntity.FixedLineCount = fixedLineCountToEnforce;

            return removedEntities;
        }

        /// <summary>
        /// Enforces the line count; with lockHeight the zone keeps its height, so only the lines
        /// that fit are added (no overflow). Fitting the text of the lines is left to the renderer,
        /// whatever autoFitAllLines says. (autoFitAllLines is nullable so that calls with three
        /// plain bools keep binding to the overload above.)
        /// </summary>
        public static List<EntityBase> EnforceFixedLineCount(this ZoneContainerEntity zoneContainerEntity, int fixedLineCountToEnforce, bool? autoFitAllLines, bool lockHeight)
        {
            // Only lockHeight is passed on, as allowOverflow. removeBottomEmptyLines and
            // onlyOverflowNonEmptyLines stay false, so with LINECOUNT_VARIES this trims empty
            // bottom lines only when the zone had a fixed count before.
            return zoneContainerEntity.EnforceFixedLineCount(fixedLineCountToEnforce, allowOverflow: !lockHeight);
        }

        /// <summary>
        /// Enforces the line count in steps: with addRemoveLines, lines are added or removed as by
        /// the overload above; else, with adjust, only the bottom lines that no longer fit the
        /// zone's height are removed (none are added). With arrange the lines are placed again.
        /// Returns the removed lines. (arrange is nullable so that calls with four plain bools keep
        /// binding to the first overload.)
        /// </summary>
        public static List<EntityBase> EnforceFixedLineCount(this ZoneContainerEntity zoneContainerEntity, int fixedLineCountToEnforce, bool adjust, bool addRemoveLines, bool? arrange)
        {
            // Stays empty when neither flag is set; then only the optional arrange runs.
            var removedEntities = new List<EntityBase>();
            if (addRemoveLines)
            {
                // Calls the first overload with its defaults: no overflow, so lines are added only
                // while they fit, and FixedLineCount is stored.
                removedEntities = zoneContainerEntity.EnforceFixedLineCount(fixedLineCountToEnforce);
            }
            else if (adjust && zoneContainerEntity.LabelEntities.Count > 0)
            {
                var lineDifference = GetNumberOfLinesToAddOrRemove(zoneContainerEntity, fixedLineCountToEnforce);
                while (lineDifference < 0 && zoneContainerEntity.LabelEntities.Count > 1)
                {
                    var lastItem = zoneContainerEntity.LabelEntities[zoneContainerEntity.LabelEntities.Count - 1];
                    zoneContainerEntity.LabelEntities.Remove(lastItem);
                    removedEntities.Add(lastItem);
                    lineDifference++;
                }
                // Renumbering only follows a removal; positions still need arrange to be updated.
                if (removedEntities.Count > 0)
                    RenumberLines(zoneContainerEntity);
            }

            if (arrange == true)
                ArrangeTextItems(zoneContainerEntity);
            return removedEntities;
        }

        /// <summary>
        /// Re-enforces the zone's own FixedLineCount and returns true only if that removed lines;
        /// added lines do not make it return true. Wiremarked zones are left as they are unless
        /// addOrRemoveLinesDueToRotation is set.
        /// </summary>
        public static bool AddRemoveLinesToStackedText(this ZoneContainerEntity zoneContainerEntity, bool addOrRemoveLinesDueToRotation = false)
        {
            if (zoneContainerEntity.IsWiremarked && !addOrRemoveLinesDueToRotation)
                return false;
            var removedItems = zoneContainerEntity.EnforceFixedLineCount(zoneContainerEntity.FixedLineCount);
            return removedItems.Count > 0;
        }

        /// <summary>
        /// Adds the Height of every entity in LabelEntities, used or empty, ignoring positions.
        /// This is the stack height that ArrangeTextItems centers or bottom-aligns and that the fit
        /// checks compare with the bounds.
        /// </summary>
        public static double GetTotalLineHeight(this ZoneContainerEntity zoneContainerEntity)
        {
            double totalLineBounds = 0;

            foreach (var entity in zoneContainerEntity.LabelEntities)
            {
                totalLineBounds += entity.Height;
            }
            return totalLineBounds;
        }

        public static int InsertUntilLineNumberCanFit(this ZoneContainerEntity zoneContainerEntity, int lineNumber)
        {
            var lines = lineNumber + 1 - zoneContainerEntity.LabelEntities.Count;

            if (lines > 0)
                return AddLines(zoneContainerEntity, lines, allowOverflow:false);

            return 0;
        }

        /// <summary>
        /// Finds lines whose LineNumber repeats an earlier line's number and removes the empty ones
        /// among them. HashSet.Add returns false for a number already seen, so the first line with
        /// each number is never picked, even when it is empty. Example: line numbers 0, 1, 1, 2
        /// flag only the second 1. Nothing is renumbered or arranged afterwards.
        /// </summary>
        public static void RemoveEmptyDuplicateLines(this ZoneContainerEntity zoneContainerEntity)
        {

            HashSet<int> hash = new HashSet<int>();
            List<EntityBase> badZ = zoneContainerEntity.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();

	        for (int i = 0; i < badZ.Count(); i++)
	        {

                RichTextEntity text = badZ.ElementAt(i) as RichTextEntity;
                if (text.Value.IsEmpty) 
		        {
                    zoneContainerEntity.LabelEntities.Remove(text);
		        }
	        }
        }

        /// <summary>
        /// Uses the same first-seen HashSet test as RemoveEmptyDuplicateLines and is true when any
        /// LineNumber appears twice, whether the lines are empty or not.
        /// </summary>
        public static bool ContainsDuplicateLines(this ZoneContainerEntity zoneContainerEntity)
        {

            HashSet<int> hash = new HashSet<int>();
            List<EntityBase> badZ = zoneContainerEntity.LabelEntities.Where(x => !hash.Add(((RichTextEntity)x).LineNumber)).ToList();

            if (badZ.Any()) return true;
            return false;
        }

        /// <summary>
        /// Each AddOneLine call skips renumbering, so lines are renumbered and arranged once at the
        /// end, and only if at least one line was added. The loop stops at the first line that does
        /// not fit, so the result can be less than linesToAdd. A zone with no lines throws, because
        /// AddOneLine clones the last line.
        /// </summary>
        public static int AddLines(this ZoneContainerEntity zoneContainerEntity, int linesToAdd, bool allowOverflow = false)
        {
            var added = 0;

            for (var i = 0; i < linesToAdd; i++)
            {
                if (zoneContainerEntity.AddOneLine(allowOverflow, renumberLines: false) == null)
                {
                    break;
                }

                added++;
            }

            if (added > 0)
            {
                zoneContainerEntity.RenumberLines();
                zoneContainerEntity.ArrangeTextItems();
            }

            return added;
        }

        /// <summary>
        /// Adds one line only if it fits the height and renumbers the lines, returning null when it
        /// does not fit; it does not arrange, so placing the new line is left to the caller.
        /// </summary>
        public static RichTextEntity AddLineIfFits(this ZoneContainerEntity zoneContainerEntity)
        {
            return zoneContainerEntity.AddOneLine(false, true);
        }

        /// <remarks>This function only clones line. It is suitable to be used in any loop.</remarks>
        public static RichTextEntity CloneTextLine(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            // Makes a blank copy of richTextEntity for this zone. The copy is reparented to the
            // zone and its region, set to wrap and not resize, stripped of its properties, and
            // given empty text and the rotated zone width. It is not added to LabelEntities; the
            // caller adds it.
            if (richTextEntity == null) throw new ArgumentNullException("richTextEntity");
            RichTextEntity newEntity = (RichTextEntity)richTextEntity.Clone();

            newEntity.Parent = zoneContainerEntity;
            newEntity.ParentRegion = zoneContainerEntity.ParentRegion;
            newEntity.IsWrapText = true;
            newEntity.CanResize = false;
            // A placeholder or pick-list line gets a new, empty hint document on the copy.
            if (newEntity.IsPlaceholderOrHasPickList())
            {
                newEntity.HintText = new RichTextDocument();
            }

            newEntity.RemoveAllProperties();

            newEntity.Value.Text = string.Empty;
            newEntity.Width = zoneContainerEntity.RotatedBoundsInInches().Width;
            // The data scheme is kept only while the zone is wiremarked, which is why
            // StartWireMark sets IsWiremarked before it clones.
            if (!zoneContainerEntity.IsWiremarked)
                newEntity.DataSchemeId = Guid.Empty;
                
                
            
            //Renumbering lines and setting positions should be done after the lines have been added. Not during the Cloning


            //Not necessary to depend on zone container if using right parent is already applied
            newEntity.RenderedWidthInLinemode = zoneContainerEntity.RotatedBoundsInInches().Width;

            return newEntity;
        }

        /// <summary>
        /// Removes the line at lineIndex, then renumbers and arranges the rest. It refuses and
        /// returns false when one line or none is left, so a zone keeps at least one line. An index
        /// outside the list throws.
        /// </summary>
        public static bool RemoveLine(this ZoneContainerEntity zoneContainerEntity, int lineIndex)
        {
            var isRemoved = true;
            if (zoneContainerEntity.LabelEntities.Count > 1)
            {
                zoneContainerEntity.LabelEntities.RemoveAt(lineIndex);

                zoneContainerEntity.RenumberLines();
                zoneContainerEntity.ArrangeTextItems();
            }
            else
                isRemoved = false;


            return isRemoved;
        }

        public static List<RichTextEntity> GetWiremarkedLinkedEntities(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {

            var linkedEntities = new List<RichTextEntity>();
            int currentLine = richTextEntity.LineNumber;
            int totalNumberOfLinks = 0;
            int numberOfLinesInOriginalText = zoneContainerEntity.LineNumberOfLastOriginalText + 1;
            if (!zoneContainerEntity.IsWiremarked) return linkedEntities; 
        
            totalNumberOfLinks = zoneContainerEntity.LabelEntities.Count / numberOfLinesInOriginalText;

            for (int i = 0; i < totalNumberOfLinks - 1; i++) 
            {
                int index = (i + 1) * numberOfLinesInOriginalText + currentLine;
                if (index > 0 && index < zoneContainerEntity.LabelEntities.Count)
                        linkedEntities.Add(zoneContainerEntity.LabelEntities[index] as RichTextEntity);

            }
            return linkedEntities;
        }


        public static RichTextEntity GetParentWiremarkedEntity(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity)
        {
            RichTextEntity parentEntity = null;
            if (!zoneContainerEntity.IsWiremarked) return parentEntity;
            int currentLine = richTextEntity.LineNumber;
            int numberOfLinesInOriginalText = zoneContainerEntity.LineNumberOfLastOriginalText + 1;
            int parentIndex = currentLine % numberOfLinesInOriginalText;
            parentEntity = zoneContainerEntity.LabelEntities[parentIndex] as RichTextEntity;
            return parentEntity;
        }

        /// <summary>
        /// Copies the text of richTextEntity into each of its wiremark copies. A placeholder or
        /// pick-list source gives them its hint text instead, or empty text, and their template
        /// settings are cleared. Afterwards the lines are renumbered and arranged. A wiremarked
        /// zone then runs StartWireMark, which drops every line below the originals and builds the
        /// copies again from them.
        /// </summary>
        public static void UpdateWiremarkLinkedEntitiesText(this ZoneContainerEntity zoneContainerEntity, RichTextEntity richTextEntity) 
        {
            var linkedEntities = zoneContainerEntity.GetWiremarkedLinkedEntities(richTextEntity);
            foreach (var linkedEntity in linkedEntities) 
            {
                linkedEntity.Value = richTextEntity.Value.Clone();
                if (richTextEntity.IsPlaceholderOrHasPickList())
                {
                    ClearOutTemplateRelatedPropertiesFromRichTextEntity(linkedEntity);
                    if (richTextEntity.HintText != null)
                    {
                        linkedEntity.Value = richTextEntity.HintText.Clone();
                    }
                    else 
                    {
                        linkedEntity.Value.Text = string.Empty;
                    }
                }

            }

            zoneContainerEntity.RenumberLines();
            zoneContainerEntity.ArrangeTextItems();

            if(zoneContainerEntity.IsWiremarked)
            {
                zoneContainerEntity.StartWireMark();
            }
        }

        /// <summary>
        /// Returns the list indexes that share lineNumber's place within the repeating wiremark
        /// block, meaning every index with the same remainder modulo the original line count.
        /// Example: 3 original lines, 8 lines in all and lineNumber 4 give 1, 4 and 7. Unlike
        /// GetWiremarkedLinkedEntities, this includes the original and any partial copy. The list
        /// is empty when the zone is not wiremarked.
        /// </summary>
        public static List<int> GetTheSetOfWireMarkedLineNumbers(this ZoneContainerEntity containerEntity, int lineNumber) 
        {
            var totalCollection = new List<int>();
            if (containerEntity.IsWiremarked) 
            {
                int originalLineCount = containerEntity.LineNumberOfLastOriginalText + 1;
                int startingLine = lineNumber % originalLineCount;

                for (int i = 0; i < containerEntity.LabelEntities.Count; i++) 
                {
                    if (i % originalLineCount == startingLine) 
                    {
                        totalCollection.Add(i);
                    }
                }
            }
            return totalCollection;
        }

        /// <remarks>
        /// if user had deleted a last few lines without remark ( just set them to string empty ) , the LineNumberOfLastOriginalText attribute will not be reliable
        /// therefore watch out, in some of the user case, you may need to run
        /// zoneContainerEntity.LineNumberOfLastOriginalText = GetLastUsedLine(zoneContainerEntity); to reset this var
        /// such as prior calling .StartWireMark()
        /// </remarks>
        public static void StartWireMark(this ZoneContainerEntity zoneContainerEntity)
        {
            // Rebuilds wiremark mode from the current lines. The lines up to the last used one
            // become the originals, all lines below them are removed, and the originals are
            // appended again as whole copies until the height or the fixed count is filled. The
            // fixed count is then enforced again, and the lines are renumbered and arranged.
            var firstUsedLine = GetFirstUsedLine(zoneContainerEntity);
            var lastUsedLine = GetLastUsedLine(zoneContainerEntity);

            /// original texts are above wiremarks. + 1 to include the last item. i.e. LabelEntities.Count == 1, GetLastUsedLine ( or LineNumberOfLastOriginalText ) will be 0
            var numberOfOriginalLines = lastUsedLine + 1;

            // Both are set before cloning, because CloneTextLine keeps a copy's data scheme only
            // when IsWiremarked is already true.
            zoneContainerEntity.LineNumberOfLastOriginalText = lastUsedLine;
            zoneContainerEntity.IsWiremarked = true;

            int copiesNeeded;
            // Counts copies including the original block. With a varying count the height decides:
            // a height of 3 and used lines totalling 0.8 give (int)3.75 = 3. With a fixed count of
            // 10 and 3 originals, integer division gives 3, and the tenth line is left to
            // EnforceFixedLineCount, which adds it only if it fits.
            if (zoneContainerEntity.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                copiesNeeded = (int)(zoneContainerEntity.RotatedBoundsInInches().Height / GetTotalUsedLineBounds(zoneContainerEntity));
            else
                copiesNeeded = zoneContainerEntity.FixedLineCount / numberOfOriginalLines;

            /// start remove from bottom of the container

            // remove all duplicate entities
            for (var i = zoneContainerEntity.LabelEntities.Count - 1; i >= numberOfOriginalLines; i--)
            {
                // Walks up from the bottom so that removing a line does not shift the indexes
                // still to be visited.
                zoneContainerEntity.LabelEntities.Remove(zoneContainerEntity.LabelEntities[i]);
            }

            /// copy lines:
            /// cpCount is the number of times LabelEntities has been copied. The loop stops one short of copiesNeeded because LabelEntities already contains the first copy of ZoneContainerEntity
            /// cpCount in fact is the number of times "remark" the container

            for (var cpCount = 0; cpCount < copiesNeeded - 1; cpCount++)
            {
                /// copy all the lines (copies.LabelEntities.Count = same as LineNumberOfLastOriginalText + 1), set some attributes and add it to the end of LabelEntities.List<> until it is long enough
                for (var indexInLabelEntities = 0; indexInLabelEntities < numberOfOriginalLines; indexInLabelEntities++)
                {
                    // Always reads from the first numberOfOriginalLines entries, so every copy is
                    // made from the originals, never from an earlier copy. A copiesNeeded of 0 or
                    // 1 never reaches this point and leaves only the originals.
                    var entityInLabelEntities = (RichTextEntity)zoneContainerEntity.LabelEntities[indexInLabelEntities];

                    var newLine = zoneContainerEntity.CloneTextLine(entityInLabelEntities);
                    entityInLabelEntities.CopyWidthAndRenderedWidthInformation(newLine);

                    // A placeholder or pick-list original gives its copy the typed text if there
                    // is any, else its hint text, else empty text, and the copy's template
                    // settings are cleared.
                    if (entityInLabelEntities.IsPlaceholderOrHasPickList())
                    {
                        ClearOutTemplateRelatedPropertiesFromRichTextEntity(newLine);
                        if (entityInLabelEntities.Value != null && !string.IsNullOrWhiteSpace(entityInLabelEntities.Value.Text)) //If user updated their placeholder and it's not wiremarked, then it would have value in the Text Field
                        {
                            newLine.Value = entityInLabelEntities.Value.Clone();
                        }
                        else if (entityInLabelEntities.HintText != null)
                        {
                            newLine.Value = entityInLabelEntities.HintText.Clone();
                        }
                        else
                        {
                            newLine.Value.Text = string.Empty;
                        }
                    }
                    else
                    {
                        newLine.Value = entityInLabelEntities.Value.Clone();
                    }
                    zoneContainerEntity.LabelEntities.Add(newLine);

                }
            }
            // With a fixed count, this tops up or trims toward FixedLineCount after the copies are
            // made. With LINECOUNT_VARIES it changes no lines, because the zone is now wiremarked
            // and removeBottomEmptyLines is false.
            zoneContainerEntity.EnforceFixedLineCount(zoneContainerEntity.FixedLineCount);
            zoneContainerEntity.RenumberLines();
            zoneContainerEntity.ArrangeTextItems();
        }

        /// <param name="stopPreview">True when the wiremark is stopped only to be started again
        /// right after (to regenerate the copies); the steps are the same either way.</param>
        public static void StopWireMark(this ZoneContainerEntity zoneContainerEntity,
            bool stopPreview = false)
        {
            // Blanks the text and data scheme of every line below the originals but leaves the
            // lines in the list; EnforceFixedLineCount then decides which of them stay.
            for (var i = zoneContainerEntity.LineNumberOfLastOriginalText + 1; i < zoneContainerEntity.LabelEntities.Count; i++)
            {
                var entity = zoneContainerEntity.LabelEntities[i] as RichTextEntity;
                RichTextDocument doc = entity.Value;
                doc.Text = string.Empty;
                entity.Value = doc;
                entity.DataSchemeId = Guid.Empty;
            }

            // Measured after the copies are blanked; if no line is used it becomes 0, leaving a
            // single original line.
            zoneContainerEntity.LineNumberOfLastOriginalText = GetLastUsedLine(zoneContainerEntity);
            // Cleared before EnforceFixedLineCount, whose bottom trimming is skipped while the
            // zone is wiremarked.
            zoneContainerEntity.IsWiremarked = false;

            // Binds to the first overload with allowOverflow false and removeBottomEmptyLines
            // true. A fixed count is fitted to the height again, and with LINECOUNT_VARIES the
            // empty lines below the last used one are removed.
            zoneContainerEntity.EnforceFixedLineCount(zoneContainerEntity.FixedLineCount, false, true);
            zoneContainerEntity.RenumberLines();
            zoneContainerEntity.ArrangeTextItems();
        }

        /// <summary>
        /// Replaces every line of this zone with a blank copy of each RichTextEntity line of the
        /// other zone. Each copy gets empty text, no data scheme, PreserveOnEmptyText set and this
        /// zone as parent, and template settings are cleared on placeholder or pick-list lines.
        /// ParentRegion is not set, entities of other types are skipped, and nothing is renumbered
        /// or arranged here.
        /// </summary>
        public static void DuplicateLines(this ZoneContainerEntity zoneContainerEntity, ZoneContainerEntity zoneContainerToDuplicateFrom)
        {
            zoneContainerEntity.LabelEntities.Clear();

      
            foreach (RichTextEntity line in zoneContainerToDuplicateFrom.LabelEntities.OfType<RichTextEntity>())
            {
                RichTextEntity newline = line.Clone() as RichTextEntity;


                newline.Value.Text = string.Empty;
                newline.DataSchemeId = Guid.Empty;
                newline.PreserveOnEmptyText = true;
                newline.Parent = zoneContainerEntity;

                if (line.IsPlaceholderOrHasPickList())
                {
                    ClearOutTemplateRelatedPropertiesFromRichTextEntity(newline);
                }

                zoneContainerEntity.LabelEntities.Add(newline);
            }
        }


        /// <summary>
        /// True when every line is blank, whitespace-only, or a placeholder or pick-list line. It
        /// is also true for a zone with no RichTextEntity lines, since All returns true on an empty
        /// sequence.
        /// </summary>
        public static bool AreAllLinesEmpty(this ZoneContainerEntity zoneContainerEntity)
        {
            IEnumerable<RichTextEntity> lineEntities = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>();
            return lineEntities.All(r => String.IsNullOrWhiteSpace(r.Value.Text) || r.IsPlaceholderOrHasPickList());
        }

        /// <summary>
        /// Call when duplicating an empty Label
        /// This will set the new empty label equal to the other empty labels
        /// </summary>
        public static void UpdateBlankLinesToMatch(this ZoneContainerEntity zoneContainerEntity, RichTextEntity copyEntity)
        {
            // Passes each line whose text is exactly empty, other than copyEntity itself, to
            // copyEntity.DuplicateEmptyLineModeLine; whitespace-only lines do not match. The zone
            // is renumbered and arranged afterwards.
            foreach (RichTextEntity line in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                if (line.Value.Text == string.Empty && copyEntity != line)
                {
                    copyEntity.DuplicateEmptyLineModeLine(line);
                }
            }

            zoneContainerEntity.RenumberLines();
            zoneContainerEntity.ArrangeTextItems();
        }


        /// <summary>
        /// True only when the height fits at least linesToAdd more lines, measured with the last
        /// line's height, and, for a fixed count, the new total stays within that count. Example:
        /// height 2, lines totalling 1.5 and a last line of 0.25 fit 2 more. With 6 lines and a
        /// fixed count of 8, asking for 2 gives true and asking for 3 gives false.
        /// </summary>
        public static bool CanAddLinesForSure(this ZoneContainerEntity zoneContainerEntity, int linesToAdd)
        {
            var numberOfLinesToAdd = GetNumberOfLinesToAdd(zoneContainerEntity);

            if (zoneContainerEntity.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES && numberOfLinesToAdd >= linesToAdd)
            {
                return true;
            }

            if (numberOfLinesToAdd >= linesToAdd
                && linesToAdd + zoneContainerEntity.LabelEntities.Count <= zoneContainerEntity.FixedLineCount)
            {
                return true;
            }

            return false;
        }




        /// <summary>
        /// Checks only the fixed count and ignores the height; any number passes with
        /// LINECOUNT_VARIES.
        /// </summary>
        public static bool CanAddLinesWithinFixedLineCount(this ZoneContainerEntity zoneContainerEntity, int linesToAdd)
        {
            return zoneContainerEntity.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES || zoneContainerEntity.LabelEntities.Count + linesToAdd <= zoneContainerEntity.FixedLineCount;
        }
        /// <summary>
        /// Gets the max width based on the current lines.
        /// </summary>
        /// <returns></returns>
        public static double GetMaxWidth(this ZoneContainerEntity zoneContainerEntity)
        {
            double maxWidth = 0;
            if (zoneContainerEntity.IsFixedSize) maxWidth = zoneContainerEntity.Width;
            foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                /// Since Wiremark Mode will copy properties from base line to the copied ones, should be always in sync with the base line when it comes to "RenderedWidthInLinemode". Thus, IsWiremarkGenerated check is removed here.
                if (entity.RenderedWidthInLinemode > maxWidth)
                    maxWidth = entity.RenderedWidthInLinemode;
            }
            return maxWidth;
        }

        //Legacy gets max width of used lines...new takes into account wiremark didn't totally make full sense to me.
        public static double GetMaxHeight(this ZoneContainerEntity zoneContainerEntity)
        {
            double maxHeight = 0;

            int firstLine = 0;
            int lastLine = 0;
            if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Top)
            {
                firstLine = 0;
                lastLine = GetLastUsedLine(zoneContainerEntity);
            }
            else if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Bottom)
            {
                firstLine = GetFirstUsedLine(zoneContainerEntity);
                if (zoneContainerEntity.IsWiremarked)
                    lastLine = GetLastUsedLine(zoneContainerEntity);
                else
                    lastLine = (zoneContainerEntity.LabelEntities.LastOrDefault() as RichTextEntity).LineNumber;
            }
            else if (zoneContainerEntity.VerticalAlignment == VerticalAlignment.Center)
            {
                firstLine = GetFirstUsedLine(zoneContainerEntity);
                lastLine = GetLastUsedLine(zoneContainerEntity);
            }

            for (int i = firstLine; i <= lastLine; i++)
            {
                RichTextEntity entity = zoneContainerEntity.LabelEntities[i] as RichTextEntity;
                maxHeight += entity.Height;
            }
            return maxHeight;
        }

        /// <summary>
        /// CALL this first if you want rotated bounds.
        /// Casts the containter to a rect and then rotates the bounds of the rect.
        /// </summary>
        public static Rect RotatedBoundsInInches(this ZoneContainerEntity zoneContainerEntity)
        {
            // Rotates the unrotated bounds about their own center by Rotation; the fit checks and
            // ArrangeTextItems measure against this rectangle.
            var rect = zoneContainerEntity.GetBounds();
            return rect.Rotate(rect.GetCenter(), zoneContainerEntity.Rotation);
        }
        /// <summary>
        /// The same rectangle, converted from inches to dots.
        /// </summary>
        public static Rect RotatedBoundsInDots(this ZoneContainerEntity zoneContainerEntity)
        {
            return PrintEngine.Common.Framework.Extensions.RectExtensions.InchesToDots(RotatedBoundsInInches(zoneContainerEntity));
        }
        /// <summary>
        /// Turns a line to vertical since the rect has been rotated.
        /// </summary>
        public static void AdjustEntitiesBasedOnRotation(this ZoneContainerEntity zoneContainerEntity)
        {
            // Moves each line to the left edge of the rotated bounds and makes it at least as wide
            // as those bounds, keeping a wider rendered width. Y is left to ArrangeTextItems,
            // which FormatParentZoneContainer calls right after this.
            var rotatedBounds = RotatedBoundsInInches(zoneContainerEntity);
            foreach (var entity in zoneContainerEntity.LabelEntities.OfType<RichTextEntity>())
            {
                entity.Position = new Point(rotatedBounds.X, entity.Position.Y);
                if (entity.RenderedWidthInLinemode < rotatedBounds.Width)
                    entity.Width = rotatedBounds.Width;
                else
                    entity.Width = entity.RenderedWidthInLinemode;
            }
        }

        /// <summary>
        /// Will update any lines above it by reference.
        /// </summary>
        public static void AssignEntitiesToMatchLineNumbers(this ZoneContainerEntity zoneContainerEntity)
        {
            // Reorders LabelEntities so that each index i holds the line whose LineNumber is i.
            // Lookups use a snapshot taken first, so the moves do not affect them. An index with
            // no matching line is left as it is, and when numbers repeat, the first line in the
            // snapshot wins.
            if (zoneContainerEntity == null) return;

            List<EntityBase> cloneEntities = new List<EntityBase>();

            cloneEntities.AddRange(zoneContainerEntity.LabelEntities);

            RichTextEntity swapEntity = null;

            for (int i = 0; i < zoneContainerEntity.LabelEntities.Count(); i++)
            {
                swapEntity = cloneEntities.FirstOrDefault(x => x is RichTextEntity && ((RichTextEntity)x).LineNumber == i) as RichTextEntity;

                if (swapEntity != null && swapEntity != zoneContainerEntity.LabelEntities[i])
                    zoneContainerEntity.LabelEntities.SetIndexToItem(swapEntity.LineNumber, swapEntity);
            }
        }

        [Obsolete("Naming is confusing. Use GetTotalLineHeight instead")]
        public static double GetTotalLineBounds(this ZoneContainerEntity zoneContainerEntity)
        {
            return GetTotalLineHeight(zoneContainerEntity);
        }

        /// <summary>
        /// Returns the last line that has text and/or applied objects but does not consider overall Text line height
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <returns></returns>
        public static int GetLastUsedLineNumber(this ZoneContainerEntity zoneContainerEntity)
        {

            // Scans from the bottom and returns the LineNumber of the first line found with
            // non-empty text or with a placeholder or pick-list, or -1 when there is none.
            // GetLastUsedLine differs: it returns 0 when none is found and tests
            // RichTextEntityIsUsedInLineMode instead. A whitespace-only line counts as used here.
            int lastLineWithText = -1;

            foreach (RichTextEntity line in zoneContainerEntity.LabelEntities.Reverse())
            {
                if ((line.Value.Text != string.Empty) || (line.IsPlaceholderOrHasPickList()))
                {
                    lastLineWithText = line.LineNumber;
                    break;
                }
            }

            return lastLineWithText;
        }
        /// <summary>
        /// This functionality will allow the last line of a Wiremarked Text object to be printed uniquely.
        /// When Wiremarked ARIO will duplicate lines in a never-ending loop.
        /// </summary>
        /// <param name="zoneContainerEntity"></param>
        /// <returns></returns>
        public static RichTextEntity AppendLineForWireMarkMode(this ZoneContainerEntity zoneContainerEntity)
        {
            // Leaves wiremark mode, drops every line below the originals, adds one blank line if
            // it fits, and restarts wiremark with that line in the original block, so each copy
            // also ends with a blank line. Returns the appended line, or null when the zone was
            // not wiremarked or the line did not fit; in the latter case wiremark is still
            // restarted.
            if (zoneContainerEntity == null) throw new System.ArgumentNullException("zoneContainerEntity");
            RichTextEntity appendedEntity;

            if (zoneContainerEntity.IsWiremarked == false)
                return null;

            appendedEntity = null;
            zoneContainerEntity.StopWireMark();


            // remove all duplicate entities
            for (var i = zoneContainerEntity.LabelEntities.Count - 1; i > zoneContainerEntity.LineNumberOfLastOriginalText; i--)
            {
                // StopWireMark can keep blank copies when a fixed count holds them, so they are
                // removed here to put the new line directly below the originals.
                zoneContainerEntity.LabelEntities.Remove(zoneContainerEntity.LabelEntities[i]);
            }

            //AddLine if fits, so now, the end of the 0 index line has their duplicate line
            if (zoneContainerEntity.AddLineIfFits() != null)
            {
                // AddLineIfFits appends at the end, which after the removal is directly below the
                // originals.
                appendedEntity = (zoneContainerEntity.LabelEntities[zoneContainerEntity.LineNumberOfLastOriginalText + 1]) as RichTextEntity;
                /// give it random text, so will not be trimmed in StartWireMark(); Then later clear them out
                appendedEntity.Value.Text = "DummyText\u0003";
            }

            // The marker text makes StartWireMark count the new line as used, so it joins the
            // original block and is copied with it.
            zoneContainerEntity.StartWireMark();

            if (appendedEntity != null)
            {
                // Clears the marker from the appended line and from every copy made of it; the
                // match ignores case.
                foreach (var rte in zoneContainerEntity.LabelEntities.Cast<RichTextEntity>().Where(rte => string.Equals(rte.Value.Text, "DummyText\u0003", StringComparison.OrdinalIgnoreCase)))
                    rte.Value.Text = String.Empty;
            }
            return appendedEntity; //may be null : check caller !
        }
        /// <summary>
        /// This method ensures that a prototype entity matches it's ZoneContainer
        /// </summary>
        /// <param name="zoneContainer"></param>
        /// <param name="prototypeEntity"></param>
        public static void FormatParentZoneContainer(this ZoneContainerEntity zoneContainer, EntityBase prototypeEntity)
        {
            // Returns early unless the prototype is a RichTextEntity that sits in a zone.
            if (!(prototypeEntity is RichTextEntity richTextEntity) || richTextEntity.ParentZoneContainer == null)
            {
                return;
            }

            ZoneContainerEntity prototypeContainer = richTextEntity.ParentZoneContainer;
            if (zoneContainer == null || prototypeContainer == null)
            {
                return;
            }

            // Copies the prototype zone's vertical alignment onto this zone and each of its lines,
            // then places the lines again.
            if (zoneContainer.VerticalAlignment != prototypeContainer.VerticalAlignment)
            {
                foreach (var line in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                {
                    line.VerticalTextAlignment = prototypeContainer.VerticalAlignment;
                }

                zoneContainer.VerticalAlignment = prototypeContainer.VerticalAlignment;
                zoneContainer.ArrangeTextItems();
            }

            // On a rotation mismatch, wiremark is stopped first and restarted at the end, so the
            // copies are rebuilt for the new bounds rather than kept from the old ones.
            if (zoneContainer.Rotation != prototypeContainer.Rotation)
            {
                var wasWiremarked = false;
                if (zoneContainer.IsWiremarked)
                {
                    wasWiremarked = true;
                    zoneContainer.StopWireMark();
                }

                // A region with rotated ends keeps the zone's rotation; the line count and layout
                // below are still redone.
                if (zoneContainer.ParentRegion.HasRotatedEnds == false )
                {
                    zoneContainer.Rotation = prototypeContainer.Rotation;
                }
                // These three bools bind to the first overload as allowOverflow,
                // removeBottomEmptyLines and onlyOverflowNonEmptyLines. A fixed count may
                // therefore overflow only up to the last used line, and with LINECOUNT_VARIES the
                // empty bottom lines are trimmed.
                zoneContainer.EnforceFixedLineCount(zoneContainer.FixedLineCount, true, true, true);

                zoneContainer.AdjustEntitiesBasedOnRotation();
                zoneContainer.ArrangeTextItems();

                //if wasWiremarked is true, then wiremark the lines because settings were lost
                if (wasWiremarked)
                {
                    zoneContainer.StartWireMark();
                }
            }
        }

        /// <summary>
        /// Clones the last line as a blank, unbound line and appends it, with a new ID, the rotated
        /// width, the default name, and no template settings or property collections. The line fits
        /// when the summed heights plus the last line's height stay within the rotated height.
        /// Example: height 2, lines totalling 1.8 and a last line of 0.25 give 2.05, so the method
        /// returns null unless allowOverflow is set. It throws on a zone with no lines, and
        /// positions are left to the caller.
        /// </summary>
        private static RichTextEntity AddOneLine(this ZoneContainerEntity zoneContainerEntity, bool allowOverflow, bool renumberLines = true)
        {
            RichTextEntity newEntity = null;
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalBounds = GetTotalLineBounds(zoneContainerEntity);
            var height = rotatedBounds.Height;

            //Get the height of the last line. Legacy code figured line heights are the same
            var lineHeight = zoneContainerEntity.LabelEntities.Last().Height;

            //if allowOverflow is false then ensure a new line fits before creating it 
            if ((totalBounds + lineHeight <= height) || allowOverflow)
            {
                RichTextEntity clonedEntity = zoneContainerEntity.LabelEntities.Last().Clone() as RichTextEntity;
                clonedEntity.Value.Text = string.Empty;
                clonedEntity.Width = rotatedBounds.Width;
                clonedEntity.ID = Guid.NewGuid();
                ClearOutTemplateRelatedPropertiesFromRichTextEntity(clonedEntity);
                clonedEntity.ClearAllPropertyCollections();
                clonedEntity.Unbind();
                clonedEntity.Name = Resources.DefaultTextObjectName;

                zoneContainerEntity.LabelEntities.Add(clonedEntity);
                newEntity = clonedEntity;

                //if specified, renumber the lines. This is specified false when calling from external loops
                //where renumbering happens afterward
                if (renumberLines)
                    zoneContainerEntity.RenumberLines();
            }

            return newEntity;
        }

        /// <summary>
        /// Returns how many lines of the last line's height still fit below the summed heights,
        /// rounded down; the result is negative once the lines overflow. Example: height 2, lines
        /// totalling 2.3 and a last line of 0.25 give floor(-1.2) = -2.
        /// </summary>
        private static int GetNumberOfLinesToAdd(ZoneContainerEntity zoneContainerEntity)
        {
            var linesToAdd = 0;
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalBounds = GetTotalLineBounds(zoneContainerEntity);

            var lineHeight = zoneContainerEntity.LabelEntities.Last().Height;
            var height = rotatedBounds.Height;
            linesToAdd = (int)Math.Floor((height - totalBounds) / lineHeight);
            return linesToAdd;
        }

        /// <summary>
        /// Returns the signed change toward fixedLineCount: positive means add, negative means
        /// remove. With LINECOUNT_VARIES it is just the fit count, and with allowToOverflow it
        /// ignores the height. Otherwise the target is the smaller of the fixed count and what
        /// fits. Example: 6 lines of 0.25 in height 2 fit 2 more, so a count of 10 gives 2, a count
        /// of 4 gives -2, and with overflow a count of 10 gives 4.
        /// </summary>
        private static int GetNumberOfLinesToAddOrRemove(ZoneContainerEntity zoneContainerEntity, int fixedLineCount, bool allowToOverflow = false)
        {
            var linestoAdd = 0;
            var rotatedBounds = zoneContainerEntity.RotatedBoundsInInches();
            var totalBounds = GetTotalLineBounds(zoneContainerEntity);
            var lineHeight = zoneContainerEntity.LabelEntities.Last().Height;
            var height = rotatedBounds.Height;

            linestoAdd = (int)Math.Floor((height - totalBounds) / lineHeight);

            if (fixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
            {
                return linestoAdd;
            }

            if (allowToOverflow)
            {
                return fixedLineCount - zoneContainerEntity.LabelEntities.Count;
            }

            return Math.Min(linestoAdd + zoneContainerEntity.LabelEntities.Count, fixedLineCount) - zoneContainerEntity.LabelEntities.Count;
        }


        public static int GetFirstUsedLine(this ZoneContainerEntity zoneContainerEntity)
        {
            var firstUsedLine = 0;
            foreach (RichTextEntity entity in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>())
            {
                if (entity.RichTextEntityIsUsedInLineMode())
                {
                    firstUsedLine = entity.LineNumber;
                    break;
                }
            }
            return firstUsedLine;
        }

        /// <summary>
        /// Runs the same scan from the bottom and also returns 0 when no line is used, which is why
        /// StartWireMark then keeps a single original line.
        /// </summary>
        public static int GetLastUsedLine(this ZoneContainerEntity zoneContainerEntity)
        {
            var lastUsedLine = 0;
            foreach (RichTextEntity entity in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>().Reverse())
            {
                if (entity.RichTextEntityIsUsedInLineMode())
                {
                    lastUsedLine = entity.LineNumber;
                    break;
                }
            }
            return lastUsedLine;
        }

        /// <summary>
        /// Sums the heights of the lines numbered 0 through the last used line, so empty lines
        /// above the last used one count too. The fallback gives StartWireMark's copy count a
        /// nonzero divisor whenever the first line has a height.
        /// </summary>
        private static double GetTotalUsedLineBounds(ZoneContainerEntity zoneContainerEntity, bool startAtTopOfLabel = false)
        {
            double totalLineBounds = 0;

            var startingLine = 0;
            var endingLine = GetLastUsedLine(zoneContainerEntity);

            if (startAtTopOfLabel)
                startingLine = 0;

            foreach (var entity in zoneContainerEntity.LabelEntities.GetAllEntities().ToList().OfType<RichTextEntity>())
            {

                var rte = entity as RichTextEntity;
                if (rte.LineNumber >= startingLine && rte.LineNumber <= endingLine)
                    totalLineBounds += rte.Height;
            }

            //If there are no lines in use, return at least one line height
            if (totalLineBounds == 0)
            {
                totalLineBounds = zoneContainerEntity.LabelEntities.First().Height;
            }

            return totalLineBounds;
        }

        /// <summary>
        /// Turns a line into a plain line: no hint text, not a template, and no pick-list,
        /// placeholder or prompt settings. Returns the same instance.
        /// </summary>
        private static RichTextEntity ClearOutTemplateRelatedPropertiesFromRichTextEntity(RichTextEntity entityToClear)
        {
            entityToClear.HintText = null;
            entityToClear.IsTemplate = false;
            entityToClear.SetProperty("HAS_PICKLIST", false);
            entityToClear.SetProperty(DynamicPropertyConstants.Placeholder, false);
            entityToClear.SetProperty("TEMPLATE_PROMPT", (string)null);
            return entityToClear;
        }

        /// <summary>
        /// Treats values less than 0.0001 apart as equal, so line edges that differ only by
        /// rounding are not reported as overflowing.
        /// </summary>
        private static bool AreFunctionallyEqual(double value1, double value2)
        {
            double tolerance = 0.0001;
            return Math.Abs(value1 - value2) < tolerance;
        }
    }
}
