using System;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The striped gauge settings of one or more selected gauges (null: not set, or differing);
    /// ApplyTo writes the set values to a striped gauge entity through its adapter. Also kept in
    /// the editor's default properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class StripedGaugeProperties : IGaugeProperties
    {
        public double? Angle { get; set; }
        public double? StripeWidth { get; set; }
        public double? InRangeAreaStart { get; set; }
        public double? InRangeAreaLength { get; set; }

        public static bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is GroupEntity && entity.ShapeTypeId == StripedGaugeTool.ToolGuid;
        }

        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new StripedGaugePropertyAdapter((GroupEntity)entity);
            if (Angle.HasValue) adapter.Angle = Angle.Value;
            if (StripeWidth.HasValue) adapter.StripeWidth = StripeWidth.Value;
            if (InRangeAreaStart.HasValue) adapter.InRangeAreaStart = InRangeAreaStart.Value;
            if (InRangeAreaLength.HasValue) adapter.InRangeAreaLength = InRangeAreaLength.Value;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
