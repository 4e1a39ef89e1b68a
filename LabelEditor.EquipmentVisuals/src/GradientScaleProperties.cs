using System;
using System.Windows.Media;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// The GradientScale settings of one or more selected gauges (null: not set, or differing); ApplyTo writes
    /// the set values to a GradientScale entity through its adapter. Also kept in the editor's default
    /// properties (AppliableProperties) for new shapes.
    /// </summary>
    [Serializable]
    public class GradientScaleProperties : IGaugeProperties
    {
        // The values a scale gets when a setting is left empty in the property panel.
        public const int DefaultStartingValue = 0;
        /// <summary>
        /// The interval default is a double while the other defaults are ints, matching the types
        /// of their properties.
        /// </summary>
        public const double DefaultInterval = 1;
        public const int DefaultTickMarkWidthInDots = 2;
        public const int DefaultRangeIndicatorHeight = 25;

        /// <summary>
        /// Color here is the WPF value type, so it is copied along with the other members on Clone.
        /// </summary>
        public Color? BackgroundColor { get; set; }
        public double? CautionRangeAreaOneLength { get; set; }
        public double? CautionRangeAreaOneStart { get; set; }
        public double? CautionRangeAreaTwoLength { get; set; }
        public double? CautionRangeAreaTwoStart { get; set; }
        public EndingType? EndingCalcType { get; set; }
        public int? EndingValue { get; set; }
        public bool? FlipScale { get; set; }
        public FontSizeType? FontSizeCalculation { get; set; }
        public int? FontSizeInDots { get; set; }
        public double? InRangeAreaLength { get; set; }
        public double? InRangeAreaStart { get; set; }
        public bool? IncludeRangeIndicator { get; set; }
        public double? Interval { get; set; }
        public bool? IsFillObject { get; set; }
        public TickMarkHeight? MarkHeightPolicy { get; set; }
        public NumberingDirection? NumberingFlow { get; set; }
        public Orientation? NumbersOrientation { get; set; }
        public double? OutRangeAreaOneLength { get; set; }
        public double? OutRangeAreaOneStart { get; set; }
        public double? OutRangeAreaTwoLength { get; set; }
        public double? OutRangeAreaTwoStart { get; set; }
        public bool? PrintNumbers { get; set; }
        public int? RangeIndicatorHeight { get; set; }
        public int? StartingValue { get; set; }
        public int? TickMarkWidthInDots { get; set; }

        /// <summary>
        /// Only group entities built by the gradient-scale tool qualify. ApplyTo does nothing with
        /// any other entity.
        /// </summary>
        public static bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is GroupEntity && entity.ShapeTypeId == GradientScaleTool.ToolGuid;
        }

        /// <summary>
        /// Writes go one property at a time in name order. Between two writes the entity holds a
        /// mix of old and new settings.
        /// </summary>
        public void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
            {
                return;
            }
            var adapter = new GradientScalePropertyAdapter((GroupEntity)entity);
            // Only settings that hold a value are written. A null leaves the entity's value as it
            // is, so differing values across a selection survive.
            if (BackgroundColor.HasValue) adapter.BackgroundColor = BackgroundColor.Value;
            if (CautionRangeAreaOneLength.HasValue) adapter.CautionRangeAreaOneLength = CautionRangeAreaOneLength.Value;
            if (CautionRangeAreaOneStart.HasValue) adapter.CautionRangeAreaOneStart = CautionRangeAreaOneStart.Value;
            if (CautionRangeAreaTwoLength.HasValue) adapter.CautionRangeAreaTwoLength = CautionRangeAreaTwoLength.Value;
            if (CautionRangeAreaTwoStart.HasValue) adapter.CautionRangeAreaTwoStart = CautionRangeAreaTwoStart.Value;
            // The calculation type and the value are separate settings. Either one can be applied
            // without the other.
            if (EndingCalcType.HasValue) adapter.EndingCalcType = EndingCalcType.Value;
            if (EndingValue.HasValue) adapter.EndingValue = EndingValue.Value;
            if (FlipScale.HasValue) adapter.FlipScale = FlipScale.Value;
            // The font-size mode and the size in dots are likewise independent here. Setting one
            // leaves the other as stored.
            if (FontSizeCalculation.HasValue) adapter.FontSizeCalculation = FontSizeCalculation.Value;
            if (FontSizeInDots.HasValue) adapter.FontSizeInDots = FontSizeInDots.Value;
            if (InRangeAreaLength.HasValue) adapter.InRangeAreaLength = InRangeAreaLength.Value;
            if (InRangeAreaStart.HasValue) adapter.InRangeAreaStart = InRangeAreaStart.Value;
            if (IncludeRangeIndicator.HasValue) adapter.IncludeRangeIndicator = IncludeRangeIndicator.Value;
            if (Interval.HasValue) adapter.Interval = Interval.Value;
            if (IsFillObject.HasValue) adapter.IsFillObject = IsFillObject.Value;
            if (MarkHeightPolicy.HasValue) adapter.MarkHeightPolicy = MarkHeightPolicy.Value;
            if (NumberingFlow.HasValue) adapter.NumberingFlow = NumberingFlow.Value;
            if (NumbersOrientation.HasValue) adapter.NumbersOrientation = NumbersOrientation.Value;
            if (OutRangeAreaOneLength.HasValue) adapter.OutRangeAreaOneLength = OutRangeAreaOneLength.Value;
            if (OutRangeAreaOneStart.HasValue) adapter.OutRangeAreaOneStart = OutRangeAreaOneStart.Value;
            if (OutRangeAreaTwoLength.HasValue) adapter.OutRangeAreaTwoLength = OutRangeAreaTwoLength.Value;
            if (OutRangeAreaTwoStart.HasValue) adapter.OutRangeAreaTwoStart = OutRangeAreaTwoStart.Value;
            if (PrintNumbers.HasValue) adapter.PrintNumbers = PrintNumbers.Value;
            if (RangeIndicatorHeight.HasValue) adapter.RangeIndicatorHeight = RangeIndicatorHeight.Value;
            if (StartingValue.HasValue) adapter.StartingValue = StartingValue.Value;
            if (TickMarkWidthInDots.HasValue) adapter.TickMarkWidthInDots = TickMarkWidthInDots.Value;
        }

        /// <summary>
        /// A shallow copy is enough: members are nullable numbers, enums and a Color, all value
        /// types.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
