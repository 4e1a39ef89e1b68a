using System;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The RectangleGauge settings of one or more selected gauges (null: not set, or differing); ApplyTo writes
    /// the set values to a RectangleGauge entity through its adapter. Also kept in the editor's default
    /// properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class RectangleGaugeProperties : IGaugeProperties
    {
        public double? CautionRangeAreaOneLength { get; set; }
        public double? CautionRangeAreaOneStart { get; set; }
        public double? CautionRangeAreaTwoLength { get; set; }
        public double? CautionRangeAreaTwoStart { get; set; }
        public double? InRangeAreaAngle { get; set; }
        public double? InRangeAreaLength { get; set; }
        public double? InRangeAreaStart { get; set; }
        public bool? IsFillObject { get; set; }
        public double? OutRangeAreaOneLength { get; set; }
        public double? OutRangeAreaOneStart { get; set; }
        public double? OutRangeAreaTwoLength { get; set; }
        public double? OutRangeAreaTwoStart { get; set; }

        /// <summary>
        /// Only group entities built by the rectangle gauge tool qualify. ApplyTo does nothing with
        /// any other entity.
        /// </summary>
        public static bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is GroupEntity && entity.ShapeTypeId == RectangleGaugeTool.ToolGuid;
        }

        /// <summary>
        /// Only settings that hold a value are written. A null keeps the entity's value, so
        /// applying a selection with differing values leaves those values alone.
        /// </summary>
        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new RectangleGaugePropertyAdapter((GroupEntity)entity);
            if (CautionRangeAreaOneLength.HasValue) adapter.CautionRangeAreaOneLength = CautionRangeAreaOneLength.Value;
            if (CautionRangeAreaOneStart.HasValue) adapter.CautionRangeAreaOneStart = CautionRangeAreaOneStart.Value;
            if (CautionRangeAreaTwoLength.HasValue) adapter.CautionRangeAreaTwoLength = CautionRangeAreaTwoLength.Value;
            if (CautionRangeAreaTwoStart.HasValue) adapter.CautionRangeAreaTwoStart = CautionRangeAreaTwoStart.Value;
            // Of the gauge property sets shown, only the rectangle gauge carries an angle for its
            // in-range area.
            if (InRangeAreaAngle.HasValue) adapter.InRangeAreaAngle = InRangeAreaAngle.Value;
            if (InRangeAreaLength.HasValue) adapter.InRangeAreaLength = InRangeAreaLength.Value;
            if (InRangeAreaStart.HasValue) adapter.InRangeAreaStart = InRangeAreaStart.Value;
            if (IsFillObject.HasValue) adapter.IsFillObject = IsFillObject.Value;
            if (OutRangeAreaOneLength.HasValue) adapter.OutRangeAreaOneLength = OutRangeAreaOneLength.Value;
            if (OutRangeAreaOneStart.HasValue) adapter.OutRangeAreaOneStart = OutRangeAreaOneStart.Value;
            if (OutRangeAreaTwoLength.HasValue) adapter.OutRangeAreaTwoLength = OutRangeAreaTwoLength.Value;
            if (OutRangeAreaTwoStart.HasValue) adapter.OutRangeAreaTwoStart = OutRangeAreaTwoStart.Value;
        }

        /// <summary>
        /// A shallow copy is enough, since all members are nullable value types.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
