using System;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Settings of a zone container (stacked text): fixed line count, vertical alignment, wire
    /// mark and rotation.
    /// </summary>
    [Serializable]
    public class StackedTextProperties : EntityPropertiesBase
    {
        private int? _fixedLineCount;
        private VerticalAlignment? _verticalAlignment;
        private bool? _wireMark;
        private double? _rotation;

        public int? FixedLineCount { get { return _fixedLineCount; } set { Set(ref _fixedLineCount, value, "FixedLineCount"); } }
        public VerticalAlignment? VerticalAlignment { get { return _verticalAlignment; } set { Set(ref _verticalAlignment, value, "VerticalAlignment"); } }
        public bool? WireMark { get { return _wireMark; } set { Set(ref _wireMark, value, "WireMark"); } }
        public double? Rotation { get { return _rotation; } set { Set(ref _rotation, value, "Rotation"); } }

        public override bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is ZoneContainerEntity;
        }

        public override void ReadFrom(EntityBase entity)
        {
            var zone = entity as ZoneContainerEntity;
            if (zone == null)
                return;
            FixedLineCount = zone.FixedLineCount;
            VerticalAlignment = zone.VerticalAlignment;
            WireMark = zone.IsWiremarked;
            Rotation = zone.Rotation;
        }

        public override void ApplyTo(EntityBase entity)
        {
            var zone = entity as ZoneContainerEntity;
            if (zone == null)
                return;
            if (FixedLineCount.HasValue) zone.FixedLineCount = FixedLineCount.Value;
            if (VerticalAlignment.HasValue) zone.VerticalAlignment = VerticalAlignment.Value;
            if (WireMark.HasValue) zone.IsWiremarked = WireMark.Value;
            if (Rotation.HasValue) zone.Rotation = Rotation.Value;
        }
    }

    [Serializable]
    public class StackedTextPropertyHolder : StackedTextProperties, IPropertyHolder
    {
    }
}
