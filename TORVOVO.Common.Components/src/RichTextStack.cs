/*
 * Keeps a stack of rich-text lines inside one zone of one label, built on StackedTextHelper and
 * exposed through IRichTextStack. Each constructor records the region, zone id, label index and
 * default font, derives the default line height from that font, creates the label content and then
 * refreshes the cached layout; the two LabelDesignFile constructors also set the zone bounds from
 * the part's zone first. AddLineToStackedText reuses or creates the entity for a line and writes
 * its text. The length helpers measure the filled lines and record undo items for removed trailing
 * lines and for label resizes, while the interface members forward to the base class.
 */
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using SolriVia;

namespace TORVOVO.Common.Components
{
    public class RichTextStack : StackedTextHelper, IRichTextStack
    {
        /// <summary>
        /// Font given to new lines added without a property callback; when null the default line
        /// height is 0 and new lines get no font from this class.
        /// </summary>
        private UdfFont defaultFont;
        /// <summary>
        /// Set only by the Design constructor; the LabelDesignFile constructors leave it null.
        /// </summary>
        private Design design;
        /// <summary>
        /// Set only by the first constructor; the other two leave it null.
        /// </summary>
        private LabelDesignFile labelDesign;

        /// <summary>
        /// defaultFont is stored before the line height is computed because
        /// CalculateDefaultLineHeight reads that field.
        /// </summary>
        public RichTextStack(LabelDesignFile design, Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
        {
            Region = region;
            ZoneId = zoneId;
            LabelNumber = labelIndex;
            this.defaultFont = defaultFont;

            SetDefaultLineHeight(CalculateDefaultLineHeight());


            // Label content for LabelNumber is created here; AddLineToStackedText later looks it
            // up with Find(LabelNumber).
            Region.LabelContents.CreateLabelContent(LabelNumber);
            labelDesign = design;
            var z = design.PartInfo.Zones.FirstOrDefault(x => x.Id == zoneId);
            // Zone bounds are taken in inches from the part's zone for this region, label index
            // and zone id, and are set before the cached data is refreshed.
            Zone.ZoneBounds = labelDesign.PartInfo.GetZoneBoundInInches(region, labelIndex, zoneId, PrintEngine.Common.Framework.Extensions.IntExtensions.PartDimensionInInches);
            UpdateCachedData();
        }

        /// <summary>The stack of a zone of SolriVia's label file (compiled in this assembly), bounded by its part's zone.</summary>
        public RichTextStack(SolriVia.LabelDesignFile design, Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
        {
            // Same steps as the first constructor, except the label design is not kept in a field.
            Region = region;
            ZoneId = zoneId;
            LabelNumber = labelIndex;
            this.defaultFont = defaultFont;
            SetDefaultLineHeight(CalculateDefaultLineHeight());
            Region.LabelContents.CreateLabelContent(LabelNumber);
            Zone.ZoneBounds = design.PartInfo.GetZoneBoundInInches(region, labelIndex, zoneId, PrintEngine.Common.Framework.Extensions.IntExtensions.PartDimensionInInches);
            UpdateCachedData();
        }

        /// <summary>
        /// Unlike the other constructors this one sets no zone bounds and keeps the design in the
        /// design field.
        /// </summary>
        public RichTextStack(Design design, Region region, Guid zoneId, int labelIndex, UdfFont defaultFont)
        {
            Region = region;
            ZoneId = zoneId;
            LabelNumber = labelIndex;
            this.defaultFont = defaultFont;

            SetDefaultLineHeight(CalculateDefaultLineHeight());


            Region.LabelContents.CreateLabelContent(LabelNumber);
            this.design = design;
            UpdateCachedData();
        }

        /// <summary>
        /// Writes text to the given line and returns its entity. An existing RichTextEntity on that
        /// line in this zone's container is reused, the first one found if there are several;
        /// otherwise the base creates one with applyProperties. A new entity without
        /// applyProperties gets the default font's family, size, bold, italic and underline when a
        /// default font exists. A reused entity only gets applyProperties when one is passed, so
        /// otherwise its current formatting stays.
        /// </summary>
        public RichTextEntity AddLineToStackedText(int lineNumber, string text, Action<EntityBase> applyProperties)
        {
            var exists =
                Region.LabelContents.Find(LabelNumber).LabelEntities.FindZoneContainer(ZoneId).LabelEntities.GetNonContainerEntities()
                    .OfType<RichTextEntity>().Where(x => x.LineNumber == lineNumber).FirstOrDefault();

            RichTextEntity entity;
            if (exists == null)
            {
                entity = (RichTextEntity)AddLineToStackedText(lineNumber, applyProperties);
                if (applyProperties == null && defaultFont != null)
                {
                    new FontPropertyHolder
                    {
                        FontFamily = defaultFont.FontFamily,
                        FontSize = defaultFont.Size,
                        Italic = defaultFont.Italic,
                        Bold = defaultFont.Bold,
                        Underline = defaultFont.Underline
                    }.ApplyTo(entity);
                }
            }
            else
            {
                entity = exists;
                if (applyProperties != null)
                {
                    applyProperties(entity);
                }
            }

            // Done in both branches, so the new or reused entity always ends up holding exactly
            // this text.
            entity.Value.Text = text;

            return entity;
        }

        public IEnumerable<ZoneContainerEntity> GetWiremarkedZoneContainersFromLabelContent()
        {
            return StackedTextHelper.GetWiremarkedZoneContainersFromLabelContent(Region, LabelNumber);
        }

        public void ApplyWiremarkInfo(bool isWiremarked, int lineNumberOfOriginalText)
        {
            StackedTextHelper.ApplyWiremarkInfo(Region, LabelNumber, ZoneId, isWiremarked, lineNumberOfOriginalText);
        }

        public bool StopWiremarkMode(int labelNumber)
        {
            return StackedTextHelper.StopWiremarkMode(Region, ZoneId, LabelNumber);
        }

        /// <summary>
        /// Chooses width or height: width when the combined flag is true, else the height of the
        /// filled lines. isPositiveRotation is true for rotations that are multiples of 180, and
        /// XOR with landscape flips it. Examples: rotation 0 in portrait gives true^false, so
        /// width; 90 in portrait gives false^false, so height; 0 in landscape gives true^true, so
        /// height; 90 in landscape gives width.
        /// </summary>
        internal double? GetMaxLengthInInchesNeeded(int minLineNumber)
        {
            var isLandscape = Region.PageProperties.PageOrientation == PageOrientation.Landscape;
            var isPositiveRotation = (Rotation % 180) == 0;
            var isHorizontalLabel = isPositiveRotation ^ isLandscape;
            return isHorizontalLabel ? GetMaxWidthInInchesNeeded() : GetMaxHeightInInchesNeeded(minLineNumber);
        }

        /// <summary>
        /// Returns the height in dots of one line in the default font, measured by formatting a
        /// sample string in that family, style, weight and size, with points converted to dots; 0
        /// when there is no default font.
        /// </summary>
        private double CalculateDefaultLineHeight()
        {
            if (defaultFont != null)
            {

                var typeface = new Typeface(new FontFamily(defaultFont.FontFamily), defaultFont.Italic ? FontStyles.Italic : FontStyles.Normal, defaultFont.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
                var formattedText = new FormattedText("Wg", System.Globalization.CultureInfo.CurrentCulture // FormattedText requires a CulturenInfo.
                                                        , System.Windows.FlowDirection.LeftToRight, typeface, defaultFont.Size.PointsToDots(), Brushes.Black);
                return formattedText.Height;
            }
            return 0;
        }

        /// <summary>
        /// Adds one dot to the needed width and rounds up before converting, so 199.2 dots becomes
        /// 200.2, then 201 dots, then inches.
        /// </summary>
        private double GetMaxWidthInInchesNeeded()
        {
            return Math.Ceiling(GetMaxWidthNeeded() + 1).DotsToInches();
        }

        /// <summary>
        /// to remove all empty entites at end
        /// </summary>
        public void RemoveAllEmptyTextEntitiesAtEnd(IList<IHistoryItem> undoItems, int minLineNumber)
        {
            // The base overload takes minLineNumber and returns the removed entities; a delete
            // history item is added only when that list is non-empty, so no empty deletion goes
            // into the undo list.
            var removedItems = RemoveAllEmptyTextEntitiesAtEnd(minLineNumber);
            if (removedItems.Count > 0)
            {
                undoItems.Add(new DeleteSelectionHistoryItem(removedItems));
            }
        }

        private double? GetMaxHeightInInchesNeeded(int minLineNumber)
        {
            double totalHeight = 0.0F;
            int lastNonEmptyLine = minLineNumber;
            for (int i = LastUsedLineNumber; i > minLineNumber; i--)
            {
                var textEntity = GetTextEntityOnLine(i);
                if (textEntity != null && (textEntity.IsTemplate || !textEntity.Value.IsEmpty))
                {
                    lastNonEmptyLine = i;
                    break;
                }
            }

            if (lastNonEmptyLine < 0)
            {
                return null;
            }

            for (int i = 0; i <= lastNonEmptyLine; i++)
            {
                totalHeight += GetLineHeight(i);
            }
            return Math.Round(totalHeight, 3).DotsToInches(); // 3 => to be similar to InchesToDots for the digits after dot
        }

        /// <summary>
        /// Removes empty trailing lines, then resizes the label to neededLength and records both in
        /// history. Undo items for removed lines are pushed before the resize is tried, so they
        /// stay in history even when the resize returns false and the method stops. On success the
        /// cached layout is refreshed and a resize item with the old and new length is pushed after
        /// them.
        /// </summary>
        private void UpdateLength(double neededLength, int minLineNumber, Action<IHistoryItem> pushHistory)
        {

            //need to backup the entities being deleted
            var undoItems = new List<IHistoryItem>();
            RemoveAllEmptyTextEntitiesAtEnd(undoItems, minLineNumber);
            undoItems.ForEach(pushHistory);


            // Read before the resize so the history item gets the length as it was before the
            // change.
            var previousLength = GetLabelLengthOrDefault();
            var success = UpdateLength(neededLength);
            if (!success)
            {
                return;
            }

            //update all the cached data after the label length has changed.
            UpdateCachedDataRichText();

            ResizeLineModeLabelHistoryItem historyItem = new ResizeLineModeLabelHistoryItem(Zone, LabelNumber, previousLength, neededLength);
            pushHistory(historyItem);
        }


        /// <summary>
        /// Calls the StackedTextHelper refresh through base, bypassing any override of
        /// UpdateCachedData.
        /// </summary>
        private void UpdateCachedDataRichText()
        {
            base.UpdateCachedData();
        }
        #region IRichTextStack

        /// <summary>
        /// Explicit IRichTextStack members: each forwards to the base member of the same name
        /// without extra logic.
        /// </summary>
        Region IRichTextStack.Region
        {
            get { return Region; }
        }

        int IRichTextStack.LabelNumber
        {
            get { return LabelNumber; }
        }

        Guid IRichTextStack.ZoneId
        {
            get { return ZoneId; }
        }

        Rect IRichTextStack.RotatedBoundsInDots
        {
            get { return RotatedBoundsInDots; }
        }

        Rect IRichTextStack.BoundsInInches
        {
            get { return BoundsInInches; }
        }

        IEnumerable<RichTextEntity> IRichTextStack.TextObjects
        {
            get { return base.TextObjects; }
        }

        double IRichTextStack.Rotation
        {
            get { return Rotation; }
        }

        VerticalAlignment IRichTextStack.VerticalAlignment
        {
            get { return VerticalAlignment; }
        }

        double IRichTextStack.DefaultLineHeight
        {
            get { return DefaultLineHeight; }
        }

        /// <summary>
        /// The only interface member with a setter; writes go straight to the base property.
        /// </summary>
        VerticalAlignment IRichTextStack.DefaultVerticalAlignment
        {
            get { return DefaultVerticalAlignment; }
            set { DefaultVerticalAlignment = value; }
        }

        int IRichTextStack.LastUsedLineNumber
        {
            get { return LastUsedLineNumber; }
        }

        int IRichTextStack.LastUsedLineNumberWithText
        {
            get { return LastUsedLineNumberWithText; }
        }

        int IRichTextStack.MaxLineNumber
        {
            get { return MaxLineNumber; }
        }

        int IRichTextStack.LastWiremarkLineNumber
        {
            get { return LastWiremarkLineNumber; }
        }

        bool IRichTextStack.IsWiremarkMode
        {
            get { return IsWiremarkMode; }
        }

        Rect IRichTextStack.GetBoundsForLine(int lineNumber)
        {
            return GetBoundsForLine(lineNumber);
        }

        Rect IRichTextStack.GetBoundsForLine(int lineNumber, int totalLineCount)
        {
            return GetBoundsForLine(lineNumber, totalLineCount);
        }

        int IRichTextStack.GetLineNumberByLocation(Point location)
        {
            return GetLineNumberByLocation(location);
        }

        bool IRichTextStack.DoesLineFitOnLabel(int lineNumber)
        {
            return DoesLineFitOnLabel(lineNumber);
        }

        void IRichTextStack.ArrangeTextObjects()
        {
            ArrangeTextObjects();
        }

        void IRichTextStack.ArrangeTextObject(RichTextEntity textObject)
        {
            ArrangeTextObject(textObject);
        }

        void IRichTextStack.AddLabelObjectToStackedText(int lineNumber, RichTextEntity textEntity)
        {
            AddLabelObjectToStackedText(lineNumber, textEntity);
        }
        DeletedEntity IRichTextStack.RemoveObjectFromStackedText(EntityBase labelObject)
        {
            return RemoveObjectFromStackedText(labelObject);
        }

        ZoneContainerEntity IRichTextStack.StartWiremarkMode(Action<EntityBase> applyProperties)
        {
            return StartWiremarkMode(applyProperties);
        }

        /// <summary>
        /// Calls the parameterless base overload, whereas the public StopWiremarkMode(int) goes
        /// through the static helper.
        /// </summary>
        void IRichTextStack.StopWiremarkMode()
        {
            StopWiremarkMode();
        }

        bool IRichTextStack.SetRotation(double rotation)
        {
            return SetRotation(rotation);
        }

        bool IRichTextStack.SetVerticalAlignment(VerticalAlignment? alignment)
        {
            return SetVerticalAlignment(alignment);
        }

        bool IRichTextStack.SetDefaultLineHeight(double lineHeight)
        {
            return SetDefaultLineHeight(lineHeight);
        }

        bool IRichTextStack.IsBlank()
        {
            return IsBlank();
        }

        #endregion
    }
}
