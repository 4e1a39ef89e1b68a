/*
 * Keeps a terminal-block label layout in step with its zones and entities. Each TerminalBlockPiece
 * in an ordered collection holds zone ids on a LabelPartInfo and the ids of its text, separator
 * and image entities on the label region. Blocks sit end to end along the zone OffsetY axis, so a
 * block's start is the sum of the printable heights of the blocks before it. Adding, removing or
 * resizing a block edits its zones, moves every later block's zones and entities through
 * ShiftBlocks, and then resets the part height through AdjustLabelSize. The restore methods
 * rebuild the block collection from existing zones by matching shape positions to zone offsets
 * while entities are temporarily turned to rotation 0. Entities and zones are tied to blocks
 * through the name prefixes built by GetZoneName, and the static ShowPortIconOnLabel flag chooses
 * between port icons and rounded background zones.
 */
namespace TORVOVO.Common.Components
{
    using TORVOVO.EnterpriseLabelEditor.Enums;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelEditor.Messages;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.LabelProperties;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.UI.Common.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Rect = System.Windows.Rect;

    /// <summary>
    /// Category Info Extension Methods
    /// </summary>
    public static class TerminalBlockPartInfoExtensions
    {
        /// <summary>
        /// The default spacer type id.
        /// </summary>
        public static readonly Guid DEFAULT_SPACER_TYPE_ID = new Guid("EF7EB069-8A0F-4A40-8962-FFE392ADAA21");

        /// <summary>
        /// The is new
        /// </summary>
        public const string IS_NEW = "IsNew";

        /// <summary>
        /// The topper suffix in name
        /// </summary>
        public const string TOPPER_SUFFIX_IN_NAME = "TOPPER";

        /// <summary>
        /// The topper part prefix
        /// </summary>
        public const string TOPPER_PART_PREFIX = "tree";

        /// <summary>
        /// The image name root
        /// </summary>
        public const string IMAGE_NAME_ROOT = "PP_IMAGE_BLOCK_";

        /// <summary>
        /// The printable zone name root
        /// </summary>
        public const string PRINTABLE_ZONE_NAME_ROOT = "TB_PRINTABLE_ZONE_";

        /// <summary>
        /// The spacer sufix in name
        /// </summary>
        private const string SPACER_SUFIX_IN_NAME = "SPACER";

        /// <summary>
        /// The separator name root
        /// </summary>
        private const string SEPARATOR_NAME_ROOT = "TB_SEPARATOR_BLOCK_";

        /// <summary>
        /// The separator sufix position top left
        /// </summary>
        private const string SEPARATOR_SUFIX_POSITION_TOPLEFT = "TOPLEFT";

        /// <summary>
        /// The separator sufix position top right
        /// </summary>
        private const string SEPARATOR_SUFIX_POSITION_TOPRIGHT = "TOPRIGHT";

        /// <summary>
        /// The separator sufix position button left
        /// </summary>
        private const string SEPARATOR_SUFIX_POSITION_BUTTONLEFT = "BUTTONLEFT";

        /// <summary>
        /// The separator sufix position button right
        /// </summary>
        private const string SEPARATOR_SUFIX_POSITION_BUTTONRIGHT = "BUTTONRIGHT";

        /// <summary>
        /// The non printable zone name root
        /// </summary>
        private const string NON_PRINTABLE_ZONE_NAME_ROOT = "TB_NON_PRINTABLE_ZONE_";

        /// <summary>
        /// The topper start letter name
        /// </summary>
        private const string TOPPER_START_LETTER_NAME = "T";

        /// <summary>
        /// The text block name root
        /// </summary>
        internal const string TEXT_BLOCK_NAME_ROOT = "TB_TEXT_BLOCK_";

        /// <summary>
        /// The default printable zone name
        /// </summary>
        internal const string DEFAULT_PRINTABLE_ZONE_NAME = "DEFAULT_PRINTABLE_ZONE";

        /// <summary>
        /// The default label index
        /// </summary>
        private const int DEFAULT_LABEL_INDEX_VALUE = 0;

        /// <summary>
        /// The background zone offset in part units
        /// </summary>
        private const int BACKGROUND_ZONE_OFFSET_IN_PART_UNITS = 393;

        /// <summary>
        /// The defaul separator line thickness
        /// </summary>
        private const double DEFAULT_SEPARATOR_LINE_THICKNESS = 0.01;

        /// <summary>
        /// Adjusts the text size
        /// </summary>
        internal const double TEXT_RECT_ADJUSTMENT = 0.985;

        /// <summary>
        /// The default standard port width
        /// </summary>
        public const double DEFAULT_STANDARD_PORT_WIDTH = 0.5625;

        /// <summary>
        /// Gets or sets a value indicating whether [show port icon on label].
        /// </summary>
        /// <value><c>true</c> if [show port icon on label]; otherwise, <c>false</c>.</value>
        public static bool ShowPortIconOnLabel { get; set; }

        /// <summary>
        /// The first text entity position
        /// </summary>
        public const int FIRST_TEXT_ENTITY_POSITION = 1;

        /// <summary>
        /// The second text entity position
        /// </summary>
        public const int SECOND_TEXT_ENTITY_POSITION = 2;

        /// <summary>
        /// The default icon height value
        /// </summary>
        public const int DEFAULT_ICON_HEIGHT_VALUE = 4650;

        /// <summary>
        /// The file path where exist de image for patch panel port
        /// </summary>
        private const string PATCH_PANEL_PORT_GRAPHIC_PATH = "pack://application:,,,/TORVOVO.Common.Components;component/Images/ic_patchpanel_port.png";

        /// <summary>
        /// Adds the zones.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="region">The region.</param>
        /// <param name="insertionIndex">Index of the removal.</param>
        /// <param name="width">The width.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="isSpacer">Add printable or spacer zone.</param>
        public static LabelZoneInfo AddZones(this LabelPartInfo partInfo, Region region, int insertionIndex, double width, ObservableCollection<TerminalBlockPiece> blockItems, RulerUnit unitOfMeasure, bool isSpacer)
        {
            // Runs only when the part already has zones but none carries the printable-zone prefix
            // or the default name. The first Printable zone is cloned as the template
            // DEFAULT_PRINTABLE_ZONE and every other zone is dropped. Once the template exists,
            // later calls skip this branch.
            if (partInfo.Zones.Count >= 1)
            {
                if (!partInfo.Zones.Any(p => p.Name.StartsWith(TerminalBlockPartInfoExtensions.PRINTABLE_ZONE_NAME_ROOT)))
                {
                    if (!partInfo.Zones.Any(p => p.Name.StartsWith(DEFAULT_PRINTABLE_ZONE_NAME)))
                    {
                        var initialPrintableZone = partInfo.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.Printable);

                        // The template copies shape, side, offsets and width but gets height 0.
                        // Its name lacks the TB_PRINTABLE_ZONE_ prefix, so block lookups and the
                        // height sum in AdjustLabelSize never count it; it only supplies Width and
                        // OffsetX to the zones built below.
                        var defaultPrintableZone = new LabelZoneInfo(Guid.NewGuid(), DEFAULT_PRINTABLE_ZONE_NAME, partInfo.Id)
                        {
                            ParentLabelPart = initialPrintableZone.ParentLabelPart,
                            CornerRadius = initialPrintableZone.CornerRadius,
                            Height = 0,
                            LabelSide = initialPrintableZone.LabelSide,
                            OffsetX = initialPrintableZone.OffsetX,
                            OffsetY = initialPrintableZone.OffsetY,
                            Shape = initialPrintableZone.Shape,
                            ZoneType = initialPrintableZone.ZoneType,
                            UserEditable = initialPrintableZone.UserEditable,
                            Width = initialPrintableZone.Width
                        };

                        // Clear runs before Add, so afterwards the part holds only the template
                        // plus whatever zones later block insertions create.
                        partInfo.Zones.Clear();
                        partInfo.Zones.Add(defaultPrintableZone);
                    }
                }
            }

            // All zone geometry is kept in integer part units, so the caller's width is converted
            // with the given unit and truncated toward zero here.
            var widthInPartUnits = (int)width.ToPartUnits(unitOfMeasure);
            var applicationName = string.Empty;
            var labelIndex = insertionIndex;
            // The new block's start along the layout axis is the sum of the printable-zone heights
            // of the blocks before insertionIndex. For example, blocks of 3000 and 2000 before
            // index 2 give offSetY 5000.
            var offSetY = partInfo.GetStartXOffSetBlock(insertionIndex, blockItems);
            var block = new TerminalBlockPiece();
            // The pitch is stored in the caller's unit; UpdateZones later reads it back as
            // PitchInInch or PitchInMillimeter depending on the unit it is given.
            block.SetPitch(width, unitOfMeasure);

            // The background inset is 393 part units for blocks 2500 units or wider, otherwise a
            // tenth of the width in integer division. For example, a width of 2000 gives an inset
            // of 200 and a background zone height of 2000 - 400 = 1600, starting 200 into the
            // block.
            var offset = BACKGROUND_ZONE_OFFSET_IN_PART_UNITS;
            if (widthInPartUnits < 2500)
            {
                offset = widthInPartUnits / 10;
            }

            // A rounded non-printable background zone is made only for real blocks when port icons
            // are off. When icons are on, the block's visual comes from the image entity made by
            // AddImageEntity instead.
            if (!ShowPortIconOnLabel && !isSpacer)
            {
                // The name is built with label index 0 and the insertion position as index; the
                // timestamp appended by GetZoneName tells otherwise equal names apart. Together
                // with OffsetX -393, a width 786 wider than the part makes the zone stick out 393
                // units past both long edges (786 = 2 × 393).
                applicationName = GetNameNonPrintableZone(0, labelIndex);
                var nonPrintableZone = new LabelZoneInfo(Guid.NewGuid(), applicationName)
                {
                    Shape = ZoneShape.RoundedRectangle,
                    CornerRadius = 250,
                    ZoneType = ZoneType.NonPrintable,
                    Height = widthInPartUnits - offset * 2,
                    Width = partInfo.Width + 786,
                    OffsetX = -393, // Hardcoded because of left and right side needed offset
                    OffsetY = offSetY + offset
                };

                // The id goes into block.Zones so RemoveZones, ShiftBlocks and UpdateZones can
                // later find this zone from the block.
                partInfo.AddZone(nonPrintableZone);
                block.Zones.Add(nonPrintableZone.Id);
            }

            // The template set up above supplies the width and OffsetX for the block zone. If the
            // part never got a template, the zone falls back to the full part width and OffsetX 0.
            var mainPrintableZone = partInfo.Zones.FirstOrDefault(z => z.Name == DEFAULT_PRINTABLE_ZONE_NAME);
            applicationName = GetNamePrintableZone(0, labelIndex, isSpacer, false);

            // A spacer zone is typed NonPrintable but still gets a TB_PRINTABLE_ZONE_SPACER_ name.
            // Because of that prefix it still counts in block offsets, in ShiftBlocks lookups and
            // in the part height.
            var printableZone = new LabelZoneInfo(Guid.NewGuid(), applicationName)
            {
                Shape = ZoneShape.Rectangle,
                ZoneType = isSpacer ? ZoneType.NonPrintable : ZoneType.Printable,
                Height = widthInPartUnits,
                Width = mainPrintableZone?.Width ?? partInfo.Width,
                OffsetX = mainPrintableZone?.OffsetX ?? 0,
                OffsetY = offSetY
            };

            partInfo.AddZone(printableZone);
            block.Zones.Add(printableZone.Id);
            // The spacer flag and label index 0 are set before insertion; RemoveZones deletes
            // zones only for blocks whose LabelIndex is 0.
            block.IsSpacerBlock = isSpacer;
            block.LabelIndex = DEFAULT_LABEL_INDEX_VALUE;
            // Inserts at the position, or appends when insertionIndex is at or past the end.
            AddBlockToList(insertionIndex, blockItems, block);

            // The new block already sits at insertionIndex, so insertionIndex + 1 is the block
            // that used to be there. Every block from that one onward moves forward by the new
            // width. For example, inserting a 2000-unit block at index 1 moves the old second
            // block from OffsetY 3000 to 5000.
            ShiftBlocks(partInfo, region, insertionIndex + 1, widthInPartUnits, blockItems);
            // The part height becomes the sum of all printable-prefixed zone heights, now
            // including the new zone.
            AdjustLabelSize(partInfo);

            // The caller gets the new printable or spacer zone so it can attach text, separator
            // and icon entities sized to it.
            return printableZone;
        }

        /// <summary>
        /// Removes the zones.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="label">The label.</param>
        /// <param name="removalIndex">Index of the removal.</param>
        /// <param name="blockItems">The block items.</param>
        public static void RemoveZones(this LabelPartInfo partInfo, Label label, int removalIndex, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            var offSetY = partInfo.GetStartXOffSetBlock(removalIndex, blockItems);
            // An index outside the collection yields null, and the method then changes nothing.
            var block = blockItems.ElementAtOrDefault(removalIndex);

            if (block != null)
            {
                // The width is read while the block's printable zone is still in partInfo.Zones,
                // because GetWithFromBlock looks it up there. It is negated so ShiftBlocks moves
                // the later blocks back; for example, a 2000-unit block gives -2000.
                var width = -partInfo.GetWithFromBlock(block);

                // Zones are deleted only for blocks on label index 0. Blocks on other labels still
                // lose their entities and their list entry, but their zones stay on the part.
                if (block.LabelIndex == DEFAULT_LABEL_INDEX_VALUE)
                {
                    // The ids are copied to a list so the loop works over a fixed snapshot while
                    // zones are removed from the part.
                    var blocksZones = block.Zones.Select(z => z).ToList();
                    foreach (var zoneId in blocksZones)
                    {
                        var zone = partInfo.Zones.FirstOrDefault(z => z.Id == zoneId);
                        if (zone != null)
                        {
                            partInfo.Zones.Remove(zone);
                        }
                    }
                }

                // Each entity is looked up in every label content of the region and deleted where
                // it is found, along with its data scheme.
                RemoveTextShape(label, block);
                RemoveSeparatorsShapes(label, block);
                RemoveImageShape(label, block);

                // The block is removed before shifting, so removalIndex now points at the block
                // that followed it, which is where the backward shift starts.
                blockItems.RemoveAt(removalIndex);
                ShiftBlocks(partInfo, label.Region, removalIndex, width, blockItems);
                AdjustLabelSize(partInfo);
            }
        }

