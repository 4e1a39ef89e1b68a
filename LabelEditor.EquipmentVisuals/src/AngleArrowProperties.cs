using System;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The AngleArrow settings of one or more selected gauges (null: not set, or differing); ApplyTo writes
    /// the set values to a AngleArrow entity through its adapter. Also kept in the editor's default
    /// properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class AngleArrowProperties : IGaugeProperties
    {
        public double? ArrowHeadLength { get; set; }
        public double? ArrowHeadWidth { get; set; }
        public double? ArrowStemWidth { get; set; }
        public double? CornerRadius { get; set; }
        public bool? IncludeArrowHead { get; set; }
        public bool? IsFilled { get; set; }
        public bool? IsLeftSidedArrow { get; set; }
        public bool? IsRightSidedArrow { get; set; }
        public bool? IsStraightArrow { get; set; }
        public double? LineThickness { get; set; }
        public bool? UseRoundedCorner { get; set; }

        public static bool IsAcceptableEntity(EntityBase entity)
        {
            // Only group entities built by the angle-arrow tool qualify. ApplyTo does nothing at
            // all with any other entity.
            return entity is GroupEntity && entity.ShapeTypeId == AngleArrowTool.ToolGuid;
        }

        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new AngleArrowPropertyAdapter((GroupEntity)entity);
            // Only settings that hold a value are written. A null leaves the entity's own value,
            // so applying a mixed selection keeps the values that differ.
            if (ArrowHeadLength.HasValue) adapter.ArrowHeadLength = ArrowHeadLength.Value;
            if (ArrowHeadWidth.HasValue) adapter.ArrowHeadWidth = ArrowHeadWidth.Value;
            if (ArrowStemWidth.HasValue) adapter.ArrowStemWidth = ArrowStemWidth.Value;
            if (CornerRadius.HasValue) adapter.CornerRadius = CornerRadius.Value;
            if (IncludeArrowHead.HasValue) adapter.IncludeArrowHead = IncludeArrowHead.Value;
            if (IsFilled.HasValue) adapter.IsFilled = IsFilled.Value;
            // The straight, left and right flags are each written on their own; nothing here ties
            // them together.
            if (IsLeftSidedArrow.HasValue) adapter.IsLeftSidedArrow = IsLeftSidedArrow.Value;
            if (IsRightSidedArrow.HasValue) adapter.IsRightSidedArrow = IsRightSidedArrow.Value;
            if (IsStraightArrow.HasValue) adapter.IsStraightArrow = IsStraightArrow.Value;
            if (LineThickness.HasValue) adapter.LineThickness = LineThickness.Value;
            if (UseRoundedCorner.HasValue) adapter.UseRoundedCorner = UseRoundedCorner.Value;
        }

        public object Clone()
        {
            // A shallow copy is enough: every member is a nullable value type, so the clone shares
            // nothing with the source.
            return MemberwiseClone();
        }
    }
}
