using System;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The rotational arrow settings of one or more selected arrows (null: not set, or
    /// differing); ApplyTo writes the set values to a rotational arrow entity through its adapter.
    /// Also kept in the editor's default properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class RotationalArrowProperties : IGaugeProperties
    {
        public double? ArrowHeadLength { get; set; }
        public double? ArrowHeadWidth { get; set; }
        public double? ArrowStemWidth { get; set; }
        public double? EndDegree { get; set; }
        public bool? IncludeLeftArrowHead { get; set; }
        public bool? IncludeRightArrowHead { get; set; }
        public bool? IsFilled { get; set; }
        public double? LineThickness { get; set; }
        public double? StartDegree { get; set; }

        public static bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is GroupEntity && entity.ShapeTypeId == RotationalArrowTool.ToolGuid;
        }

        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new RotationalArrowPropertyAdapter((GroupEntity)entity);
            if (ArrowHeadLength.HasValue) adapter.ArrowHeadLength = ArrowHeadLength.Value;
            if (ArrowHeadWidth.HasValue) adapter.ArrowHeadWidth = ArrowHeadWidth.Value;
            if (ArrowStemWidth.HasValue) adapter.ArrowStemWidth = ArrowStemWidth.Value;
            if (EndDegree.HasValue) adapter.EndDegree = EndDegree.Value;
            if (IncludeLeftArrowHead.HasValue) adapter.IncludeLeftArrowHead = IncludeLeftArrowHead.Value;
            if (IncludeRightArrowHead.HasValue) adapter.IncludeRightArrowHead = IncludeRightArrowHead.Value;
            if (IsFilled.HasValue) adapter.IsFilled = IsFilled.Value;
            if (LineThickness.HasValue) adapter.LineThickness = LineThickness.Value;
            if (StartDegree.HasValue) adapter.StartDegree = StartDegree.Value;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