        /// <summary>
        /// Restores the blocks from zones.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="label">The label.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="IsNeededAddIcons">true, when Required add icons</param>
        public static void RestoreBlocksFromZones(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems, bool IsNeededAddIcons)
        {
            // labelIndex moves in step with the loop counter. It is the label number compared
            // against entity contents and stored on each rebuilt block.
            var labelIndex = DEFAULT_LABEL_INDEX_VALUE;
            // All block text and image entities are turned to rotation 0 so their bounds can be
            // compared with zone offsets in one unrotated frame. The old rotation returned is read
            // from the first entity found and is applied back to all of them at the end.
            var oldTextRotation = SetRotationToTextEntities(label, 0);
            var oldImageRotation = SetRotationToImageEntities(label, 0);
            var region = label.Region;
            // The bound is inclusive, so labels 0 through LastPrintableLabelNbr are each rebuilt.
            for (var labelInitalIndex = 0; labelInitalIndex <= region.LabelContents.LastPrintableLabelNbr; labelInitalIndex++)
            {
                var labelContent = region.LabelContents.Find(labelInitalIndex);
                // This counts the first-line block text entities of this label only.
                var textEntityCount = label.Region.LabelEntities.Count(ent => ent is RichTextEntity
                    && ent.Name.StartsWith(TEXT_BLOCK_NAME_ROOT)
                    && ent.Contents.First().LabelNumber == labelIndex
                    && !IsSecondLineTextName(ent.Name));
                // The -1 marks the first zone of the label, which then uses a tolerance of a tenth
                // of its height instead of a share of the gap to the previous zone.
                var previusPrintableZoneOffsetY = -1;

                // Printable-prefixed zones (spacers included) sorted by OffsetY give the block
                // order along the label; the default template is left out by its name.
                var printableZones = partInfo.Zones
                    .Where(z => z.Name.StartsWith(TerminalBlockPartInfoExtensions.PRINTABLE_ZONE_NAME_ROOT))
                    .OrderBy(z => z.OffsetY).ToList();

                // When this label has more first-line text entities than zones, at least two zones
                // exist and icons are not being added, zones are cloned until the counts match.
                // The step is the gap between the first two zones; for example, zones at 0 and
                // 3000 with four texts add zones at 6000 and 9000.
                if (textEntityCount > printableZones.Count() && printableZones.Count > 1 && !IsNeededAddIcons)
                {
                    var diff = printableZones[1].OffsetY - printableZones[0].OffsetY;
                    for (var i = printableZones.Count; i < textEntityCount; i++)
                    {
                        // The new zone is built from the current last zone with a new id and moved
                        // one step further along the axis.
                        var newPrintableZone = new LabelZoneInfo(Guid.NewGuid(), printableZones.Last());
                        newPrintableZone.OffsetY += diff;

                        // The furthest background zone is cloned and moved by the same step, so
                        // every cloned printable zone gets a matching background. Last throws
                        // InvalidOperationException when the part has no background zone at all.
                        var lastZone = partInfo.Zones.Where(z => z.Name.StartsWith(NON_PRINTABLE_ZONE_NAME_ROOT))
                            .OrderBy(z => z.OffsetY).Last();
                        lastZone = new LabelZoneInfo(Guid.NewGuid(), lastZone);
                        lastZone.OffsetY = lastZone.OffsetY + diff;

                        partInfo.Zones.Add(lastZone); // Non printable
                        partInfo.Zones.Add(newPrintableZone); // printable

                        // Adding to the local list makes the next pass clone this new zone, so
                        // each extra zone lands one more step along the axis.
                        printableZones.Add(newPrintableZone);
                    }
                }

                // One block is built per printable zone for the current label, in OffsetY order.
                foreach (var printableZone in printableZones)
                {
                    var block = new TerminalBlockPiece();
                    // The zone height in part units becomes the block pitch in inches.
                    block.SetPitch((double)printableZone.Height.FromPartUnits(RulerUnit.Inches), RulerUnit.Inches);
                    // The background zone is matched by geometry: it must start at or after the
                    // printable zone's start and end at or before its end.
                    var nonPrintableZone = partInfo.Zones.FirstOrDefault(z => z.OffsetY >= printableZone.OffsetY && z.OffsetY + z.Height <= printableZone.OffsetY + printableZone.Height && z.Name.StartsWith(NON_PRINTABLE_ZONE_NAME_ROOT));

                    if (nonPrintableZone != null)
                    {
                        block.Zones.Add(nonPrintableZone.Id);
                    }

                    block.Zones.Add(printableZone.Id);
                    // A zone counts as a spacer if its name contains SPACER or its type is
                    // NonPrintable.
                    block.IsSpacerBlock = printableZone.Name.Contains(SPACER_SUFIX_IN_NAME) || printableZone.ZoneType == ZoneType.NonPrintable;

                    // The match tolerance is a tenth of the height for the first zone and a fifth
                    // of the distance from the previous zone's start for later ones. For example,
                    // a first zone of height 3000 gives ±300, and a zone starting 3000 after the
                    // previous one gives ±600.
                    var offSetX = previusPrintableZoneOffsetY == -1 ? printableZone.Height / 10 : (printableZone.OffsetY - previusPrintableZoneOffsetY) / 5;

                    // In the default orientations blocks run along X, so a text shape belongs to
                    // this zone when its X in part units is within the tolerance of the zone's
                    // start, its name has the text prefix and its first content is on this label.
                    var textShapes = GetBlocksTextShapes(label).Where(s =>
                    {
                        if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX)
                        {
                            if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + offSetX)
                            {
                                if (s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT))
                                {
                                    return s.LabelEntity.Contents.First().LabelNumber == labelIndex;
                                }
                            }
                        }

                        return false;
                    });

