/*
 * Presents a gradient scale's settings, stored on a GroupEntity under string keys, as typed
 * properties that read and write through the base adapter's Get*Property and SetProperty helpers,
 * with enums stored as ints. Calculated properties then lay out the element: Height and Width are
 * split into an optional range-indicator band and the scale band, and FlipScale decides whether
 * the band sits above or below the scale. MarkInfo carries the placement of one tick mark and its
 * label.
 */
using LabelEditor.EquipmentVisuals;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using System;
using System.Windows;
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
    public class GradientScalePropertyAdapter : RectangleGaugePropertyAdapter
    {
        #region PRIVATE
        /// <summary>
        /// These strings are the stored property names, so changing one stops values saved under
        /// the old name from being found; note PKEndingCalculationTime maps to "EndingCalcType".
        /// </summary>
        private const string PKStartingValue = "StartingValue";
        private const string PKEndingCalculationTime = "EndingCalcType";
        private const string PKInterval = "Interval";
        private const string PKEndingValue = "EndingValue";
        private const string PKFlipScale = "FlipScale";
        private const string PKBackgraundColor = "BackgroundColor";
        private const string PKMarkHeightPolicy = "MarkHeightPolicy";
        private const string PKTickMarkWidth = "TickMarkWidth";
        private const string PKPrintNumbers = "PrintNumbers";
        private const string PKFontSizeCalculation = "FontSizeCalculation";
        private const string PKNumbersOrientation = "NumbersOrientation";
        private const string PKNumberingFlow = "NumberingFlow";
        private const string PKFontSize = "FontSize";
        private const string PKIncludeRangeIndicator = "IncludeRangeIndicator";
        private const string PKRangeIndicatorHeight = "RangeIndicatorHeight";
        #endregion

        #region protected
        /// <summary>
        /// Hides the base LabelEntity with a GroupEntity-typed view; the getter's cast throws
        /// InvalidCastException if the base holds another entity type.
        /// </summary>
        private GroupEntity LabelEntity { get => (GroupEntity)base.LabelEntity; set => base.LabelEntity = value; }
        #endregion

        #region Public
        public GradientScalePropertyAdapter(GroupEntity labelEntity) : base(labelEntity)
        {
        }
        public int StartingValue
        {
            get => GetIntProperty(PKStartingValue);
            set => SetProperty(PKStartingValue, value);
        }
        public EndingType EndingCalcType
        {
            // Casting the stored int to the enum does no range check, so an unknown number comes
            // back as an undefined EndingType value rather than failing.
            get => (EndingType)GetIntProperty(PKEndingCalculationTime);
            set => SetProperty(PKEndingCalculationTime, (int)value);
        }
        public double Interval
        {
            get => GetDoubleProperty(PKInterval);
            set => SetProperty(PKInterval, value);
        }
        public int EndingValue
        {
            get => GetIntProperty(PKEndingValue);
            set => SetProperty(PKEndingValue, value);
        }
        public bool FlipScale
        {
            get => GetBoolProperty(PKFlipScale);
            set => SetProperty(PKFlipScale, value);
        }
        public Color BackgroundColor
        {
            get => GetColorProperty(PKBackgraundColor);
            set => SetProperty(PKBackgraundColor, value);
        }
        public TickMarkHeight MarkHeightPolicy
        {
            get => (TickMarkHeight)GetIntProperty(PKMarkHeightPolicy);
            set => SetProperty(PKMarkHeightPolicy, (int)value);
        }
        public double TickMarkWidth
        {
            get => GetDoubleProperty(PKTickMarkWidth);
            set => SetProperty(PKTickMarkWidth, value);
        }
        public bool PrintNumbers
        {
            get => GetBoolProperty(PKPrintNumbers);
            set => SetProperty(PKPrintNumbers, value);
        }
        public Orientation NumbersOrientation
        {
            get => (Orientation)GetIntProperty(PKNumbersOrientation);
            set => SetProperty(PKNumbersOrientation, (int)value);
        }
        public NumberingDirection NumberingFlow
        {
            get => (NumberingDirection)GetIntProperty(PKNumberingFlow);
            set => SetProperty(PKNumberingFlow, (int)value);
        }
        public FontSizeType FontSizeCalculation
        {
            get => (FontSizeType)GetIntProperty(PKFontSizeCalculation);
            set => SetProperty(PKFontSizeCalculation, (int)value);
        }
        public double FontSize
        {
            get => GetDoubleProperty(PKFontSize);
            set => SetProperty(PKFontSize, value);
        }
        public bool IncludeRangeIndicator
        {
            get => GetBoolProperty(PKIncludeRangeIndicator);
            set => SetProperty(PKIncludeRangeIndicator, value);
        }
        public int RangeIndicatorHeight
        {
            get => GetIntProperty(PKRangeIndicatorHeight);
            set => SetProperty(PKRangeIndicatorHeight, value);
        }

        //Calculated Properties
        public int FontSizeInDots
        {
            // The int cast truncates toward zero, so writing a dot count and reading it back can
            // differ from the inch value set directly.
            get => (int)FontSize.InchesToDots();
            set => FontSize = ((double)value).DotsToInches();
        }
        public int TickMarkWidthInDots
        {
            get => (int)TickMarkWidth.InchesToDots();
            set => TickMarkWidth = ((double)value).DotsToInches();
        }
        /// <summary>
        /// Half the tick width, e.g. a width of 0.02 gives a radius of 0.01.
        /// </summary>
        public double LineEndRadius => TickMarkWidth / 2.0;
        /// <summary>
        /// Unflipped, the band starts at 0; flipped, it starts where the scale ends. With Height
        /// 200 and band 50, the scale spans 50–200 unflipped, or 0–150 with the band at 150–200
        /// when flipped.
        /// </summary>
        public double GaugeAreaYTop => FlipScale == false ? 0 : ScaleAreaYBottom;
        /// <summary>
        /// RangeIndicatorHeight is a percentage of the element size: Height 200 and 25 give 50. The
        /// same percentage is applied to Width on the next line. Both are 0 when the indicator is
        /// off.
        /// </summary>
        public double GaugeAreaHeight => !IncludeRangeIndicator ? 0 : Height / 100.0 * RangeIndicatorHeight;
        public double GaugeAreaWidth => !IncludeRangeIndicator ? 0 : Width / 100.0 * RangeIndicatorHeight;
        public double ScaleAreaYTop => FlipScale == false ? GaugeAreaHeight : 0;
        public double ScaleAreaYBottom => FlipScale == false ? Height : Height - GaugeAreaHeight;
        public double ScaleAreaHeight => Height - GaugeAreaHeight;
        public double ScaleAreaWidth => Width - GaugeAreaWidth;
        /// <summary>
        /// Absolute difference plus two, so descending ranges work too: start 0, end 10 gives 12,
        /// and start 10, end 0 gives 12 as well.
        /// </summary>
        public int DivisionCount => Math.Abs(EndingValue - StartingValue) + 2;

        #endregion
  
    }
    /// <summary>
    /// Holds one tick mark: the start point X,Y and the line's length, plus the label text with its
    /// own position and rotation.
    /// </summary>
    public class MarkInfo
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double LineLength { get; set; }
        public string Value { get; set; }
        public double ValueX { get; set; }
        public double ValueY { get; set; }
        public double ValueRotation { get; set; }
    }
}
