using System;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The NewCircleGauge settings of one or more selected gauges (null: not set, or differing); ApplyTo writes
    /// the set values to a NewCircleGauge entity through its adapter. Also kept in the editor's default
    /// properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class NewCircleGaugeProperties : IGaugeProperties
    {
        public double? CenterRadius { get; set; }
        public bool? CutAround { get; set; }
        public bool? CutCenter { get; set; }
        public bool? CutInactiveArea { get; set; }
        public double? EndDegree { get; set; }
        public double? EndNumber { get; set; }
        public double? InRange1End { get; set; }
        public double? InRange1Start { get; set; }
        public double? InRange2End { get; set; }
        public double? InRange2Start { get; set; }
        public bool? IncludePostCaution1 { get; set; }
        public bool? IncludePostCaution2 { get; set; }
        public bool? IncludePostOutRange1 { get; set; }
        public bool? IncludePreCaution1 { get; set; }
        public bool? IncludePreCaution2 { get; set; }
        public bool? IncludePreOutRange1 { get; set; }
        public bool? IncludePreOutRange2 { get; set; }
        public bool? IncludeZone1 { get; set; }
        public bool? IncludeZone2 { get; set; }
        public bool? IsFillObject { get; set; }
        public double? PostCaution1End { get; set; }
        public double? PostCaution1Start { get; set; }
        public double? PostCaution2End { get; set; }
        public double? PostCaution2Start { get; set; }
        public double? PostOutRange1End { get; set; }
        public double? PostOutRange1Start { get; set; }
        public double? PreCaution1End { get; set; }
        public double? PreCaution1Start { get; set; }
        public double? PreCaution2End { get; set; }
        public double? PreCaution2Start { get; set; }
        public double? PreOutRange1End { get; set; }
        public double? PreOutRange1Start { get; set; }
        public double? PreOutRange2End { get; set; }
        public double? PreOutRange2Start { get; set; }
        public double? StartDegree { get; set; }
        public double? StartNumber { get; set; }

        /// <summary>
        /// Only group entities built by the new circle gauge tool qualify. ApplyTo does nothing
        /// with any other entity.
        /// </summary>
        public static bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is GroupEntity && entity.ShapeTypeId == NewCircleGaugeTool.ToolGuid;
        }

        /// <summary>
        /// Only settings that hold a value are written. A null leaves the entity's current value,
        /// so values that differ across a selection are kept.
        /// </summary>
        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new NewCircleGaugePropertyAdapter((GroupEntity)entity);
            if (CenterRadius.HasValue) adapter.CenterRadius = CenterRadius.Value;
            if (CutAround.HasValue) adapter.CutAround = CutAround.Value;
            if (CutCenter.HasValue) adapter.CutCenter = CutCenter.Value;
            if (CutInactiveArea.HasValue) adapter.CutInactiveArea = CutInactiveArea.Value;
            if (EndDegree.HasValue) adapter.EndDegree = EndDegree.Value;
            if (EndNumber.HasValue) adapter.EndNumber = EndNumber.Value;
            // Within each range the End value is written before the Start value. Each write goes
            // to the adapter on its own, so a range is briefly half-updated between the two.
            if (InRange1End.HasValue) adapter.InRange1End = InRange1End.Value;
            if (InRange1Start.HasValue) adapter.InRange1Start = InRange1Start.Value;
            if (InRange2End.HasValue) adapter.InRange2End = InRange2End.Value;
            if (InRange2Start.HasValue) adapter.InRange2Start = InRange2Start.Value;
            // An Include flag is written independently of its range bounds. A range can be
            // switched on while keeping the bounds the entity already has.
            if (IncludePostCaution1.HasValue) adapter.IncludePostCaution1 = IncludePostCaution1.Value;
            if (IncludePostCaution2.HasValue) adapter.IncludePostCaution2 = IncludePostCaution2.Value;
            // There is one post out-of-range area but two pre out-of-range areas, so the two sides
            // don't mirror each other by number.
            if (IncludePostOutRange1.HasValue) adapter.IncludePostOutRange1 = IncludePostOutRange1.Value;
            if (IncludePreCaution1.HasValue) adapter.IncludePreCaution1 = IncludePreCaution1.Value;
            if (IncludePreCaution2.HasValue) adapter.IncludePreCaution2 = IncludePreCaution2.Value;
            if (IncludePreOutRange1.HasValue) adapter.IncludePreOutRange1 = IncludePreOutRange1.Value;
            if (IncludePreOutRange2.HasValue) adapter.IncludePreOutRange2 = IncludePreOutRange2.Value;
            if (IncludeZone1.HasValue) adapter.IncludeZone1 = IncludeZone1.Value;
            if (IncludeZone2.HasValue) adapter.IncludeZone2 = IncludeZone2.Value;
            if (IsFillObject.HasValue) adapter.IsFillObject = IsFillObject.Value;
            if (PostCaution1End.HasValue) adapter.PostCaution1End = PostCaution1End.Value;
            if (PostCaution1Start.HasValue) adapter.PostCaution1Start = PostCaution1Start.Value;
            if (PostCaution2End.HasValue) adapter.PostCaution2End = PostCaution2End.Value;
            if (PostCaution2Start.HasValue) adapter.PostCaution2Start = PostCaution2Start.Value;
            if (PostOutRange1End.HasValue) adapter.PostOutRange1End = PostOutRange1End.Value;
            if (PostOutRange1Start.HasValue) adapter.PostOutRange1Start = PostOutRange1Start.Value;
            if (PreCaution1End.HasValue) adapter.PreCaution1End = PreCaution1End.Value;
            if (PreCaution1Start.HasValue) adapter.PreCaution1Start = PreCaution1Start.Value;
            if (PreCaution2End.HasValue) adapter.PreCaution2End = PreCaution2End.Value;
            if (PreCaution2Start.HasValue) adapter.PreCaution2Start = PreCaution2Start.Value;
            if (PreOutRange1End.HasValue) adapter.PreOutRange1End = PreOutRange1End.Value;
            if (PreOutRange1Start.HasValue) adapter.PreOutRange1Start = PreOutRange1Start.Value;
            if (PreOutRange2End.HasValue) adapter.PreOutRange2End = PreOutRange2End.Value;
            if (PreOutRange2Start.HasValue) adapter.PreOutRange2Start = PreOutRange2Start.Value;
            if (StartDegree.HasValue) adapter.StartDegree = StartDegree.Value;
            if (StartNumber.HasValue) adapter.StartNumber = StartNumber.Value;
        }

        /// <summary>
        /// A shallow copy is enough: all members are nullable value types.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
