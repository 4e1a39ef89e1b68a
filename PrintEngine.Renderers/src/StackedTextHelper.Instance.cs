using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common.ExtensionMethods;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.Renderers
{
    public partial class StackedTextHelper
    {
        private const int MaxLinesSearched = 1000;
        private ZoneContainerEntity _zone;
        private int _zoneLabelNumber;
        private Rect _boundsInInches;
        private double _rotation;
        private double _defaultLineHeight;

        public StackedTextHelper()
        {
        }

        public StackedTextHelper(Region region, int labelNumber, Guid zoneId)
        {
            Region = region;
            LabelNumber = labelNumber;
            ZoneId = zoneId;
            UpdateCachedData();
        }

        public StackedTextHelper(ZoneContainerEntity zone, int labelNumber)
        {
            if (zone == null)
                throw new ArgumentNullException(nameof(zone));
            Region = zone.ParentRegion;
            LabelNumber = labelNumber;
            ZoneId = zone.ZoneId;
            _zone = zone;
            _zoneLabelNumber = labelNumber;
            UpdateCachedData();
        }

        public Region Region { get; set; }

        public int LabelNumber { get; set; }

        public Guid ZoneId { get; set; }

        /// <summary>
        /// The zone container of the label; made when the label exists and has none yet.
        /// </summary>
        public ZoneContainerEntity Zone
        {
            get
            {
                var zone = FindZone();
                if (zone == null && Region?.LabelContents?.Find(LabelNumber) != null)
                {
                    zone = _zone = Region.GetZoneContainer(ZoneId, LabelNumber, true);
                    _zoneLabelNumber = LabelNumber;
                }
                return zone;
            }
        }

        public bool IsWiremarkMode
        {
            get { return FindZone()?.IsWiremarked ?? false; }
        }

        /// <summary>The text lines of the zone.</summary>
        public IEnumerable<RichTextEntity> TextObjects
        {
            get
            {
                var zone = FindZone();
                return zone == null ? Enumerable.Empty<RichTextEntity>() : zone.LabelEntities.OfType<RichTextEntity>().ToList();
            }
        }

        /// <summary>The rotation of the zone, as of the last UpdateCachedData.</summary>
        public double Rotation
        {
            get { return _rotation; }
        }

        /// <summary>The zone's bounds in inches, as of the last UpdateCachedData.</summary>
        public Rect BoundsInInches
        {
            get { return _boundsInInches; }
        }

        public Rect RotatedBoundsInDots
        {
            get { return FindZone()?.RotatedBoundsInDots() ?? Rect.Empty; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return FindZone()?.VerticalAlignment ?? DefaultVerticalAlignment; }
        }

        /// <summary>The alignment a null alignment stands for.</summary>
        public VerticalAlignment DefaultVerticalAlignment { get; set; }

        /// <summary>The height of an empty line in drawing units.</summary>
        public double DefaultLineHeight
        {
            get { return _defaultLineHeight; }
        }

        /// <summary>The highest line number in the zone, -1 without lines.</summary>
        public int LastUsedLineNumber
        {
            get { return TextObjects.Select(t => t.LineNumber).DefaultIfEmpty(-1).Max(); }
        }

        /// <summary>The last line with text or a placeholder, -1 when there is none.</summary>
        public int LastUsedLineNumberWithText
        {
            get
            {
                var zone = FindZone();
                return zone == null ? -1 : zone.GetLastUsedLineNumber();
            }
        }

        /// <summary>The last line number the zone can hold: its fixed line count, else the last line that fits.</summary>
        public int MaxLineNumber
        {
            get
            {
                var zone = FindZone();
                if (zone != null && zone.FixedLineCount > 0)
                    return zone.FixedLineCount - 1;
                int line = Math.Max(LastUsedLineNumber, 0);
                while (line < MaxLinesSearched && DoesLineFitOnLabel(line + 1))
                    line++;
                return line;
            }
        }

        /// <summary>The last line of original text of a wire-marked zone, -1 when not wire-marked.</summary>
        public int LastWiremarkLineNumber
        {
            get
            {
                var zone = FindZone();
                return zone != null && zone.IsWiremarked ? zone.LineNumberOfLastOriginalText : -1;
            }
        }

        public ZoneContainerEntity GetZoneContainer()
        {
            return FindZone();
        }

        /// <summary>
        /// Reads the zone again, with its bounds and rotation.
        /// </summary>
        public void UpdateCachedData()
        {
            var zone = FindZone();
            _boundsInInches = zone?.ZoneBounds ?? Rect.Empty;
            _rotation = zone?.Rotation ?? 0;
        }

        public RichTextEntity GetTextEntityOnLine(int lineNumber)
        {
            return TextObjects.FirstOrDefault(t => t.LineNumber == lineNumber);
        }

        public bool IsBlank()
        {
            var zone = FindZone();
            return zone == null || zone.LabelEntities.Count == 0 || zone.AreAllLinesEmpty();
        }

        public bool SetRotation(double rotation)
        {
            var zone = Zone;
            if (zone == null || zone.Rotation == rotation)
                return false;
            zone.Rotation = rotation;
            zone.AdjustEntitiesBasedOnRotation();
            zone.ArrangeTextItems();
            UpdateCachedData();
            return true;
        }

        /// <summary>
        /// Aligns the lines in the zone; null stands for DefaultVerticalAlignment.
        /// </summary>
        public bool SetVerticalAlignment(VerticalAlignment? alignment)
        {
            var zone = Zone;
            var value = alignment ?? DefaultVerticalAlignment;
            if (zone == null || zone.VerticalAlignment == value)
                return false;
            zone.VerticalAlignment = value;
            zone.ArrangeTextItems();
            return true;
        }

        public bool SetDefaultLineHeight(double lineHeight)
        {
            if (_defaultLineHeight == lineHeight)
                return false;
            _defaultLineHeight = lineHeight;
            return true;
        }

        /// <summary>
        /// The height of a line in drawing units: its text's height, else the default line height.
        /// </summary>
        public double GetLineHeight(int lineNumber)
        {
            var entity = GetTextEntityOnLine(lineNumber);
            return entity != null ? entity.Height.InchesToDots() : DefaultLineHeight;
        }

        /// <summary>The widest line in drawing units.</summary>
        public double GetMaxWidthNeeded()
        {
            var zone = FindZone();
            return zone == null ? 0 : zone.GetMaxWidth().InchesToDots();
        }

        /// <summary>
        /// The label length in drawing units that the lines need: the widest line where the text
        /// runs along the label, else the height of the lines up to the last one used.
        /// </summary>
        public double GetMaxLengthNeeded()
        {
            var zone = FindZone();
            if (zone == null || zone.LabelEntities.Count == 0)
                return 0;
            bool isLandscape = Region.PageProperties != null && Region.PageProperties.PageOrientation == PageOrientation.Landscape;
            bool isHorizontal = (Rotation % 180 == 0) ^ isLandscape;
            if (isHorizontal)
                return GetMaxWidthNeeded();
            double height = 0;
            for (int i = 0; i <= LastUsedLineNumberWithText; i++)
                height += GetLineHeight(i);
            return height;
        }

        /// <summary>
        /// The label's own length in inches, 0 when it keeps the part's length.
        /// </summary>
        public double GetLabelLengthOrDefault()
        {
            var content = Region?.LabelContents?.Find(LabelNumber);
            return content?.OverrideLabelLength?.PartDimensionInInches() ?? 0;
        }

        /// <summary>
        /// Gives the label the length in inches; null or 0 gives it back the part's length.
        /// </summary>
        public bool UpdateLength(double? lengthInInches)
        {
            var content = Region?.LabelContents?.Find(LabelNumber);
            if (content == null)
                return false;
            int? length = lengthInInches.HasValue && lengthInInches.Value > 0 ? lengthInInches.Value.PartDimensionInTenThousandths() : (int?)null;
            if (content.OverrideLabelLength == length)
                return false;
            content.OverrideLabelLength = length;
            UpdateCachedData();
            return true;
        }

        /// <summary>
        /// Sets the label length to what the lines need.
        /// </summary>
        public bool SizeLengthToFitContent()
        {
            return UpdateLength(GetMaxLengthNeeded().DotsToInches());
        }

        /// <summary>
        /// The bounds in inches of the line, in the zone turned upright, the lines aligned as the zone says.
        /// </summary>
        public Rect GetBoundsForLine(int lineNumber)
        {
            return GetBoundsForLine(lineNumber, Math.Max(LastUsedLineNumber + 1, lineNumber + 1));
        }

        public Rect GetBoundsForLine(int lineNumber, int totalLineCount)
        {
            var zone = FindZone();
            if (zone == null)
                return Rect.Empty;
            var area = zone.RotatedBoundsInInches();
            double total = 0, top = 0;
            for (int i = 0; i < totalLineCount; i++)
            {
                double h = GetLineHeight(i).DotsToInches();
                if (i < lineNumber)
                    top += h;
                total += h;
            }
            double start = area.Y;
            if (zone.VerticalAlignment == VerticalAlignment.Center)
                start += (area.Height - total) / 2;
            else if (zone.VerticalAlignment == VerticalAlignment.Bottom)
                start += area.Height - total;
            return new Rect(area.X, start + top, area.Width, GetLineHeight(lineNumber).DotsToInches());
        }

        /// <summary>
        /// The line at the location (inches), -1 outside the lines.
        /// </summary>
        public int GetLineNumberByLocation(Point location)
        {
            int count = Math.Max(LastUsedLineNumber + 1, 1);
            for (int i = 0; i < count; i++)
            {
                var bounds = GetBoundsForLine(i, count);
                if (location.Y >= bounds.Top && location.Y < bounds.Bottom)
                    return i;
            }
            return -1;
        }

        public bool DoesLineFitOnLabel(int lineNumber)
        {
            var zone = FindZone();
            if (zone == null)
                return false;
            var area = zone.RotatedBoundsInInches();
            double bottom = 0;
            for (int i = 0; i <= lineNumber; i++)
                bottom += GetLineHeight(i).DotsToInches();
            return bottom <= area.Height + 1e-6;
        }

        public void ArrangeTextObjects()
        {
            FindZone()?.ArrangeTextItems();
        }

        public void ArrangeTextObject(RichTextEntity textObject)
        {
            if (textObject == null)
                return;
            var bounds = GetBoundsForLine(textObject.LineNumber);
            if (!bounds.IsEmpty)
                textObject.Position = new Point(bounds.X, bounds.Y);
        }

        /// <summary>
        /// Puts the text on the line of the zone (the zone is made if missing).
        /// </summary>
        public void AddLabelObjectToStackedText(int lineNumber, RichTextEntity textEntity)
        {
            var zone = Zone;
            if (zone == null || textEntity == null)
                return;
            textEntity.LineNumber = lineNumber;
            textEntity.ParentRegion = Region;
            zone.AddLabelEntity(textEntity);
            ArrangeTextObjects();
        }

        /// <summary>
        /// Adds an empty text line; applyProperties formats it before it is placed.
        /// </summary>
        public EntityBase AddLineToStackedText(int lineNumber, Action<EntityBase> applyProperties)
        {
            var entity = new RichTextEntity();
            applyProperties?.Invoke(entity);
            AddLabelObjectToStackedText(lineNumber, entity);
            return entity;
        }

        /// <summary>
        /// Takes the entity out of the zone; null when the zone does not hold it.
        /// </summary>
        public DeletedEntity RemoveObjectFromStackedText(EntityBase labelObject)
        {
            var zone = FindZone();
            if (zone == null || labelObject == null || zone.LabelEntities.FindLabelEntity(labelObject.ID) == null)
                return null;
            var deleted = new DeletedEntity(labelObject, Region, LabelNumber, ZoneId, zone.LineNumberOfLastOriginalText);
            zone.RemoveLabelEntity(labelObject);
            return deleted;
        }

        /// <summary>
        /// Removes the empty lines at the end of the zone, down to (not including) minLineNumber.
        /// </summary>
        public List<DeletedEntity> RemoveAllEmptyTextEntitiesAtEnd(int minLineNumber)
        {
            var removed = new List<DeletedEntity>();
            for (int line = LastUsedLineNumber; line > minLineNumber; line--)
            {
                var entity = GetTextEntityOnLine(line);
                if (entity != null && (entity.IsTemplate || !entity.Value.IsEmpty))
                    break;
                if (entity == null)
                    continue;
                var deleted = RemoveObjectFromStackedText(entity);
                if (deleted != null)
                    removed.Add(deleted);
            }
            return removed;
        }

        /// <summary>
        /// Turns the zone's wire mark on; applyProperties formats each line the wire mark adds.
        /// </summary>
        public ZoneContainerEntity StartWiremarkMode(Action<EntityBase> applyProperties)
        {
            var zone = Zone;
            if (zone == null || zone.IsWiremarked)
                return zone;
            var before = new HashSet<EntityBase>(zone.LabelEntities);
            zone.StartWireMark();
            if (applyProperties != null)
            {
                foreach (var added in zone.LabelEntities.Where(e => !before.Contains(e)).ToList())
                    applyProperties(added);
            }
            return zone;
        }

        public ZoneContainerEntity StartWiremarkMode()
        {
            return StartWiremarkMode(null);
        }

        public void StopWiremarkMode()
        {
            var zone = FindZone();
            if (zone != null && zone.IsWiremarked)
                zone.StopWireMark();
        }

        private ZoneContainerEntity FindZone()
        {
            // The zone is looked up again once the helper is pointed at another zone or label.
            if (_zone != null && _zone.ZoneId == ZoneId && _zoneLabelNumber == LabelNumber && (Region == null || _zone.ParentRegion == Region))
                return _zone;
            _zone = Region?.GetZoneContainer(ZoneId, LabelNumber);
            _zoneLabelNumber = LabelNumber;
            return _zone;
        }
    }
}
