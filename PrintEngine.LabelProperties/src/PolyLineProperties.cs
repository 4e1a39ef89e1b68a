using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Stroke and fill of the polylines of a shape (also of the shapes inside a group).
    /// </summary>
    [Serializable]
    public class PolyLineProperties : EntityPropertiesBase
    {
        private double? _thickness;
        private Color? _strokeColor;
        private Color? _fillColor;
        private bool? _filled;
        private bool? _isLineRounded;

        public double? Thickness { get { return _thickness; } set { Set(ref _thickness, value, "Thickness"); } }
        public Color? StrokeColor { get { return _strokeColor; } set { Set(ref _strokeColor, value, "StrokeColor"); } }
        public Color? FillColor { get { return _fillColor; } set { Set(ref _fillColor, value, "FillColor"); } }
        public bool? Filled { get { return _filled; } set { Set(ref _filled, value, "Filled"); } }
        public bool? IsLineRounded { get { return _isLineRounded; } set { Set(ref _isLineRounded, value, "IsLineRounded"); } }

        public override bool IsAcceptableEntity(EntityBase entity)
        {
            // Accepts a shape with polylines, or a group holding at least one at any depth.
            return GetPolyLines(entity).Any();
        }

        public override void ReadFrom(EntityBase entity)
        {
            // The first line fills the values, and the later lines are merged in, so differing
            // values become null.
            var lines = GetPolyLines(entity).ToList();
            if (lines.Count == 0)
                return;
            ReadLine(lines[0]);
            foreach (var line in lines.Skip(1))
            {
                var other = new PolyLineProperties();
                other.ReadLine(line);
                Merge(other);
            }
        }

        public override void ApplyTo(EntityBase entity)
        {
            // Every polyline gets the same values, including polylines in nested groups. Other
            // entities get nothing.
            foreach (var line in GetPolyLines(entity))
            {
                if (Thickness.HasValue) line.Thickness = Thickness.Value;
                if (StrokeColor.HasValue) line.StrokeColor = StrokeColor.Value;
                if (FillColor.HasValue) line.FillColor = FillColor.Value;
                if (Filled.HasValue) line.Filled = Filled.Value;
                if (IsLineRounded.HasValue) line.IsLineRounded = IsLineRounded.Value;
            }
        }

        private void ReadLine(PolyLine line)
        {
            Thickness = line.Thickness;
            StrokeColor = line.StrokeColor;
            FillColor = line.FillColor;
            Filled = line.Filled;
            IsLineRounded = line.IsLineRounded;
        }

        private static IEnumerable<PolyLine> GetPolyLines(EntityBase entity)
        {
            if (entity is PolyPolyLineEntity shape)
                return shape.PolyLines;
            if (entity is GroupEntity group)
                return group.EntityList.SelectMany(GetPolyLines);
            return Enumerable.Empty<PolyLine>();
        }
    }

    [Serializable]
    public class PolyLinePropertyHolder : PolyLineProperties, IPropertyHolder
    {
    }
}