                    // SingleLine labels run the blocks along Y, so the filter is replaced with one
                    // that tests the Y coordinate instead.
                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        textShapes = GetBlocksTextShapes(label).Where(s =>
                        {
                            if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX)
                            {
                                if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + offSetX)
                                {
                                    if (s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT))
                                    {
                                        return s.LabelEntity.Contents.First().LabelNumber == labelIndex;
                                    }
                                }
                            }

                            return false;
                        });
                    }

                    // With two or more matches the shapes are sorted across the line, then the
                    // last is taken as line two and the first as line one. Any match in between is
                    // ignored.
                    if (textShapes.Any())
                    {
                        if (textShapes.Count() > 1)
                        {
                            // Sorted by Y, then re-sorted by X for SingleLine; LINQ OrderBy is
                            // stable, so shapes with equal X keep their Y order.
                            textShapes = textShapes.OrderBy(s => s.BoundsInInches.Y).ToList();
                            if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                            {
                                textShapes = textShapes.OrderBy(s => s.BoundsInInches.X).ToList();
                            }

                            var secondTextShape = textShapes.Last();
                            // TextEntityTwo is set only when a second match exists; otherwise it
                            // keeps the empty Guid of a new block.
                            block.TextEntityTwo = secondTextShape.LabelEntity.ID;
                            if (secondTextShape is RichTextShape item)
                            {
                                block.IsFixedError = item.AutoFit;
                            }
                        }

                        // IsFixedError is written from line two first and then from line one, so
                        // line one's AutoFit is the value that stays.
                        var firstTextShape = textShapes.First();
                        block.TextEntityOne = firstTextShape.LabelEntity.ID;
                        if (firstTextShape is RichTextShape richText)
                        {
                            block.IsFixedError = richText.AutoFit;
                        }
                    }

                    // Separators
                    var separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.X).FirstOrDefault(s => s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_TOPLEFT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);

                    // For each of the four separator positions, the first separator along the
                    // block axis whose start is at or past the zone start minus the tolerance is
                    // taken, if its name carries that position and it is on this label. There is
                    // no upper bound, so the nearest match at or after the start is chosen.
                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.Y).FirstOrDefault(s => s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_TOPLEFT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);
                    }

                    // Attached ids are appended in the order top-left, bottom-left, top-right,
                    // bottom-right, skipping any that were not found.
                    if (separatorShape != null)
                    {
                        block.Separators.Add(separatorShape.LabelEntity.ID);
                    }

                    // Same search for the bottom-left position, measured from the zone start.
                    separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.X).FirstOrDefault(s => s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_BUTTONLEFT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);


                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.Y).FirstOrDefault(s => s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_BUTTONLEFT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);
                    }

                    if (separatorShape != null)
                    {
                        block.Separators.Add(separatorShape.LabelEntity.ID);
                    }

                    // The right-hand separators are searched from the zone end (OffsetY + Height)
                    // minus the tolerance, since they lie on the far edge of the block.
                    separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.X).FirstOrDefault(s => s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + printableZone.Height - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_TOPRIGHT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);

                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.Y).FirstOrDefault(s => s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + printableZone.Height - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_TOPRIGHT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);
                    }

                    if (separatorShape != null)
                    {
                        block.Separators.Add(separatorShape.LabelEntity.ID);
                    }

                    // Same search for the bottom-right position, measured from the zone end.
                    separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.X).FirstOrDefault(s => s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + printableZone.Height - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_BUTTONRIGHT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);

                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        separatorShape = GetBlocksSeparatorsShapes(label)
                        .OrderBy(s => s.BoundsInInches.Y).FirstOrDefault(s => s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + printableZone.Height - offSetX
                        && s.LabelEntity.Name.Contains(SEPARATOR_SUFIX_POSITION_BUTTONRIGHT)
                        && s.LabelEntity.Contents.First().LabelNumber == labelIndex);
                    }

                    if (separatorShape != null)
                    {
                        block.Separators.Add(separatorShape.LabelEntity.ID);
                    }

                    // Icon shapes are matched by the same start-window rule as the text, using the
                    // image name prefix.
                    var imageShapes = GetBlocksImageShapes(label).Where(s =>
                    {
                        if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX)
                        {
                            if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + offSetX)
                            {
                                if (s.LabelEntity.Name.StartsWith(IMAGE_NAME_ROOT))
                                {
                                    return s.LabelEntity.Contents.First().LabelNumber == labelIndex;
                                }
                            }
                        }

                        return false;
                    });

                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        imageShapes = GetBlocksImageShapes(label).Where(s =>
                        {
                            if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY - offSetX)
                            {
                                if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + offSetX)
                                {
                                    if (s.LabelEntity.Name.StartsWith(IMAGE_NAME_ROOT))
                                    {
                                        return s.LabelEntity.Contents.First().LabelNumber == labelIndex;
                                    }
                                }
                            }

                            return false;
                        });
                    }

                    // Only the first matching image is linked to the block.
                    if (imageShapes.Any())
                    {
                        var imageTextShape = imageShapes.First();
                        block.ImageEntity = imageTextShape.LabelEntity.ID;
                    }

                    // The block is added before an icon is created, so the index lookup below can
                    // find it among this label's blocks.
                    block.LabelIndex = labelIndex;
                    blockItems.Add(block);

                    // Add icon if not exist
                    if (block.ImageEntity == Guid.Empty)
                    {
                        // An icon is made only for blocks without a found image and only when the
                        // caller asks for it. The index is the block's position among blocks of
                        // this label, which AddImageEntity uses to write the id back into the same
                        // block.
                        if (IsNeededAddIcons)
                        {
                            var index = blockItems.Where(b => b.LabelIndex == labelIndex).ToList().IndexOf(block);
                            block.ImageEntity = partInfo.AddImageEntity(printableZone, region, index, block.IsSpacerBlock, blockItems, labelIndex);
                        }
                    }

                    // Remembering this start lets the next zone size its tolerance from the gap
                    // between them.
                    previusPrintableZoneOffsetY = printableZone.OffsetY;
                }

                // Advances to the next label number in step with the loop counter.
                labelIndex++;
            }

            // The part height is recomputed after restoring, so any zones cloned above are
            // included.
            partInfo.AdjustLabelSize();
            // Text and image entities are turned back to the rotations captured before matching.
            SetRotationToTextEntities(label, oldTextRotation);
            SetRotationToImageEntities(label, oldImageRotation);
        }

        /// <summary>
        /// Restore the blocks when they are chiclets type
        /// </summary>
        /// <param name="partInfo"></param>
        /// <param name="label"></param>
        /// <param name="blockItems"></param>
        public static void RestoreBlocksFromZonesForChiclets(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Chiclet labels are restored with one block per printable zone, laid out in columns;
            // no zones are cloned and no icons are added.
            var labelIndex = DEFAULT_LABEL_INDEX_VALUE;
            // Each text entity's own rotation is recorded by id before it is set to 0, so
            // different rotations can be restored one by one.
            var rotations = SetRotationToChicletsTextEntities(label, 0);
            var oldImageRotation = SetRotationToImageEntities(label, 0);

            // The shape list is captured once, after the rotation change, so every label reuses
            // the same bounds.
            var labelShapes = GetBlocksTextShapes(label).ToList();
            var region = label.Region;
            // Zones are ordered with toppers first (false sorts before true on the negated test),
            // then by OffsetY and OffsetX. The query is deferred and re-evaluated wherever it is
            // enumerated.
            var printableZones = partInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable).OrderBy(zone => !zone.Name.Contains(TOPPER_SUFFIX_IN_NAME)).ThenBy(zone => zone.OffsetY).ThenBy(zone => zone.OffsetX);
            // The list holds the distinct zone OffsetX values in ascending order; each value
            // groups the zones of one column.
            var offSetYCoordinates = printableZones.Select(z => z.OffsetX).Distinct().Select(i => i).OrderBy(i => i).ToList();
            // Each label content gets a full set of blocks, and labelIndex numbers them from 0 in
            // content order.
            foreach (var labelContent in region.LabelContents)
            {
                // Only shapes owned by the current label number are tested against the zones.
                var shapes = labelShapes.Where(l => l.OwnerLabelNumber == labelIndex);
                foreach (var offsetY in offSetYCoordinates)
                {
                    // Within a column the zones keep the topper-first, OffsetY, OffsetX order from
                    // the query above.
                    foreach (var printableZone in printableZones.Where(r => r.OffsetX == offsetY))
                    {
                        var block = new TerminalBlockPiece();
                        block.SetPitch((double)printableZone.Height.FromPartUnits(RulerUnit.Inches), RulerUnit.Inches);
                        block.Zones.Add(printableZone.Id);
                        // Chiclet blocks are never spacers; the topper flag comes from the zone
                        // name.
                        block.IsSpacerBlock = false;
                        block.IsTopper = printableZone.Name.Contains(TOPPER_SUFFIX_IN_NAME);
                        // The tolerance is a tenth of the zone height along one axis and a tenth
                        // of its width along the other.
                        var offSetX = printableZone.Height / 10;
                        var offSetY = printableZone.Width / 10;
                        // The chiclet offset is added to the zone start in the tests below,
                        // converted to part units.
                        var chicletOffSetX = TerminalBlockUtilities.GetChicletPartOffset(partInfo, printableZone);

                        // A text shape belongs to the zone when its rotated X lies from start +
                        // chiclet offset - tolerance up to start + chiclet offset + height, and
                        // its rotated Y lies from OffsetX - tolerance up to OffsetX + Width. For
                        // example, OffsetY 1000, height 2000 and a chiclet offset of 0 give an X
                        // range of 800 to 3000.
                        var textShapes = shapes.Where(s =>
                        {
                            if (s.RotatedBoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + chicletOffSetX.ToPartUnits(RulerUnit.Inches) - offSetX)
                            {
                                if (s.RotatedBoundsInInches.X.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + chicletOffSetX.ToPartUnits(RulerUnit.Inches) + printableZone.Height)
                                {
                                    if (s.RotatedBoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetX - offSetY)
                                    {
                                        if (s.RotatedBoundsInInches.Y.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetX + printableZone.Width)
                                        {
                                            return s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT);
                                        }
                                    }
                                }
                            }

                            return false;
                        });

                        // For SingleLine the axes swap and the unrotated BoundsInInches are used
                        // instead of the rotated bounds.
                        if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                        {
                            textShapes = shapes.Where(s =>
                            {
                                if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetY + chicletOffSetX.ToPartUnits(RulerUnit.Inches) - offSetX)
                                {
                                    if (s.BoundsInInches.Y.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetY + chicletOffSetX.ToPartUnits(RulerUnit.Inches) + printableZone.Height)
                                    {
                                        if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) >= printableZone.OffsetX - offSetY)
                                        {
                                            if (s.BoundsInInches.X.ToPartUnits(RulerUnit.Inches) <= printableZone.OffsetX + printableZone.Width)
                                            {
                                                return s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT);
                                            }
                                        }
                                    }
                                }

                                return false;
                            });
                        }

                        // Line one and line two are chosen the same way as in
                        // RestoreBlocksFromZones, and line one's AutoFit wins for IsFixedError.
                        if (textShapes.Any())
                        {
                            if (textShapes.Count() > 1)
                            {
                                textShapes = textShapes.OrderBy(s => s.BoundsInInches.Y).ToList();
                                if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                                {
                                    textShapes = textShapes.OrderBy(s => s.BoundsInInches.X).ToList();
                                }

                                var secondTextShape = textShapes.Last();
                                block.TextEntityTwo = secondTextShape.LabelEntity.ID;
                                if (secondTextShape is RichTextShape item)
                                {
                                    block.IsFixedError = item.AutoFit;
                                }
                            }

                            var firstTextShape = textShapes.First();
                            block.TextEntityOne = firstTextShape.LabelEntity.ID;
                            if (firstTextShape is RichTextShape richText)
                            {
                                block.IsFixedError = richText.AutoFit;
                            }
                        }

                        block.LabelIndex = labelIndex;
                        blockItems.Add(block);
                    }
                }

                labelIndex++;
            }

            // Every text entity returns to its recorded rotation. An entity missing from the
            // dictionary gets 0, since TryGetValue leaves the default value.
            RestoreRotationToChicletsTextEntities(label, rotations);
            rotations.Clear();
            SetRotationToImageEntities(label, oldImageRotation);
        }

        /// <summary>
        /// Updates the zones from blocks.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="blockItems">The block items.</param>
        public static void UpdateZonesFromBlocksPitchChange(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems, RulerUnit unitOfMeasure)
        {
            // Spacers and blocks with a customised length keep their size. The list is a snapshot,
            // so the collection can be re-indexed while it is looped.
            var blocks = blockItems.Where(b => !b.IsSpacerBlock && !b.IsCustomizedLength).ToList().ToList();
            foreach (var block in blocks)
            {
                // The index is looked up again in the live collection. Blocks are updated in
                // order, so each one starts from offsets already moved by the earlier updates.
                var index = blockItems.IndexOf(block);
                UpdateZones(partInfo, label, index, blockItems, unitOfMeasure);
            }

            // Icons are shown or hidden across the label based on the height of the first
            // printable zone.
            HideShowIconsByPartInfoWidth(partInfo, label);
        }

        /// <summary>
        /// Updates the separators.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="blockItems">The block items.</param>
        public static void UpdateSeparators(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Only non-spacer blocks have their separators redrawn.
            var blocks = blockItems.Where(b => !b.IsSpacerBlock).ToList().ToList();
            foreach (var block in blocks)
            {
                // A block's printable zone is the zone in its id list whose name has the printable
                // prefix; blocks without one are skipped.
                var printableZone = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT) && block.Zones.Contains(z.Id));
                if (printableZone != null)
                {
                    UpdateSeparatorsShapes(partInfo, label, printableZone, block);
                }
            }
        }

        /// <summary>
        /// Updates the zones from block pitch change.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="block">The block.</param>
        public static void UpdateZonesFromSpecificBlockPitchChange(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems, TerminalBlockPiece block, RulerUnit unitOfMeasure)
        {
            // IndexOf returns -1 for a block not in the collection, and ElementAt in UpdateZones
            // then throws ArgumentOutOfRangeException.
            var index = blockItems.IndexOf(block);
            UpdateZones(partInfo, label, index, blockItems, unitOfMeasure);
        }

        /// <summary>
        /// Gets the blocks text entities.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All text entities on the label</returns>
        public static IEnumerable<EntityBase> GetBlocksTextEntities(this Label label)
        {
            // The result is lazy, so each enumeration repeats the shape search across all labels.
            return GetBlocksTextShapes(label).Select(s => s.LabelEntity);
        }

        /// <summary>
        /// Gets the blocks text shapes.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All text shapes on the label</returns>
        public static IEnumerable<IShape> GetBlocksTextShapes(this Label label)
        {
            // Block text shapes are gathered from every label surface of the region, not only this
            // label. The Where is lazy, so each Count or Any below walks the list again.
            var shapes = label.GetShapesAllLabels()
                .Where(s => s.LabelEntity is not null && s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT));

            // Shapes have to find across all labels if they are multiple shapes selection
            if (shapes.Count() > 1)
            {
                // With several block text shapes and one selected, the first shape that has a
                // selection group has resizing turned off when that group is a multiple selection.
                // This side effect happens on every call.
                if (shapes.Any(x => x.IsSelected))
                {
                    var selectedShape = shapes.Where(a => a.SelectionGroup is not null).FirstOrDefault();
                    if (selectedShape.SelectionGroup.IsMultipleShapeSelection)
                    {
                        selectedShape.SelectionGroup.DisableResizing();
                    }
                }
            }

            return shapes;
        }

        /// <summary>
        /// Gets the length of the label.
        /// </summary>
        /// <param name="partInfo">The part info.</param>
        /// <param name="unitOfMeasure">The unit of measure.</param>
        /// <returns></returns>
        public static double GetLabelLength(this LabelPartInfo partInfo, RulerUnit unitOfMeasure)
        {
            // The part height is converted to the requested unit. Millimetres are rounded to one
            // decimal, for example 25.43 becomes 25.4; inches are returned unrounded.
            var height = (double)partInfo.Height.FromPartUnits(unitOfMeasure);
            if (unitOfMeasure == RulerUnit.Millimeters)
            {
                height = Math.Round(height, 1);
            }

            return height;
        }

        /// <summary>
        /// Gets the current text block control.
        /// </summary>
        /// <param name="shapeList">The shape list.</param>
        /// <returns>The selected text block shape</returns>
        public static IShape GetCurrentTextBlockControl(this IEnumerable<IShape> shapeList)
        {
            // Returns null when no selected shape carries the text-block prefix.
            return shapeList.FirstOrDefault(s => s.IsSelected && s.LabelEntity is not null && s.LabelEntity.Name.StartsWith(TEXT_BLOCK_NAME_ROOT));
        }

        /// <summary>
        /// Gets the name text block.
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        /// <returns>The entity name</returns>
        public static string GetNameTextBlock(int labelIndex, int index, int position)
        {
            // The name has the form TB_TEXT_BLOCK__label_index_position_timestamp. The plain
            // branch of GetZoneName adds an underscore after a root that already ends in one, and
            // IsSecondLineTextName reads the position from the segment before the timestamp.
            return GetZoneName(TEXT_BLOCK_NAME_ROOT, labelIndex, index, position, false, false);
        }

        /// <summary>
        /// Gets the name separator block.
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static string GetNameSeparatorBlock(int labelIndex, int index, TerminalBlockSeparatorPositionType position)
        {
            // The position word goes into the root (for example TB_SEPARATOR_BLOCK_TOPLEFT_) and
            // the position field is fixed at 1. Lookups later test the name with Contains on that
            // word.
            return GetZoneName(AddSeparatorPositionToSeparatorNameRoot(SEPARATOR_NAME_ROOT, position), labelIndex, index, 1, false, false);
        }

        /// <summary>
        /// Determines whether the specified label has block data.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        /// <param name="position">The position.</param>
        /// <returns>True if the block has data</returns>
        public static bool HasBlockData(this Label label, TerminalBlockPiece block, int position)
        {
            // With position -1 both lines are checked, and line two's result overwrites line one's
            // when line two exists and is rich text. In that case the answer reflects line two
            // alone.
            var returnValue = false;

            // Line one counts as having data when its rich text is neither null nor empty.
            if (position == -1 || position == FIRST_TEXT_ENTITY_POSITION)
            {
                var shape = GetBlocksTextShapes(label).FirstOrDefault(s => s.LabelEntity.ID == block.TextEntityOne);
                if (shape is not null && shape is RichTextShape richText)
                {
                    returnValue = !string.IsNullOrEmpty(richText.Value.Text);
                }
            }

            if (position == -1 || position == SECOND_TEXT_ENTITY_POSITION)
            {
                // Line two is checked only when the block has a second entity id.
                if (block.TextEntityTwo != Guid.Empty)
                {
                    var shape = GetBlocksTextShapes(label).FirstOrDefault(s => s.LabelEntity.ID == block.TextEntityTwo);
                    if (shape is not null && shape is RichTextShape richText)
                    {
                        returnValue = !string.IsNullOrEmpty(richText.Value.Text);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the block data.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static string GetBlockData(this Label label, TerminalBlockPiece block, int position)
        {
            var returnValue = string.Empty;

            // Any position other than FIRST_TEXT_ENTITY_POSITION reads line two. With no matching
            // rich text shape, the empty string is returned.
            var entityId = position == FIRST_TEXT_ENTITY_POSITION ? block.TextEntityOne : block.TextEntityTwo;

            var shape = GetBlocksTextShapes(label).FirstOrDefault(s => s.LabelEntity.ID == entityId);
            if (shape is not null && shape is RichTextShape richText)
            {
                returnValue = richText.Value.Text;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the block data bound.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        public static IDataBoundEntity GetBlockDataBound(this Label label, TerminalBlockPiece block, int position)
        {
            IDataBoundEntity returnValue = null;

            // Position 1 selects line one and anything else selects line two. The result is null
            // when no block text entity has that id or the entity is not data-bound.
            var entityId = position == FIRST_TEXT_ENTITY_POSITION ? block.TextEntityOne : block.TextEntityTwo;

            var entity = GetBlocksTextEntities(label).FirstOrDefault(s => s.ID == entityId);
            if (entity is not null && entity is IDataBoundEntity dataBoundEntity)
            {
                returnValue = dataBoundEntity;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the shape by entity identifier.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="EntityId">The entity identifier.</param>
        /// <returns></returns>
        public static IShape GetShapeByEntityId(this Label label, Guid EntityId)
        {
            // Unlike the block lookups, this searches only this label's own shapes, not every
            // label surface.
            return label.GetShapes().FirstOrDefault(s => s.LabelEntity.ID == EntityId);
        }

        /// <summary>
        /// Exposes the background inset constant; ShiftBlocks and UpdateSeparatorsShapes use it as
        /// the length of Tick separators.
        /// </summary>
        public static int SeparatorOffSet
        {
            get { return TerminalBlockPartInfoExtensions.BACKGROUND_ZONE_OFFSET_IN_PART_UNITS; }
        }

        /// <summary>
        /// Rotates the text entity.
        /// </summary>
        /// <param name="richTextBlock">The text block.</param>
        /// <param name="rotationDegree">The rotation degree.</param>
        public static void RotateTextEntity(this RichTextEntity richTextBlock, double rotationDegree)
        {
            // The anchor is set to the top-left before the rotation changes, so the Position
            // writes below refer to that corner.
            richTextBlock.SetRotationAnchorPoint(PositionPoint.LeftTop);
            // Width and height must swap when moving between a horizontal rotation (0 or 180) and
            // a vertical one (90 or 270). For example 0 to 90 swaps, while 90 to 270 or 0 to 180
            // do not.
            var needsWHSwapped = false;
            if (((richTextBlock.Rotation == 180.0 || richTextBlock.Rotation == 0.0) &&
                (rotationDegree == 90.0 || rotationDegree == 270.0))
                || ((richTextBlock.Rotation == 270.0 || richTextBlock.Rotation == 90.0) &&
                (rotationDegree == 0.0 || rotationDegree == 180.0))
            )
            {
                needsWHSwapped = true;
            }

            var previousRotation = richTextBlock.Rotation;
            // Must set the new rotation before setting the position.

            richTextBlock.Rotation = rotationDegree;
            // When leaving a non-zero rotation with a swap, the bounds are turned back by the old
            // angle around their centre, and the unrotated top-left becomes the position. This
            // handles, for example, going from 90 back to 0.
            if (previousRotation > 0 && needsWHSwapped)
            {
                // Get the central location after rotating backward in order to move the rotated bounds to the correct location.
                var bounds = richTextBlock.GetBounds();
                var center = bounds.GetCenter();
                var invertedBounds = new RotateTransform(-previousRotation, center.X, center.Y).TransformBounds(bounds);
                richTextBlock.Position = invertedBounds.TopLeft;
            }

            // The rotated bounds are read before width and height swap, so the entity is then
            // placed at the top-left corner of where it appeared.
            if (needsWHSwapped)
            {
                var originalHeight = richTextBlock.Height;
                var originalWidth = richTextBlock.Width;

                var rotatedBounds = richTextBlock.GetRotatedBounds();

                // Must set the new height and width values in order for the rotation to work correctly, based on the rotation settings determined above.
                richTextBlock.Height = originalWidth;
                richTextBlock.Width = originalHeight;

                // Set the new position to the upper left corner of the rotated bounds.
                richTextBlock.Position = rotatedBounds.TopLeft;
            }
        }

        /// <summary>
        /// Gets the default separator line thickness.
        /// </summary>
        /// <param name="sepataror">The sepataror.</param>
        /// <returns>The thickness of the line, for Shape of Line. We do not need it for Shape of Ticks or Fill</returns>
        public static double GetSeparatorLineThickness(TerminalBlockSeparatorType sepataror, double portSpacing)
        {
            // The thickness is 0.01 by default. A Fill separator on a pitch wider than 0.5625 gets
            // the excess as its thickness; for example, a pitch of 0.75 gives 0.1875, while a
            // pitch of exactly 0.5625 keeps 0.01. Callers in this file pass the pitch in inches.
            double thickness = DEFAULT_SEPARATOR_LINE_THICKNESS;
            if (sepataror.Equals(TerminalBlockSeparatorType.Fill) && portSpacing > TerminalBlockPartInfoExtensions.DEFAULT_STANDARD_PORT_WIDTH)
            {
                thickness = portSpacing - TerminalBlockPartInfoExtensions.DEFAULT_STANDARD_PORT_WIDTH;
            }

            return thickness;
        }

        /// <summary>
        /// Updates the single double line mode.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="label">The label.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="areTwoLines">if set to <c>true</c> [are two lines].</param>
        /// <param name="defaultProperties">The default properties.</param>
        public static void UpdateLineMode(this LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems, bool areTwoLines, DefaultProperties defaultProperties)
        {
            // The index counts non-spacer blocks across the whole collection and is not reset per
            // label; it goes into the rebuilt entity names.
            var index = 0;
            var blocks = blockItems.Where(b => !b.IsSpacerBlock).ToList().ToList();
            foreach (var block in blocks)
            {
                var printableZone = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT) && block.Zones.Contains(z.Id));

                // Renames and resizes line one and adds or removes line two for this block
                // according to areTwoLines.
                UpdateTextBlockShapes(partInfo, label.Region, label, printableZone, block, index, areTwoLines, defaultProperties);

                index++;
            }
        }

        /// <summary>
        /// Gets the text rect for text entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="position">The position.</param>
        /// <param name="offSetY">The off set y.</param>
        /// <param name="offSetX">The off set x.</param>
        /// <param name="textRectHeight">Height of the text rectangle.</param>
        /// <param name="textRectWidth">Width of the text rectangle.</param>
        /// <param name="numberOfLines">The number of lines.</param>
        /// <returns></returns>
        public static Rect GetTextRectForTextEntity(this LabelPartInfo partInfo, LabelZoneInfo printableZone, int position, double offSetY, double offSetX, int textRectHeight, int textRectWidth, int numberOfLines)
        {
            // The rectangle's long side runs along the block axis: from zone OffsetY plus offSetY,
            // with length textRectHeight. The cross axis starts at offSetX plus this line's
            // offset, with the line's height. Rotated90 puts the block axis on X; the other
            // orientations swap the two axes.
            Rect screenTextRect;
            if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
            {
                // The key is the line's offset already in inches, and the value is the per-line
                // height still in part units.
                var result = GetTextRectHeightByPositionAndNumberOfLines(position, textRectWidth, numberOfLines);
                var textHeight = result.Value;
                var offset = result.Key;

                screenTextRect = new Rect(
                    printableZone.OffsetY.PartDimensionInInches() + offSetY,
                    offSetX + offset,
                    textRectHeight.PartDimensionInInches(),
                    textHeight.PartDimensionInInches()
                );
            }
            else
            {
                var result = GetTextRectHeightByPositionAndNumberOfLines(position, textRectWidth, numberOfLines);
                var textHeight = result.Value;
                var offset = result.Key;

                screenTextRect = new Rect(
                    (offSetX + offset),
                    printableZone.OffsetY.PartDimensionInInches() + offSetY,
                    textHeight.PartDimensionInInches(),
                    textRectHeight.PartDimensionInInches()
                    );
            }

            return screenTextRect;
        }

        /// <summary>
        /// Gets the text rect for text entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="position">The position.</param>
        /// <param name="offSetX">The off set x.</param>
        /// <param name="textRectHeight">Height of the text rectangle.</param>
        /// <param name="textRectWidth">Width of the text rectangle.</param>
        /// <param name="numberOfLines">The number of lines.</param>
        /// <returns></returns>
        public static Rect GetTextRectForTextEntity(this LabelPartInfo partInfo, LabelZoneInfo printableZone, int position, double offSetX, int textRectHeight, int textRectWidth, int numberOfLines)
        {
            // Same rectangle with no extra shift along the block axis.
            return partInfo.GetTextRectForTextEntity(printableZone, position, 0, offSetX, textRectHeight, textRectWidth, numberOfLines);
        }

        /// <summary>
        /// Gets the label placement.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="labelIndex">Index of the label.</param>
        /// <returns></returns>
        public static LabelPlacementParam GetLabelPlacement(this LabelPartInfo partInfo, int labelIndex)
        {
            // The placement covers only the one label given. It runs left to right for Rotated90
            // output and right to left for every other orientation.
            return new LabelPlacementParam
            {
                StartLabelNumber = labelIndex,
                EndLabelNumber = labelIndex,
                EveryNLabels = 1,
                LabelProcessingDirection = partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees ? LabelProcessingDirection.LeftToRight : LabelProcessingDirection.RightToLeft,
                VerticalOverride = 1
            };
        }

        /// <summary>
        /// Setups the default values to text entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="defaultProperties">Default Properties to use</param>
        /// <returns></returns>
        public static RichTextEntity SetupDefaultValuesToTextEntity(this LabelPartInfo partInfo, RichTextEntity textEntity, Region region, DefaultProperties defaultProperties = null)
        {
            // Without defaults, auto-fit is turned off and text is centred horizontally, in every
            // paragraph, and vertically. With defaults, DefaultProperties.Apply sets them instead.
            if (defaultProperties == null)
            {
                textEntity.AutoFit = false;
                textEntity.Value.TextAlignment = System.Windows.TextAlignment.Center;
                foreach (RichTextParagraph paragraph in textEntity.Value.Paragraphs)
                {
                    paragraph.TextAlignment = System.Windows.TextAlignment.Center;
                }

                textEntity.VerticalTextAlignment = VerticalAlignment.Center;
            }
            else
            {
                defaultProperties.Apply(textEntity);
            }

            // The settings that follow are applied after the defaults, so they override anything
            // Apply set for size locking, movement, colour, border and wrapping.
            textEntity.CanVerticallyAutoSizeWithWrap = false;
            textEntity.CanMove = false;
            textEntity.CanResize = false;
            textEntity.PreserveOnEmptyText = true;
            textEntity.ForeColor = Colors.Black;
            textEntity.IsFixedSize = true;
            textEntity.DrawBorder = false;
            textEntity.BorderWidth = 0;
            textEntity.BorderColor = Colors.Transparent;
            textEntity.IsWrapText = false;
            // The IS_NEW tag and the parent region are set on every entity passed through here,
            // new or existing.
            textEntity.Tag = IS_NEW;
            textEntity.ParentRegion = region;
            return textEntity;
        }

        /// <summary>
        /// Setups the terminal block default properties to text entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="textEntity">The text entity.</param>
        /// <param name="region">The region.</param>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        /// <param name="isSpacer">Add printable or spacer zone.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="defaultProperties">The default properties</param>
        /// <returns></returns>
        public static RichTextEntity SetupTerminalBlockDefaultPropertiesToTextEntity(this LabelPartInfo partInfo, RichTextEntity textEntity, Region region, int labelIndex, int index, int position, bool isSpacer, double rotation, DefaultProperties defaultProperties = null)
        {
            // A fresh name with a new timestamp is built on every call, so re-running this on an
            // existing entity renames it.
            textEntity.Name = GetNameTextBlock(labelIndex, index, position);
            // Spacer text cannot be selected and carries the spacer data scheme id. Other text
            // gets the empty Guid.
            textEntity.CanSelect = !isSpacer;
            textEntity.DataSchemeId = isSpacer ? DEFAULT_SPACER_TYPE_ID : Guid.Empty;
            textEntity.Rotation = rotation;

            SetupDefaultValuesToTextEntity(partInfo, textEntity, region, defaultProperties);

            return textEntity;
        }

        /// <summary>
        /// Gets the name image block.
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <returns>The entity name</returns>
        public static string GetNameImageBlock(int labelIndex, int index)
        {
            // The position field is fixed at 1 for icon names.
            return GetZoneName(IMAGE_NAME_ROOT, labelIndex, index, 1, false, false);
        }

        /// <summary>
        /// Gets the blocks image entities.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All image entities finded on this label</returns>
        public static IEnumerable<EntityBase> GetBlocksImageEntities(this Label label)
        {
            return GetBlocksImageShapes(label).Select(s => s.LabelEntity);
        }

        /// <summary>
        /// Gets the blocks image shapes.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All image shapes finded on this label</returns>
        public static IEnumerable<IShape> GetBlocksImageShapes(this Label label)
        {
            // Like the text lookup, this searches every label surface of the region by the image
            // name prefix.
            return label.GetShapesAllLabels().Where(s => s.LabelEntity is not null && s.LabelEntity.Name.StartsWith(IMAGE_NAME_ROOT));
        }

        /// <summary>
        /// Rotates the image entity.
        /// </summary>
        /// <param name="imageEntity">The image entity.</param>
        /// <param name="rotationDegree">The rotation degree.</param>
        public static void RotateImageEntity(this ImageEntity imageEntity, double rotationDegree)
        {
            // Only 0 to 90 and 90 to 0 swap width and height; && binds tighter than ||, so the two
            // cases are tested separately. Unlike RotateTextEntity, no rotation anchor is set
            // here.
            var needsWHSwapped = imageEntity.Rotation == 0.0 && rotationDegree == 90.0 ||
                             imageEntity.Rotation == 90.0 && rotationDegree == 0.0;
            var previousRotation = imageEntity.Rotation;

            // Must set the new rotation before setting the position.
            imageEntity.Rotation = rotationDegree;
            // Going from 90 back to 0, the bounds are un-rotated around their centre to find the
            // unrotated top-left position.
            if (previousRotation > 0 && needsWHSwapped)
            {
                // Get the central location after rotating backward in order to move the rotated bounds to the correct location.
                var bounds = imageEntity.GetBounds();
                var center = bounds.GetCenter();
                var invertedBounds = new RotateTransform(-previousRotation, center.X, center.Y).TransformBounds(bounds);
                imageEntity.Position = invertedBounds.TopLeft;
            }

            // The rotated bounds are read before the swap, so the image is placed at the top-left
            // of where it appeared.
            if (needsWHSwapped)
            {
                var originalHeight = imageEntity.Height;
                var originalWidth = imageEntity.Width;

                var rotatedBounds = imageEntity.GetRotatedBounds();

                // Must set the new height and width values in order for the rotation to work correctly, based on the rotation settings determined above.
                imageEntity.Height = originalWidth;
                imageEntity.Width = originalHeight;

                // Set the new position to the upper left corner of the rotated bounds.
                imageEntity.Position = rotatedBounds.TopLeft;
            }
        }

        /// <summary>
        /// Updates the images in rotation.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="blockItems">The block items.</param>
        public static void UpdateImagesInRotation(this LabelPartInfo partInfo, Label label,  ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Icons are repositioned for non-spacer blocks that still have a printable zone.
            var blocks = blockItems.Where(b => !b.IsSpacerBlock).ToList().ToList();
            foreach (var block in blocks)
            {
                var printableZone = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT) && block.Zones.Contains(z.Id));
                if (printableZone != null)
                {
                    // The zone height is passed as the width along the block axis.
                    UpdateImageShapeInRotation(label, partInfo, printableZone, block, printableZone.Height);
                }
            }
        }

        /// <summary>
        /// Updates the zones.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="label">The label.</param>
        /// <param name="index">The index.</param>
        /// <param name="blockItems">The block items.</param>
        public static void UpdateZones(LabelPartInfo partInfo, Label label, int index, ObservableCollection<TerminalBlockPiece> blockItems, RulerUnit unitOfMeasure)
        {
            // ElementAt throws for an index outside the collection.
            var block = blockItems.ElementAt(index);
            // The pitch in the unit given is converted to part units and truncated. The block must
            // already hold its new pitch when this runs.
            var blockWidth = unitOfMeasure == RulerUnit.Inches ? (int)block.PitchInInch.ToPartUnits(unitOfMeasure) : (int)block.PitchInMillimeter.ToPartUnits(unitOfMeasure);

            // Same inset rule as AddZones: 393 at 2500 units or more, otherwise a tenth of the
            // width.
            var offset = BACKGROUND_ZONE_OFFSET_IN_PART_UNITS;
            if (blockWidth < 2500)
            {
                offset = blockWidth / 10;
            }

            // The start is the sum of the current heights of the blocks before this one, so
            // earlier resizes are already counted.
            var offSetY = partInfo.GetStartXOffSetBlock(index, blockItems);

            var printableZone = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT) && block.Zones.Contains(z.Id));
            if (printableZone != null)
            {
                var defaultPrintableZone = partInfo.Zones.FirstOrDefault(z => z.Name == DEFAULT_PRINTABLE_ZONE_NAME);

                // The variable holds the change in height, new minus old. For example, 2000
                // growing to 2500 gives 500, and later blocks then move 500 forward.
                var oldWidth = blockWidth - printableZone.Height;
                printableZone.Height = blockWidth;
                // The zone takes OffsetX from the template zone, or 0 when there is none, and
                // moves to the freshly summed start.
                printableZone.OffsetX = defaultPrintableZone?.OffsetX ?? 0;
                printableZone.OffsetY = offSetY;

                // The background zone is resized with the same inset rule and re-centred inside
                // the block.
                var nonPrintableZone = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(NON_PRINTABLE_ZONE_NAME_ROOT) && block.Zones.Contains(z.Id));
                if (nonPrintableZone != null)
                {
                    nonPrintableZone.Height = blockWidth - offset * 2;
                    nonPrintableZone.OffsetX = -393; // Hardcoded because of left and right side needed offset
                    nonPrintableZone.OffsetY = offSetY + offset;
                }

                // Entities are refitted only after the zone geometry is updated, because each
                // update reads the zone's new offsets and height.
                UpdateTextShape(label, partInfo, printableZone, block, blockWidth);
                UpdateSeparatorsShapes(partInfo, label, printableZone, block);
                UpdateImageShape(label, partInfo, printableZone, block, blockWidth);

                // Fix topper shift
                ShiftBlocks(partInfo, label.Region, index + 1, oldWidth, blockItems);
                // The part height is recomputed after the shift so it includes the resized zone.
                AdjustLabelSize(partInfo);
            }
        }

        /// <summary>
        /// Sets the screen visibility of block icons. The loop returns at the first icon already in
        /// the requested state, so icons after it are not visited.
        /// </summary>
        public static void HideOrShowImageShapes(this Label label, bool canShowImageOnScreen)
        {
            foreach (var imageShape in GetBlocksImageShapes(label))
            {
                if (imageShape.LabelEntity.CanShowOnScreen == canShowImageOnScreen)
                {
                    return;
                }

                imageShape.LabelEntity.CanShowOnScreen = canShowImageOnScreen;
                (imageShape as UIElement).Visibility = canShowImageOnScreen ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Hides the block icons on layout preview.
        /// </summary>
        /// <param name="region">The label.</param>
        public static void HideBlockIconsOnLayoutPreview(this Region region)
        {
            // Every image entity in the region is hidden on screen, not only those named as block
            // icons.
            foreach (ImageEntity imageShape in region.LabelEntities.OfType<ImageEntity>())
            {
                imageShape.CanShowOnScreen = false;
            }
        }

        /// <summary>
        /// Adds the image entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="region">The region.</param>
        /// <param name="index">The index.</param>
        /// <param name="isSpacer">Add printable or spacer zone.</param>
        /// <param name="blockItems">The list with all blocks</param>
        /// <param name="labelIndex">The index of label</param>
        /// <returns></returns>
        public static Guid AddImageEntity(this LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region, int index, bool isSpacer, ObservableCollection<TerminalBlockPiece> blockItems, int labelIndex)
        {
            // Returns the empty Guid, creating nothing, when icons are off or the block is a
            // spacer.
            if (ShowPortIconOnLabel && !isSpacer)
            {
                var offSetX = 0.0;
                var labelPlacement = partInfo.GetLabelPlacement(labelIndex);

                // The icon's cross-axis start comes from the template zone when present, otherwise
                // from this zone's OffsetX.
                var mainPrintableZone = partInfo.Zones.FirstOrDefault(z => z.Name == DEFAULT_PRINTABLE_ZONE_NAME);
                if (mainPrintableZone != null)
                {
                    offSetX = mainPrintableZone.OffsetX.PartDimensionInInches();
                }
                else
                {
                    offSetX = printableZone.OffsetX.PartDimensionInInches();
                }

                var whitdth = printableZone.Width;
                var height = printableZone.Height;
                var iconheight = DEFAULT_ICON_HEIGHT_VALUE;
                var bitmapImageObject = new BitmapImage(new Uri(PATCH_PANEL_PORT_GRAPHIC_PATH, UriKind.Absolute));
                // The icon rectangle depends on orientation; see GetImageRectForImageEntity. The
                // rotation is 0 for Rotated90 output and 90 otherwise.
                var imageRect = partInfo.GetImageRectForImageEntity(printableZone, offSetX, height, whitdth, iconheight);
                var rotation = TerminalBlockPartInfoExtensions.GetRotationForImageEntity(imageRect, region, partInfo.OutputOrientation);
                // The image is loaded from the packed port bitmap and named with the label and
                // block index.
                var imageEntity = MakeCoreEntities.CreateImage(region, imageRect, string.Empty, true);
                imageEntity.Load(bitmapImageObject, string.Empty);
                imageEntity.Name = GetNameImageBlock(labelIndex, index);

                // Icons are guides on screen: they cannot be selected, moved or printed, and keep
                // their colours.
                imageEntity.CanSelect = false;
                imageEntity.CanPrint = false;
                imageEntity.CanMove = false;
                imageEntity.MonochormizeImage = false;
                RotateImageEntity(imageEntity, rotation);
                // index is the block's position among this label's blocks, so the caller must add
                // the block before calling. An index beyond that list throws.
                var items = blockItems.Where(b => b.LabelIndex == labelIndex).ToList();
                items[index].ImageEntity = imageEntity.ID;

                // The icon is hidden on screen when the block pitch is under 0.5625 inch.
                imageEntity.CanShowOnScreen = !(items[index].PitchInInch < DEFAULT_STANDARD_PORT_WIDTH);

                // The entity is placed on the one label given by labelIndex.
                MakeCoreEntities.AddEntityToRegion(imageEntity, region, labelPlacement);
                return imageEntity.ID;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Restores the separators.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="label">The label.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="region">The region.</param>
        public static void RestoreSeparators(LabelPartInfo partInfo, Label label, ObservableCollection<TerminalBlockPiece> blockItems, Region region)
        {
            // Separators of non-spacer blocks are deleted from the label and the id lists replaced
            // with empty ones. Spacer blocks keep theirs.
            var blocks = blockItems.Where(b => !b.IsSpacerBlock).ToList();
            foreach (var block in blocks)
            {
                RemoveSeparatorsShapes(label, block);
                block.Separators = new ObservableCollection<Guid>();
            }

            // The index restarts at 0 whenever LabelIndex rises, which assumes the blocks are
            // grouped by label in ascending order.
            var index = 0;
            var currentLabelIndex = 0;
            foreach (var block in blockItems)
            {
                if (block.LabelIndex > currentLabelIndex)
                {
                    index = 0;
                    currentLabelIndex = block.LabelIndex;
                }

                // Every block with a printable zone, spacers included, is passed to AddSeparators
                // with its spacer flag and separator type, and only those blocks advance the
                // index.
                var printableZone = partInfo.Zones.FirstOrDefault(z => block.Zones.Contains(z.Id) && z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT));
                if (printableZone != null)
                {
                    TerminalBlockUtilities.AddSeparators(partInfo, printableZone, region, index, block.IsSpacerBlock, block.SeparatorType, blockItems, block.LabelIndex);
                    index++;
                }
            }
        }

        /// <summary>
        /// Add zone when adding chicklets.
        /// </summary>
        /// <param name="printableZoneBase"></param>
        /// <param name="partInfo"></param>
        /// <param name="insertionIndex"></param>
        /// <param name="blockItems"></param>
        /// <param name="unitOfMeasure"></param>
        /// <param name="isSpacer"></param>
        public static void AddZones(this LabelZoneInfo printableZoneBase, LabelPartInfo partInfo, int insertionIndex, ObservableCollection<TerminalBlockPiece> blockItems, RulerUnit unitOfMeasure, bool isSpacer, int labelNumber)
        {
            // The zone is used as it is when its name already contains TOPPER or has the printable
            // prefix. Otherwise it is replaced by a copy with a printable-prefixed name and a new
            // id.
            var printableZone = printableZoneBase;
            if (!printableZoneBase.Name.Contains(TOPPER_SUFFIX_IN_NAME) && !printableZoneBase.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT))
            {
                // A name whose first letter is T marks the copy as a topper.
                var isTopper = printableZone.Name.Substring(0, 1) == TOPPER_START_LETTER_NAME;
                // The new name uses label index 0 and the insertion position as index.
                var printableZoneName = GetNamePrintableZone(0, insertionIndex, isSpacer, isTopper);
                printableZone = new LabelZoneInfo(Guid.NewGuid(), printableZoneName)
                {
                    Shape = printableZoneBase.Shape,
                    ZoneType = printableZoneBase.ZoneType,
                    Height = printableZoneBase.Height,
                    Width = printableZoneBase.Width,
                    OffsetX = printableZoneBase.OffsetX,
                    OffsetY = printableZoneBase.OffsetY,
                    CornerRadius = printableZoneBase.CornerRadius,
                    LabelSide = printableZoneBase.LabelSide,
                    UserEditable = printableZoneBase.UserEditable,
                };

                // The original zone is removed and its renamed copy added, so block.Zones below
                // holds the copy's id.
                partInfo.Zones.Remove(printableZoneBase);
                partInfo.AddZone(printableZone);
            }

            // The zone height is read as inches and passed to SetPitch as inches.
            var inches = TerminalBlockUnitOfMeasureExtensions.FromPartUnits(printableZone.Height, RulerUnit.Inches);
            // The block's pitch comes from the zone height converted to inches.
            var block = new TerminalBlockPiece();
            block.SetPitch(inches, RulerUnit.Inches);
            block.Zones.Add(printableZone.Id);
            block.IsSpacerBlock = isSpacer;
            // Unlike the other AddZones, the label number is taken from the caller.
            block.LabelIndex = labelNumber;
            // The topper flag comes from the final zone name containing TOPPER.
            block.IsTopper = printableZone.Name.Contains(TOPPER_SUFFIX_IN_NAME);

            // No shift or part resize happens here; chiclet zones keep the offsets they were
            // given.
            AddBlockToList(insertionIndex, blockItems, block);
        }

        /// <summary>
        /// Gets the matrix dimension for rigid part.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <returns></returns>
        public static Tuple<int, int> GetMatrixDimensionForRigidPart(this LabelPartInfo partInfo)
        {
            // Topper zones give the column count and the printable total divided by it gives the
            // rows, in integer division. For example, 12 printable zones with 3 toppers give (4,
            // 3).
            var printableZones = partInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable);
            var toppersCount = printableZones.Count(z => z.Name.Contains(TOPPER_SUFFIX_IN_NAME));

            // Returns null when there are no toppers, which also avoids dividing by zero.
            if (toppersCount == 0)
            {
                return null;
            }

            return new Tuple<int, int>(printableZones.Count() / toppersCount, toppersCount); // rows, columns
        }

        /// <summary>
        /// Gets the name non printable zone.
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private static string GetNameNonPrintableZone(int labelIndex, int index)
        {
            // The position field is fixed at 1, and neither spacer nor topper is set.
            return GetZoneName(NON_PRINTABLE_ZONE_NAME_ROOT, labelIndex, index, 1, false, false);
        }

        /// <summary>
        /// Gets the name printable zone.
        /// </summary>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <param name="isSpacer">Add printable or spacer zone.</param>
        /// <param name="isTopper">Whether is a label with topper.</param>
        /// <returns></returns>
        private static string GetNamePrintableZone(int labelIndex, int index, bool isSpacer, bool isTopper)
        {
            // Spacer and topper flags become name words after the root; the position field is
            // fixed at 1.
            return GetZoneName(PRINTABLE_ZONE_NAME_ROOT, labelIndex, index, 1, isSpacer, isTopper);
        }

        /// <summary>
        /// Tells whether a text block name carries the second line position.
        /// </summary>
        private static bool IsSecondLineTextName(string name)
        {
            // The timestamp is the last underscore-separated segment and contains no underscores,
            // so the one before it is the position. For example, TB_TEXT_BLOCK__0_3_2_stamp has
            // "2" there.
            var parts = name.Split('_');
            return parts.Length > 1 && parts[parts.Length - 2] == SECOND_TEXT_ENTITY_POSITION.ToString();
        }

        /// <summary>
        /// Gets the name of the zone.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="labelIndex">Index of the label.</param>
        /// <param name="index">The index.</param>
        /// <param name="position">The position.</param>
        /// <param name="isSpacer">Add printable or spacer zone.</param>
        /// <param name="isTopper">Whether is a label with topper.</param>
        /// <returns></returns>
        private static string GetZoneName(string root, int labelIndex, int index, int position, bool isSpacer, bool isTopper)
        {
            // Names are root, optional SPACER/TOPPER words, label index, index, position and a
            // millisecond timestamp, joined by underscores.
            var returnValue = string.Empty;
            // Must include data-time "now" for guarantee uniqueness of object name
            var dateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            // A single & on two bools evaluates both sides and gives the same result as &&.
            if (isSpacer & isTopper)
            {
                // For example, the printable root with both flags gives
                // TB_PRINTABLE_ZONE_SPACER_TOPPER_0_5_1_stamp.
                returnValue = $"{root}{SPACER_SUFIX_IN_NAME}_{TOPPER_SUFFIX_IN_NAME}_{labelIndex}_{index}_{position}_{dateTime}";
            }
            else if (isSpacer && !isTopper)
            {
                returnValue = $"{root}{SPACER_SUFIX_IN_NAME}_{labelIndex}_{index}_{position}_{dateTime}";
            }
            else if (!isSpacer & isTopper)
            {
                returnValue = $"{root}{TOPPER_SUFFIX_IN_NAME}_{labelIndex}_{index}_{position}_{dateTime}";
            }
            else
            {
                // This branch adds an underscore after the root, so roots ending in _ produce a
                // double underscore, as in TB_PRINTABLE_ZONE__0_5_1_stamp.
                returnValue = $"{root}_{labelIndex}_{index}_{position}_{dateTime}";
            }

            // Default
            return returnValue;
        }

        /// <summary>
        /// Gets the with from block.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="block">The block.</param>
        /// <returns></returns>
        private static int GetWithFromBlock(this LabelPartInfo partInfo, TerminalBlockPiece block)
        {
            // A block's length along the layout axis is its printable zone height. The result is 0
            // for a null part or block, or a block without a printable zone.
            var result = 0;
            if (partInfo is not null && block is not null)
            {
                var printableZone = partInfo.Zones.FirstOrDefault(z => block.Zones.Contains(z.Id) && z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT));
                if (printableZone is not null)
                {
                    result += printableZone.Height;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the start offset of the block at the insertion index.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="insertionIndex">Index of the block.</param>
        /// <param name="blockItems">The block items.</param>
        /// <returns></returns>
        private static int GetStartXOffSetBlock(this LabelPartInfo partInfo, int insertionIndex, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Take with an index past the end sums every block, and an index of 0 or less sums
            // none, giving 0.
            var offSetY = 0;
            foreach (var block in blockItems.Take(insertionIndex))
            {
                offSetY += partInfo.GetWithFromBlock(block);
            }

            return offSetY;
        }

        /// <summary>
        /// Adds the block to list.
        /// </summary>
        /// <param name="insertionIndex">Index of the insertion.</param>
        /// <param name="blockItems">The block items.</param>
        /// <param name="block">The block.</param>
        private static void AddBlockToList(int insertionIndex, ObservableCollection<TerminalBlockPiece> blockItems, TerminalBlockPiece block)
        {
            // Insert is used only for positions inside the list; positions at or past the end
            // append.
            var count = blockItems.Count();
            if (insertionIndex < count)
            {
                blockItems.Insert(insertionIndex, block);
            }
            else
            {
                blockItems.Add(block);
            }
        }

        /// <summary>
        /// Adjusts the size of the label.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        private static void AdjustLabelSize(this LabelPartInfo partInfo)
        {
            // The part height is the sum of the printable-prefixed zone heights, spacers included;
            // the template zone is left out by its name.
            var partHeight = partInfo.Zones.Where(z => z.Name.StartsWith(TerminalBlockPartInfoExtensions.PRINTABLE_ZONE_NAME_ROOT)).Sum(z => z.Height);

            partInfo.Height = partHeight;
            // The part's left unprintable margin is set to the fixed value 196 on every resize.
            partInfo.UnPrintableLeft = 196;
        }

        /// <summary>
        /// Shifts the blocks.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="region">The region.</param>
        /// <param name="index">The index.</param>
        /// <param name="width">The width.</param>
        /// <param name="blockItems">The block items.</param>
        private static void ShiftBlocks(LabelPartInfo partInfo, Region region, int index, int width, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Nothing moves when index is negative or past the last block, for example when the
            // change affects the final block.
            var maxBlocks = blockItems.Count - 1;
            if (index >= 0 && index <= maxBlocks)
            {
                for (var blockIndex = index; blockIndex <= maxBlocks; blockIndex++)
                {
                    var block = blockItems.ElementAtOrDefault(blockIndex);
                    if (block is not null)
                    {
                        // Every zone the block owns, printable and background, moves by width
                        // along OffsetY.
                        foreach (var zone in block.Zones)
                        {
                            var partZone = partInfo.Zones.FirstOrDefault(z => z.Id == zone);
                            if (partZone is not null)
                            {
                                partZone.OffsetY += width;
                            }
                        }

                        // The moved printable zone is used to reposition the block's entities at
                        // its new place.
                        var printableZone = partInfo.Zones.FirstOrDefault(z => block.Zones.Contains(z.Id) && z.Name.StartsWith(TerminalBlockPartInfoExtensions.PRINTABLE_ZONE_NAME_ROOT));
                        if (printableZone is not null)
                        {
                            var textEntityOne = region.LabelEntities.FirstOrDefault(le => le.ID == block.TextEntityOne);
                            if (textEntityOne is not null)
                            {
                                var isRotated = textEntityOne.Rotation == 90 || textEntityOne.Rotation == 270;
                                // Horizontal line-one text is placed at the zone origin as
                                // (OffsetY, OffsetX); SingleLine output swaps these to (OffsetX,
                                // OffsetY).
                                var newPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                                if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine && !isRotated)
                                {
                                    newPosition = new Point(printableZone.OffsetX.FromPartUnits(RulerUnit.Inches), printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                                }

                                // Vertical text is instead moved from its own position: its
                                // rotated bounds are turned by its rotation around their centre,
                                // and the top-left is shifted by width, on X for Rotated90 output
                                // and on Y otherwise.
                                if (textEntityOne.Rotation == 90 || textEntityOne.Rotation == 270)
                                {
                                    var rotatedBounds = textEntityOne.GetRotatedBounds();
                                    var center = rotatedBounds.GetCenter();
                                    var bounds = new RotateTransform(textEntityOne.Rotation, center.X, center.Y).TransformBounds(rotatedBounds);
                                    newPosition = bounds.TopLeft;
                                    if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                    {
                                        newPosition.X += width.FromPartUnits(RulerUnit.Inches);
                                    }
                                    else
                                    {
                                        newPosition.Y += width.FromPartUnits(RulerUnit.Inches);
                                    }
                                }

                                textEntityOne.Position = newPosition;
                            }

                            if (block.TextEntityTwo != Guid.Empty)
                            {
                                var textEntityTwo = region.LabelEntities.FirstOrDefault(le => le.ID == block.TextEntityTwo);
                                if (textEntityTwo is not null)
                                {
                                    var isRotated = textEntityTwo.Rotation == 90 || textEntityTwo.Rotation == 270;
                                    // Line two keeps its cross-axis coordinate and takes only the
                                    // zone start on the block axis.
                                    var newPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), textEntityTwo.Position.Y);
                                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine && !isRotated)
                                    {
                                        newPosition = new Point(textEntityTwo.Position.X, printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                                    }

                                    if (textEntityTwo.Rotation == 90 || textEntityTwo.Rotation == 270)
                                    {
                                        var rotatedBounds = textEntityTwo.GetRotatedBounds();
                                        var center = rotatedBounds.GetCenter();
                                        var bounds = new RotateTransform(textEntityTwo.Rotation, center.X, center.Y).TransformBounds(rotatedBounds);
                                        newPosition = bounds.TopLeft;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            newPosition.X += width.FromPartUnits(RulerUnit.Inches);
                                        }
                                        else
                                        {
                                            newPosition.Y += width.FromPartUnits(RulerUnit.Inches);
                                        }
                                    }

                                    textEntityTwo.Position = newPosition;
                                }
                            }

                            // The separator length is the full zone width for Line and Fill, 393
                            // for Tick, and 0 for any other type.
                            var lengthOff = 0;
                            switch (block.SeparatorType)
                            {
                                case TerminalBlockSeparatorType.Line:
                                    lengthOff = printableZone.Width;
                                    break;
                                case TerminalBlockSeparatorType.Tick:
                                    lengthOff = SeparatorOffSet;
                                    break;
                                case TerminalBlockSeparatorType.Fill:
                                    lengthOff = printableZone.Width;
                                    break;
                            }

                            // The thickness is computed from the zone height in inches, so Fill
                            // separators grow with pitch.
                            var height = (double)printableZone.Height.FromPartUnits(RulerUnit.Inches);
                            var lineThickness = TerminalBlockPartInfoExtensions.GetSeparatorLineThickness(block.SeparatorType, height);

                            // Separators are placed by the position word in their name. Top-left
                            // goes to the zone start, top-right to the zone end, and the bottom
                            // variants to the far side minus the separator length.
                            foreach (var separatorId in block.Separators)
                            {
                                var entity = region.LabelEntities.FirstOrDefault(e => e.ID == separatorId);
                                if (printableZone is not null && entity is not null)
                                {
                                    // The cast gives null for entities that are not polyline
                                    // entities.
                                    var separatorLine = entity as PolyPolyLineEntity;
                                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_TOPLEFT))
                                    {
                                        Point position;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            position = new Point(printableZone.OffsetY.PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                                        }
                                        else
                                        {
                                            position = new Point(printableZone.OffsetX.PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                                        }

                                        separatorLine.Position = position;
                                        separatorLine.LineThickness = lineThickness;
                                    }

                                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_BUTTONLEFT))
                                    {
                                        Point position;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            position = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches());
                                        }
                                        else
                                        {
                                            position = new Point((printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                                        }

                                        separatorLine.Position = position;
                                        separatorLine.LineThickness = lineThickness;
                                    }

                                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_TOPRIGHT))
                                    {
                                        Point position;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            position = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                                        }
                                        else
                                        {
                                            position = new Point(printableZone.OffsetX.PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                                        }

                                        separatorLine.Position = position;
                                        separatorLine.LineThickness = lineThickness;
                                    }

                                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_BUTTONRIGHT))
                                    {
                                        Point position;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            position = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches());
                                        }
                                        else
                                        {
                                            position = new Point((printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                                        }

                                        separatorLine.Position = position;
                                        separatorLine.LineThickness = lineThickness;
                                    }
                                }
                            }

                            // The icon goes past the zone's far edge on the cross axis, or to a
                            // negative X for unrotated SingleLine. An icon at 90 degrees is
                            // instead moved from its bounds by width; its screen visibility is
                            // then re-evaluated from the pitch.
                            if (block.ImageEntity != Guid.Empty)
                            {
                                var imageEntity = region.LabelEntities.FirstOrDefault(le => le.ID == block.ImageEntity);
                                if (imageEntity is not null)
                                {
                                    var isRotated = imageEntity.Rotation == 90;
                                    var newPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine && !isRotated)
                                    {
                                        newPosition = new Point((printableZone.Height.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches)) * -1, printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                                    }

                                    if (imageEntity.Rotation == 90)
                                    {
                                        var rotatedBounds = imageEntity.GetRotatedBounds();
                                        var center = rotatedBounds.GetCenter();
                                        var bounds = new RotateTransform(imageEntity.Rotation, center.X, center.Y).TransformBounds(rotatedBounds);
                                        newPosition = bounds.TopLeft;
                                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                                        {
                                            newPosition.X += width.FromPartUnits(RulerUnit.Inches);
                                        }
                                        else
                                        {
                                            newPosition.Y += width.FromPartUnits(RulerUnit.Inches);
                                        }
                                    }

                                    imageEntity.Position = newPosition;
                                    imageEntity.CanShowOnScreen = !(block.PitchInInch < DEFAULT_STANDARD_PORT_WIDTH);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the separator position to separator name root.
        /// </summary>
        /// <param name="nameRoot">The name root.</param>
        /// <param name="position">The position.</param>
        /// <returns></returns>
        private static string AddSeparatorPositionToSeparatorNameRoot(string nameRoot, TerminalBlockSeparatorPositionType position)
        {
            // Unknown position values leave the root unchanged, so the name gets no position word.
            var returnValue = nameRoot;
            switch (position)
            {
                case TerminalBlockSeparatorPositionType.TopLeft:
                    returnValue = $"{nameRoot}{SEPARATOR_SUFIX_POSITION_TOPLEFT}_";
                    break;
                case TerminalBlockSeparatorPositionType.ButtonLeft:
                    returnValue = $"{nameRoot}{SEPARATOR_SUFIX_POSITION_BUTTONLEFT}_";
                    break;
                case TerminalBlockSeparatorPositionType.TopRight:
                    returnValue = $"{nameRoot}{SEPARATOR_SUFIX_POSITION_TOPRIGHT}_";
                    break;
                case TerminalBlockSeparatorPositionType.ButtonRight:
                    returnValue = $"{nameRoot}{SEPARATOR_SUFIX_POSITION_BUTTONRIGHT}_";
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Removes the text shape.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        private static void RemoveTextShape(Label label, TerminalBlockPiece block)
        {
            // Line two is removed only when the block has one.
            RemoveShapeFromLabel(label, block.TextEntityOne);
            if (block.TextEntityTwo != Guid.Empty)
            {
                RemoveShapeFromLabel(label, block.TextEntityTwo);
            }
        }

        /// <summary>
        /// Looks for the entity in each label content in turn, deletes the first match with its
        /// data scheme and stops. Returns false when the region is null or nothing matches.
        /// </summary>
        private static bool RemoveShapeFromLabel(Label label, Guid entityId)
        {
            bool isRemoved = false;
            var region = label.Region;
            if (region != null)
            {
                foreach (var labelContent in region.LabelContents)
                {
                    var entityToRemove = labelContent.LabelEntities.FirstOrDefault(e => e.ID == entityId);
                    if (entityToRemove != null)
                    {
                        region.DeleteEntityAndDataScheme(entityToRemove, false);
                        isRemoved = true;
                        break;
                    }
                }
            }

            return isRemoved;
        }

        /// <summary>
        /// Removes the separators shapes.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        private static void RemoveSeparatorsShapes(Label label, TerminalBlockPiece block)
        {
            // The ids stay in block.Separators; callers either drop the block or replace the list
            // afterwards.
            foreach (var separatorId in block.Separators)
            {
                RemoveShapeFromLabel(label, separatorId);
            }
        }

        /// <summary>
        /// Updates the text shape.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="block">The block.</param>
        /// <param name="widthInPartUnits">The width in part units.</param>
        private static void UpdateTextShape(Label label, LabelPartInfo partInfo, LabelZoneInfo printableZone, TerminalBlockPiece block, int widthInPartUnits)
        {
            // Text is turned to rotation 0 before resizing so width, height and position are set
            // in the unrotated frame, then turned back.
            var texts = GetBlocksTextEntities(label);

            if (texts.FirstOrDefault(e => e.ID == block.TextEntityOne) is RichTextEntity textBlock)
            {
                var originalRotation = textBlock.Rotation;
                if (originalRotation != 0)
                {
                    textBlock.RotateTextEntity(0);
                }

                // Line one starts at the zone origin as (OffsetY, OffsetX), swapped for SingleLine
                // output.
                var textPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                var blockWidthInches = widthInPartUnits.PartDimensionInInches();
                var blockHeightInches = textBlock.Height;

                if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                {
                    textPosition = new Point(printableZone.OffsetX.FromPartUnits(RulerUnit.Inches), printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                    blockHeightInches = textBlock.Width;
                }

                // For Rotated90 the width becomes the new pitch and the height is kept; otherwise
                // the kept cross-axis size goes to width and the pitch goes to height.
                textBlock.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
                textBlock.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
                textBlock.Position = textPosition;
                if (originalRotation != 0)
                {
                    textBlock.RotateTextEntity(originalRotation);
                }
            }

            if (block.TextEntityTwo != Guid.Empty)
            {
                if (texts.FirstOrDefault(e => e.ID == block.TextEntityTwo) is RichTextEntity textBlockTwo)
                {
                    var originalRotation = textBlockTwo.Rotation;
                    if (originalRotation != 0)
                    {
                        textBlockTwo.RotateTextEntity(0);
                    }

                    // Line two keeps its cross-axis coordinate and is resized the same way as line
                    // one.
                    var textPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), textBlockTwo.Position.Y);
                    var blockWidthInches = widthInPartUnits.PartDimensionInInches();
                    var blockHeightInches = textBlockTwo.Height;

                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        textPosition = new Point(textBlockTwo.Position.X, printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                        blockHeightInches = textBlockTwo.Width;
                    }

                    textBlockTwo.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
                    textBlockTwo.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
                    textBlockTwo.Position = textPosition;
                    if (originalRotation != 0)
                    {
                        textBlockTwo.RotateTextEntity(originalRotation);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the separators shapes.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="block">The block.</param>
        private static void UpdateSeparatorsShapes(LabelPartInfo partInfo, Label label, LabelZoneInfo printableZone, TerminalBlockPiece block)
        {
            // Separators are redrawn by rewriting the two endpoints of their first polyline, not
            // by moving the entity.
            var separators = GetBlocksSeparatorsEntities(label);
            var lengthOff = 0;
            switch (block.SeparatorType)
            {
                case TerminalBlockSeparatorType.Line:
                    lengthOff = printableZone.Width;
                    break;
                case TerminalBlockSeparatorType.Tick:
                    lengthOff = SeparatorOffSet;
                    break;
                case TerminalBlockSeparatorType.Fill:
                    lengthOff = printableZone.Width;
                    break;
            }

            var height = (double)printableZone.Height.FromPartUnits(RulerUnit.Inches);
            var lineThickness = TerminalBlockPartInfoExtensions.GetSeparatorLineThickness(block.SeparatorType, height);

            foreach (var separatorId in block.Separators)
            {
                var entity = separators.FirstOrDefault(e => e.ID == separatorId);
                if (entity is not null)
                {
                    var separatorLine = entity as PolyPolyLineEntity;
                    // Both endpoints start at the origin and are set only when the name carries a
                    // position word.
                    var pointto = new Point(0, 0);
                    var pointfrom = new Point(0, 0);
                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_TOPLEFT))
                    {
                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                        {
                            pointfrom = new Point(printableZone.OffsetY.PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                            pointto = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + lengthOff).PartDimensionInInches());
                        }
                        else
                        {
                            // The top-left segment in the default orientation runs from (OffsetX,
                            // OffsetY) to (OffsetX + length, OffsetY), across the zone start.
                            pointfrom = new Point(printableZone.OffsetX.PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetX + lengthOff).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                        }

                        // Subtracting the entity position turns the label coordinates into points
                        // relative to the entity.
                        pointfrom.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[0] = pointfrom;
                        pointto.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[1] = pointto;
                        separatorLine.LineThickness = lineThickness;
                    }

                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_BUTTONLEFT))
                    {
                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                        {
                            // The bottom-left segment ends at the far edge OffsetX + Width and is
                            // length long. For Line and Fill it spans the zone, and for Tick it is
                            // a 393-unit stub at the far edge.
                            pointfrom = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches());
                            pointto = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width).PartDimensionInInches());
                        }
                        else
                        {
                            pointfrom = new Point((printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetX + printableZone.Width).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                        }

                        pointfrom.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[0] = pointfrom;
                        pointto.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[1] = pointto;
                        separatorLine.LineThickness = lineThickness;
                    }

                    // The right-hand segments use the zone end, OffsetY + Height, on the block
                    // axis.
                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_TOPRIGHT))
                    {
                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                        {
                            pointfrom = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + lengthOff).PartDimensionInInches());
                        }
                        else
                        {
                            pointfrom = new Point(printableZone.OffsetX.PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetX + lengthOff).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                        }

                        pointfrom.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[0] = pointfrom;
                        pointto.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[1] = pointto;
                        separatorLine.LineThickness = lineThickness;
                    }

                    // The bottom-right segment combines the zone end on the block axis with the
                    // far-edge stub on the cross axis.
                    if (entity.Name.Contains(TerminalBlockPartInfoExtensions.SEPARATOR_SUFIX_POSITION_BUTTONRIGHT))
                    {
                        if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
                        {
                            pointfrom = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width).PartDimensionInInches());
                        }
                        else
                        {
                            pointfrom = new Point((printableZone.OffsetX + printableZone.Width - lengthOff).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                            pointto = new Point((printableZone.OffsetX + printableZone.Width).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                        }

                        pointfrom.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[0] = pointfrom;
                        pointto.Offset(-separatorLine.Position.X, -separatorLine.Position.Y);
                        separatorLine.PolyLines[0].Points[1] = pointto;
                        separatorLine.LineThickness = lineThickness;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the blocks separators entities.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All separator entities on this label</returns>
        private static IEnumerable<EntityBase> GetBlocksSeparatorsEntities(this Label label)
        {
            // Lazy projection; each enumeration repeats the search across all labels.
            return GetBlocksSeparatorsShapes(label).Select(s => s.LabelEntity);
        }

        /// <summary>
        /// Gets the blocks separators shapes.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>All separator entities on this label</returns>
        private static IEnumerable<IShape> GetBlocksSeparatorsShapes(this Label label)
        {
            // Matches separators by the common root, whatever their position word.
            return label.GetShapesAllLabels().Where(s => s.LabelEntity is not null && s.LabelEntity.Name.StartsWith(SEPARATOR_NAME_ROOT));
        }

        /// <summary>
        /// Resizes the separator.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="newStartPoint">The new start point.</param>
        /// <param name="newEndPoint">The new end point.</param>
        private static void ResizeSeparator(EntityBase entity, Point newStartPoint, Point newEndPoint)
        {
            // The entity is scaled so its extents match those of a two-point polyline between the
            // new points.
            var polyLine = new PolyLine
            {
                Points = { newStartPoint, newEndPoint },
                Closed = false,
            };

            var widthScale = polyLine.Width / entity.Width;
            var heightScale = polyLine.Height / entity.Height;

            entity.Resize(widthScale, heightScale);
        }

        /// <summary>
        /// Sets the rotation to text entities.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="newRotation">The new rotation.</param>
        /// <returns>The current rotation applied to entities</returns>
        private static double SetRotationToTextEntities(Label label, double newRotation)
        {
            // The old rotation comes from the first entity only, or is 0 when there are none. If
            // that entity already has the new rotation, no entity is rotated.
            var textEntities = GetBlocksTextEntities(label);
            var oldRotation = textEntities.FirstOrDefault() != null ? textEntities.FirstOrDefault().Rotation : 0;

            if (newRotation != oldRotation)
            {
                foreach (var entity in textEntities)
                {
                    (entity as RichTextEntity).RotateTextEntity(newRotation);
                }
            }

            return oldRotation;
        }

        /// <summary>
        /// Each entity's rotation is recorded before it is changed, so entities with different
        /// rotations can be restored one by one.
        /// </summary>
        private static Dictionary<Guid, double> SetRotationToChicletsTextEntities(Label label, double newRotation)
        {
            var roations = new Dictionary<Guid, double>();
            foreach (var entity in GetBlocksTextEntities(label))
            {
                var oldRotation = entity.Rotation;
                if (newRotation != oldRotation)
                {
                    (entity as RichTextEntity).RotateTextEntity(newRotation);
                }

                roations[entity.ID] = oldRotation;
            }

            return roations;
        }

        /// <summary>
        /// Each entity is turned back to its recorded rotation, or to 0 when its id was not
        /// recorded.
        /// </summary>
        private static void RestoreRotationToChicletsTextEntities(Label label, Dictionary<Guid, double> rotations)
        {
            foreach (var entity in GetBlocksTextEntities(label))
            {
                double rotation = 0.0;

                rotations.TryGetValue(entity.ID, out rotation);
                if (rotation != entity.Rotation)
                {
                    (entity as RichTextEntity).RotateTextEntity(rotation);
                }
            }
        }

        /// <summary>
        /// Gets shapes from all labels
        /// </summary>
        /// <param name="label">The current label processed</param>
        /// <returns>The IShapes list</returns>
        private static IEnumerable<IShape> GetShapesAllLabels(this Label label)
        {
            // Labels whose region has several contents gather shapes from each label surface found
            // through the EditorSurface ancestor. A single-content region uses this label's
            // shapes, and a null region gives an empty list.
            var shapes = new List<IShape>();
            var surface = VisualUtils.FindAncestor(label, typeof(EditorSurface)) as EditorSurface;
            var region = label.Region;
            if (region is not null)
            {
                var labelContents = region.LabelContents;
                if (labelContents.Count > 1)
                {
                    foreach (var content in labelContents)
                    {
                        // Each content's surface is looked up by label number and its first label
                        // is used; surfaces or labels not found are skipped.
                        var labelSurface = surface.GetLabelSurfaceFromLabelNumber(content.LabelNumber);
                        if (labelSurface is not null)
                        {
                            var auxLabel = labelSurface.Labels.FirstOrDefault();
                            if (auxLabel is not null)
                            {
                                shapes.AddRange(auxLabel.GetShapes());
                            }
                        }
                    }
                }
                else
                {
                    shapes.AddRange(label.GetShapes());
                }
            }

            return shapes;
        }

        /// <summary>
        /// Gets the text rect height by position and number of lines.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="textRectHeight">Height of the text rect.</param>
        /// <param name="numberOfLines">The number of lines.</param>
        /// <returns></returns>
        private static KeyValuePair<double, int> GetTextRectHeightByPositionAndNumberOfLines(int position, int textRectHeight, int numberOfLines)
        {
            // The per-line height uses integer division, and each line starts one line height
            // further. For example, 2955 over two lines gives 1477, so position 2 starts 1477
            // units in.
            var textHeight = textRectHeight / numberOfLines;
            var offset = (position - 1) * textHeight;

            return new KeyValuePair<double, int>(offset.PartDimensionInInches(), textHeight);
        }

        /// <summary>
        /// Updates the text block shapes.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="region">The region.</param>
        /// <param name="label">The label.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="block">The block.</param>
        /// <param name="index">The index.</param>
        /// <param name="areTwoLines">if set to <c>true</c> [are two lines].</param>
        private static void UpdateTextBlockShapes(LabelPartInfo partInfo, Region region, Label label, LabelZoneInfo printableZone, TerminalBlockPiece block, int index, bool areTwoLines, DefaultProperties defaultProperties = null)
        {
            // Two-line mode refits line one into the first half and creates a new line-two entity.
            // Single-line mode deletes line two and lets line one span the scaled zone.
            if (areTwoLines)
            {
                var numberOfLines = areTwoLines ? 2 : 1;
                // The text box is 98.5% of the zone, rounded to whole part units; for example, a
                // width of 3000 gives 2955.
                var textWidthInInches = Convert.ToInt32(printableZone.Width * TEXT_RECT_ADJUSTMENT);
                var textHeightInInches = Convert.ToInt32(printableZone.Height * TEXT_RECT_ADJUSTMENT);

                var textBlock = GetBlocksTextEntities(label).FirstOrDefault(e => e.ID == block.TextEntityOne) as RichTextEntity;
                if (textBlock is not null)
                {
                    // Line one is turned to rotation 0 for resizing and turned back after
                    // positioning.
                    var originalRotation = textBlock.Rotation;
                    if (originalRotation != 0)
                    {
                        textBlock.RotateTextEntity(0);
                    }

                    var textPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        textPosition = new Point(printableZone.OffsetX.FromPartUnits(RulerUnit.Inches), printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                    }

                    // Line one's height is the first half of the scaled width, for example 2955 /
                    // 2 = 1477.
                    var screenTextRect = GetTextRectHeightByPositionAndNumberOfLines(TerminalBlockPartInfoExtensions.FIRST_TEXT_ENTITY_POSITION, textWidthInInches, numberOfLines);
                    var textHeight = screenTextRect.Value;
                    var blockHeightInches = textHeight.PartDimensionInInches();
                    var blockWidthInches = textHeightInInches.PartDimensionInInches();

                    // Rotated90 output puts the scaled zone height on width and the half line on
                    // height; the other orientations swap them.
                    textBlock.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
                    textBlock.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
                    // The entity is renamed with this block's label and index, and the default
                    // properties are applied again.
                    partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(textBlock, region, block.LabelIndex, index, TerminalBlockPartInfoExtensions.FIRST_TEXT_ENTITY_POSITION, false, textBlock.Rotation, defaultProperties);

                    textBlock.Position = textPosition;
                    if (originalRotation != 0)
                    {
                        textBlock.RotateTextEntity(originalRotation);
                    }
                }

                // The cross-axis start for line two comes from the template zone, otherwise from
                // this zone.
                var offSetX = 0.0;
                var labelPlacement = partInfo.GetLabelPlacement(block.LabelIndex);

                var mainPrintableZone = partInfo.Zones.FirstOrDefault(z => z.Name == DEFAULT_PRINTABLE_ZONE_NAME);
                if (mainPrintableZone != null)
                {
                    offSetX = mainPrintableZone.OffsetX.PartDimensionInInches();
                }
                else
                {
                    offSetX = printableZone.OffsetX.PartDimensionInInches();
                }

                // Line two's rectangle starts one line height past line one.
                var textRectSecondRect = partInfo.GetTextRectForTextEntity(printableZone, TerminalBlockPartInfoExtensions.SECOND_TEXT_ENTITY_POSITION, offSetX, textHeightInInches, textWidthInInches, numberOfLines);
                var otherLine = PrintEngine.BuildUDF.BuildUDF.CreateText(textRectSecondRect, region, new UdfFont(), string.Empty, true);
                // The new line takes line one's rotation, or 0 when line one is not found.
                partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(otherLine, region, block.LabelIndex, index, TerminalBlockPartInfoExtensions.SECOND_TEXT_ENTITY_POSITION, false, textBlock?.Rotation ?? 0, defaultProperties);
                // The new line is placed only on the block's label, and its id replaces
                // TextEntityTwo on the block.
                MakeCoreEntities.AddEntityToRegion(otherLine, region, labelPlacement);
                block.TextEntityTwo = otherLine.ID;
            }
            else
            {
                // Line two is deleted from the label and its id cleared before line one is
                // refitted.
                if (block.TextEntityTwo != Guid.Empty)
                {
                    RemoveShapeFromLabel(label, block.TextEntityTwo);
                    block.TextEntityTwo = Guid.Empty;
                }

                var textBlock = GetBlocksTextEntities(label).FirstOrDefault(e => e.ID == block.TextEntityOne) as RichTextEntity;
                if (textBlock is not null)
                {
                    var originalRotation = textBlock.Rotation;
                    if (originalRotation != 0)
                    {
                        textBlock.RotateTextEntity(0);
                    }

                    // Line one takes the whole 98.5% box in single-line mode, with width and
                    // height assigned by orientation.
                    var textWidthInInches = Convert.ToInt32(printableZone.Width * TEXT_RECT_ADJUSTMENT);
                    var textHeightInInches = Convert.ToInt32(printableZone.Height * TEXT_RECT_ADJUSTMENT);
                    var textPosition = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        textPosition = new Point(printableZone.OffsetX.FromPartUnits(RulerUnit.Inches), printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                    }

                    var blockWidthInches = textWidthInInches.PartDimensionInInches();
                    var blockHeightInches = textHeightInInches.PartDimensionInInches();
                    textBlock.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
                    textBlock.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
                    partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(textBlock, region, block.LabelIndex, index, TerminalBlockPartInfoExtensions.FIRST_TEXT_ENTITY_POSITION, false, textBlock.Rotation, defaultProperties);

                    textBlock.Position = textPosition;
                    if (originalRotation != 0)
                    {
                        textBlock.RotateTextEntity(originalRotation);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the image shape.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="block">The block.</param>
        private static void RemoveImageShape(Label label, TerminalBlockPiece block)
        {
            // Only blocks that have an icon id get a removal attempt.
            if (block.ImageEntity != Guid.Empty)
            {
                RemoveShapeFromLabel(label, block.ImageEntity);
            }
        }

        /// <summary>
        /// Updates the image shape.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="block">The block.</param>
        /// <param name="widthInPartUnits">The width in part units.</param>
        private static void UpdateImageShape(Label label, LabelPartInfo partInfo, LabelZoneInfo printableZone, TerminalBlockPiece block, int widthInPartUnits)
        {
            // The icon is turned to 0, repositioned past the zone's far edge, resized along the
            // block axis, and then turned back to its original rotation.
            if (block.ImageEntity != Guid.Empty)
            {
                var image = GetBlocksImageEntities(label).FirstOrDefault(e => e.ID == block.ImageEntity) as ImageEntity;
                if (image is not null)
                {
                    var originalRotation = image.Rotation;
                    if (originalRotation != 0)
                    {
                        image.RotateImageEntity(0);
                    }

                    var blockPositionY = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
                    var blockWidthInches = widthInPartUnits.PartDimensionInInches();
                    var blockHeightInches = image.Height;
                    if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
                    {
                        // In SingleLine the terms cancel: X = -(icon - (W + X0) + W + X0) = -icon
                        // height in inches, so the icon sits that far on the negative side.
                        var whitdth = ((DEFAULT_ICON_HEIGHT_VALUE).PartDimensionInInches() - (printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches)));
                        blockPositionY = new Point((whitdth + printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches)) * -1, printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                        blockHeightInches = image.Width;
                    }

                    image.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
                    image.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
                    image.Position = blockPositionY;
                    // The icon stays hidden on screen for pitches under 0.5625 inch.
                    image.CanShowOnScreen = !(block.PitchInInch < DEFAULT_STANDARD_PORT_WIDTH);
                    RotateImageEntity(image, originalRotation);
                }
            }
        }

        private static void UpdateImageShapeInRotation(Label label, LabelPartInfo partInfo, LabelZoneInfo printableZone, TerminalBlockPiece block, int widthInPartUnits)
        {
            // Blocks without an icon, or whose icon entity is no longer on the label, are skipped.
            if (block.ImageEntity == Guid.Empty)
            {
                return;
            }

            var image = GetBlocksImageEntities(label).FirstOrDefault(e => e.ID == block.ImageEntity) as ImageEntity;
            if (image is null)
            {
                return;
            }

            // For Rotated90 the icon is turned to 0 before resizing; for SingleLine it is turned
            // to 90 afterwards; other orientations keep their rotation.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
            {
                RotateImageEntity(image, 0);
            }

            // The icon goes past the zone's far edge in the default frame; in SingleLine its X
            // becomes minus the icon height, as in UpdateImageShape.
            var blockPositionY = new Point(printableZone.OffsetY.FromPartUnits(RulerUnit.Inches), printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches));
            var blockWidthInches = widthInPartUnits.PartDimensionInInches();
            var blockHeightInches = image.Width;
            if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
            {
                var whitdth = ((DEFAULT_ICON_HEIGHT_VALUE).PartDimensionInInches() - (printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches)));
                blockPositionY = new Point((whitdth + printableZone.Width.PartDimensionInInches() + printableZone.OffsetX.FromPartUnits(RulerUnit.Inches)) * -1, printableZone.OffsetY.FromPartUnits(RulerUnit.Inches));
                blockHeightInches = image.Height;
            }

            image.Width = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockWidthInches : blockHeightInches;
            image.Height = (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees) ? blockHeightInches : blockWidthInches;
            image.Position = blockPositionY;
            if (partInfo.OutputOrientation == LabelOutputOrientation.SingleLine)
            {
                RotateImageEntity(image, 90);
            }
        }

        /// <summary>
        /// Hides the show icons by part information width.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        private static void HideShowIconsByPartInfoWidth(LabelPartInfo partInfo, Label label)
        {
            // Only the first printable-prefixed zone's height is checked; icons show when it is
            // greater than 0.5625 inch.
            var height = partInfo.Zones.FirstOrDefault(z => z.Name.StartsWith(PRINTABLE_ZONE_NAME_ROOT)).Height;
            var canShowImageOnScreen = ((double)height.FromPartUnits(RulerUnit.Inches)) > DEFAULT_STANDARD_PORT_WIDTH;
            label.HideOrShowImageShapes(canShowImageOnScreen);
        }

        /// <summary>
        /// Sets the rotation to image entities.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="newRotation">The new rotation.</param>
        /// <returns>The current rotation applied to entities</returns>
        private static double SetRotationToImageEntities(Label label, double newRotation)
        {
            // The old rotation is taken from the first icon, or 0 when none exist. Nothing rotates
            // if that icon already matches.
            var imageEntities = GetBlocksImageEntities(label);
            var oldRotation = imageEntities.FirstOrDefault() != null ? imageEntities.FirstOrDefault().Rotation : 0;

            if (newRotation != oldRotation)
            {
                foreach (var entity in imageEntities)
                {
                    (entity as ImageEntity).RotateImageEntity(newRotation);
                }
            }

            return oldRotation;
        }

        /// <summary>
        /// Gets the image rect for image entity.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="printableZone">The printable zone.</param>
        /// <param name="offset">The off set x.</param>
        /// <param name="imageRectHeight">Height of the image rect.</param>
        /// <param name="imageRectWidth">Width of the image rect.</param>
        /// <param name="iconHeight">Height of the icon.</param>
        /// <returns></returns>
        private static Rect GetImageRectForImageEntity(this LabelPartInfo partInfo, LabelZoneInfo printableZone, double offset, int imageRectHeight, int imageRectWidth, int iconHeight)
        {
            // Rotated90 output puts the icon at (zone OffsetY, offset + zone width), sized zone
            // height by icon height.
            Rect screenImageRect;
            if (partInfo.OutputOrientation == LabelOutputOrientation.Rotated90degrees)
            {
                screenImageRect = new Rect(printableZone.OffsetY.PartDimensionInInches(), offset + imageRectWidth.PartDimensionInInches(), imageRectHeight.PartDimensionInInches(), iconHeight.PartDimensionInInches());
            }
            else
            {
                // The terms cancel to X = -(icon height in inches), with Y at the zone start and
                // the size swapped to icon height by zone height.
                var whidth = iconHeight.PartDimensionInInches() - (offset + imageRectWidth.PartDimensionInInches());
                screenImageRect = new Rect((offset + whidth + imageRectWidth.PartDimensionInInches()) * -1, printableZone.OffsetY.PartDimensionInInches(), iconHeight.PartDimensionInInches(), imageRectHeight.PartDimensionInInches());
            }

            return screenImageRect;
        }

        /// <summary>
        /// Gets the rotation for image entity.
        /// </summary>
        /// <param name="imageRect">The image rect.</param>
        /// <param name="region">The region.</param>
        /// <param name="orientation">The orientation.</param>
        /// <returns></returns>
        private static double GetRotationForImageEntity(Rect imageRect, Region region, LabelOutputOrientation orientation)
        {
            // The result is 0 for Rotated90 output and 90 for every other orientation.
            var rotation = orientation == LabelOutputOrientation.Rotated90degrees ? 0 : 90;
            if (orientation != LabelOutputOrientation.SingleLine)
            {
                return rotation;
            }

            var height = imageRect.Height;
            var width = imageRect.Width;
            var center = imageRect.GetCenter();

            imageRect = new RotateTransform(-rotation, center.X, center.Y).TransformBounds(imageRect);
            imageRect.Height = width;
            imageRect.Width = height;

            return rotation;
        }
    }
}
