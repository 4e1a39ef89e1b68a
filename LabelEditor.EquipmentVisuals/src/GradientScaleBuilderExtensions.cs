/*
 * Copies the changed gradient-scale settings from a property holder onto the builder's label
 * entity, then corrects dependent values so the scale can still be laid out. NormalizeAndApply
 * calls ReflectProperties first and then runs a fixed sequence of checks. Each check is gated on
 * the holder's Is...Changed flags and covers start and end values, interval bounds, range
 * indicator height, fixed font size fitting, minimum mark interval, tick mark width and range
 * indicator overlap. The order matters because later checks read values that earlier ones may have
 * rewritten: the font fit uses the clamped interval, and the overlap check uses the fitted font
 * size. All state lives on builder.LabelEntity, and the holder is only read.
 */
using System;
using System.Linq;

namespace LabelEditor.EquipmentVisuals
{
    public static class GradientScaleBuilderExtensions
    {
        /// <summary>
        /// Works in place on builder.LabelEntity and returns nothing, so callers read the corrected
        /// values back from the entity.
        /// </summary>
        public static void NormalizeAndApply(this GradientScaleBuilder builder, GradientScalePropertyHolder gradientScaleProperties)
        {
            // Must run first so every check below sees the newly assigned values rather than the
            // previous ones.
            builder.ReflectProperties(gradientScaleProperties);
            // The ending value is only corrected in EndingValue mode. For example, start 10 and
            // end 5 gives end 11. Start 0 and end 500 with MaxAllowedDiffBetweenValues 100 gives
            // end 100.
            if (gradientScaleProperties.IsStartingValueChanged || gradientScaleProperties.IsEndingValueChanged ||
                gradientScaleProperties.IsEndingCalcTypeChanged)
                if (builder.LabelEntity.EndingCalcType == EndingType.EndingValue)
                {
                    if (builder.LabelEntity.EndingValue <= builder.LabelEntity.StartingValue)
                        builder.LabelEntity.EndingValue = builder.LabelEntity.StartingValue + 1;
                    else if (Math.Abs(builder.LabelEntity.EndingValue - builder.LabelEntity.StartingValue) > builder.MaxAllowedDiffBetweenValues)
                        builder.LabelEntity.EndingValue = builder.LabelEntity.StartingValue + builder.MaxAllowedDiffBetweenValues;
                }
            // Keeps Interval within [MinAllowedInterval, MaxAllowedInterval]. The else binds to
            // the inner if, so nothing happens when IsIntervalChanged is false.
            if (gradientScaleProperties.IsIntervalChanged)
                if (builder.LabelEntity.Interval < builder.MinAllowedInterval)
                    builder.LabelEntity.Interval = builder.MinAllowedInterval;
                else if (builder.LabelEntity.Interval > builder.MaxAllowedInterval)
                    builder.LabelEntity.Interval = builder.MaxAllowedInterval;
            // RangeIndicatorHeight is kept as a 0 to 100 percentage, so -5 becomes 0 and 130
            // becomes 100.
            if (gradientScaleProperties.IsRangeIndicatorHeightChanged)
                if (builder.LabelEntity.RangeIndicatorHeight < 0)
                    builder.LabelEntity.RangeIndicatorHeight = 0;
                else if (builder.LabelEntity.RangeIndicatorHeight > 100)
                    builder.LabelEntity.RangeIndicatorHeight = 100;
            // Runs only for printed numbers with a fixed font size, and only when a number or font
            // setting changed. It can shrink FontSize up to four times in a row: first to fit the
            // scale height, then to fit the left edge, then to fit the right edge.
            if (builder.LabelEntity.PrintNumbers && builder.LabelEntity.FontSizeCalculation == FontSizeType.FixedSize)
                if (gradientScaleProperties.IsPrintNumbersChanged || gradientScaleProperties.IsFontSizeCalculationChanged ||
                    gradientScaleProperties.IsFontSizeInDotsChanged || gradientScaleProperties.IsNumbersOrientationChanged)
                {
                    double valueAreaSize;
                    bool lastMarkIsEndingMark;
                    switch (builder.LabelEntity.EndingCalcType)
                    {
                        case EndingType.Interval:
                            // In Interval mode the area is at least one interval wide; for
                            // example, Width 50 and Interval 80 give 80.
                            valueAreaSize = Math.Max(builder.LabelEntity.Width, builder.LabelEntity.Interval);
                            lastMarkIsEndingMark = false;
                            break;
                        case EndingType.EndingValue:
                            valueAreaSize = builder.LabelEntity.Width;
                            // In EndingValue mode the last mark is the ending value, which is why
                            // the right-edge check further down runs only in this mode.
                            lastMarkIsEndingMark = true;
                            break;
                        default: throw new NotSupportedException();
                    }
                    double fontSizeInDots;
                    // The code below needs at least one mark, because Max and marks[0] throw on an
                    // empty list.
                    var marks = builder.CalculateMarkInfos(valueAreaSize, builder.LabelEntity.FontSizeCalculation, lastMarkIsEndingMark, out fontSizeInDots);
                    var maxLineLength = marks.Max(lamItem => lamItem.LineLength);
                    switch (builder.LabelEntity.NumbersOrientation)
                    {
                        case Orientation.Horizontal:
                            if (maxLineLength + builder.LabelEntity.FontSize > builder.LabelEntity.ScaleAreaHeight)
                                builder.LabelEntity.FontSize = builder.LabelEntity.ScaleAreaHeight - maxLineLength;
                            break;
                        case Orientation.Vertical:
                            // Vertical numbers run along the height, so the width of the longest
                            // value string is what counts. GetFontHeight turns the leftover height
                            // back into a font size for that character count.
                            var maxValueLength = marks.Max(lamValueItem => lamValueItem.Value.Length);
                            if (maxLineLength + GradientScaleBuilder.FontInfo.GetValueAreaWidth(maxValueLength, builder.LabelEntity.FontSize) > builder.LabelEntity.ScaleAreaHeight)
                                builder.LabelEntity.FontSize = GradientScaleBuilder.FontInfo.GetFontHeight(maxValueLength, builder.LabelEntity.ScaleAreaHeight - maxLineLength);
                            break;
                        default: throw new NotSupportedException();
                    }
                    // Text is centred on its mark, so the first mark's label may be at most twice
                    // its X wide. For example, X 6 allows a label 12 wide.
                    var firstMark = marks[0];
                    switch (builder.LabelEntity.NumbersOrientation)
                    {
                        case Orientation.Horizontal:
                            if (firstMark.ValueX < 0)
                                builder.LabelEntity.FontSize = GradientScaleBuilder.FontInfo.GetFontHeight(firstMark.Value.Length, firstMark.X * 2);
                            break;
                        case Orientation.Vertical:
                            // For vertical numbers, half the font-area height sits on each side of
                            // the mark, so the font is shrunk when the upper half would cross
                            // zero.
                            if (firstMark.X - GradientScaleBuilder.FontInfo.GetFontAreaHeight(builder.LabelEntity.FontSize) / 2 < 0)
                                builder.LabelEntity.FontSize = GradientScaleBuilder.FontInfo.GetFontHeight(firstMark.X * 2);
                            break;
                        default: throw new NotSupportedException();
                    }
                    // With Width 200 and a last mark at X 195, the label may be at most (200 -
                    // 195) * 2 = 10 wide.
                    if (builder.LabelEntity.EndingCalcType == EndingType.EndingValue)
                    {
                        var lastMark = marks[marks.Count - 1];
                        switch (builder.LabelEntity.NumbersOrientation)
                        {
                            case Orientation.Horizontal:
                                if (lastMark.ValueX + GradientScaleBuilder.FontInfo.GetValueAreaWidth(lastMark.Value.Length, builder.LabelEntity.FontSize) > builder.LabelEntity.Width)
                                    builder.LabelEntity.FontSize = GradientScaleBuilder.FontInfo.GetFontHeight(lastMark.Value.Length, (builder.LabelEntity.Width - lastMark.X) * 2);
                                break;
                            case Orientation.Vertical:
                                if (lastMark.X + GradientScaleBuilder.FontInfo.GetFontAreaHeight(builder.LabelEntity.FontSize) / 2 > builder.LabelEntity.Width)
                                    builder.LabelEntity.FontSize = GradientScaleBuilder.FontInfo.GetFontHeight((builder.LabelEntity.Width - lastMark.X) * 2);
                                break;
                            default: throw new NotSupportedException();
                        }
                    }

                }
            // In Interval mode the interval is raised to GetMinMarkInterval when the mode or the
            // interval changed. This runs after the min/max clamp above.
            if (builder.LabelEntity.EndingCalcType == EndingType.Interval)
                if (gradientScaleProperties.IsEndingCalcTypeChanged || gradientScaleProperties.IsIntervalChanged)
                {
                    var minMarkInterval = builder.GetMinMarkInterval();
                    if (builder.LabelEntity.Interval < minMarkInterval)
                        builder.LabelEntity.Interval = minMarkInterval;
                }
            if (gradientScaleProperties.IsTickMarkWidthInDotsChanged)
            {
                // Caps TickMarkWidth at the mark spacing that GetMarkInterval returns for the full
                // label width.
                var maxTickMarkWidth = builder.GetMarkInterval(builder.LabelEntity.Width);
                if (builder.LabelEntity.TickMarkWidth > maxTickMarkWidth)
                    builder.LabelEntity.TickMarkWidth = maxTickMarkWidth;
            }
            // When the range indicator is switched or resized, this checks whether tick lines plus
            // numbers overflow ScaleAreaHeight, using the same measures as the fit above.
            if (builder.LabelEntity.PrintNumbers && builder.LabelEntity.FontSizeCalculation == FontSizeType.FixedSize)
                if (gradientScaleProperties.IsIncludeRangeIndicatorChanged || gradientScaleProperties.IsRangeIndicatorHeightChanged)
                {
                    double valueAreaSize, fSize;
                    bool lastMarkIsEndingMark;
                    switch (builder.LabelEntity.EndingCalcType)
                    {
                        case EndingType.Interval:
                            // Same choice as Math.Max in the first fit: never narrower than one
                            // interval.
                            valueAreaSize = (builder.LabelEntity.Width < builder.LabelEntity.Interval) ? builder.LabelEntity.Interval : builder.LabelEntity.Width;
                            lastMarkIsEndingMark = false;
                            break;
                        case EndingType.EndingValue:
                            valueAreaSize = builder.LabelEntity.Width;
                            lastMarkIsEndingMark = true;
                            break;
                        default: throw new NotSupportedException();
                    }
                    var maxLineLength = builder.CalculateMarkInfos(valueAreaSize, builder.LabelEntity.FontSizeCalculation, lastMarkIsEndingMark, out fSize).Max(lamItem => lamItem.LineLength);
                    bool rangeOverlappsValues;
                    switch (builder.LabelEntity.NumbersOrientation)
                    {
                        case Orientation.Horizontal:
                            rangeOverlappsValues = maxLineLength + builder.LabelEntity.FontSize > builder.LabelEntity.ScaleAreaHeight;
                            break;
                        case Orientation.Vertical:
                            // Marks are recomputed over the full Width with an ending mark,
                            // whatever the ending type, only to find the longest value string.
                            var maxValueLength = builder.CalculateMarkInfos(builder.LabelEntity.Width, builder.LabelEntity.FontSizeCalculation, true, out fSize).Max(lamValueItem => lamValueItem.Value.Length);
                            rangeOverlappsValues = maxLineLength + GradientScaleBuilder.FontInfo.GetValueAreaWidth(maxValueLength, builder.LabelEntity.FontSize) > builder.LabelEntity.ScaleAreaHeight;
                            break;
                        default: throw new NotSupportedException();
                    }
                    // On overlap, the indicator height becomes the share of Height left after
                    // GetMinScaleAreaHeightForCustomFontSize, scaled to a percentage and rounded
                    // by Convert.ToInt32.
                    if (rangeOverlappsValues)
                        builder.LabelEntity.RangeIndicatorHeight = Convert.ToInt32(((builder.LabelEntity.Height - builder.GetMinScaleAreaHeightForCustomFontSize()) / builder.LabelEntity.Height) * 100.0);
                }
        }
        /// <summary>
        /// Assigns only properties whose flag is set. Nullable inputs read with ?? fall back to
        /// defaults. Those read with .Value must hold a value whenever their flag is set, or
        /// Nullable.Value throws.
        /// </summary>
        private static void ReflectProperties(this GradientScaleBuilder builder, GradientScalePropertyHolder gradientScaleProperties)
        {
            if (gradientScaleProperties.IsStartingValueChanged)
                builder.LabelEntity.StartingValue = gradientScaleProperties.Properties.StartingValue ?? GradientScaleProperties.DefaultStartingValue;
            if (gradientScaleProperties.IsEndingCalcTypeChanged)
                builder.LabelEntity.EndingCalcType = gradientScaleProperties.Properties.EndingCalcType.Value;
            if (gradientScaleProperties.IsIntervalChanged)
                builder.LabelEntity.Interval = gradientScaleProperties.Properties.Interval ?? GradientScaleProperties.DefaultInterval;
            // The fallback uses StartingValue, which may have just been assigned above, so it
            // stays one above the current start.
            if (gradientScaleProperties.IsEndingValueChanged)
                builder.LabelEntity.EndingValue = gradientScaleProperties.Properties.EndingValue ?? (builder.LabelEntity.StartingValue + 1);
            if (gradientScaleProperties.IsFlipScaleChanged)
                builder.LabelEntity.FlipScale = gradientScaleProperties.Properties.FlipScale.Value;
            if (gradientScaleProperties.IsBackgroundColorChanged)
                builder.LabelEntity.BackgroundColor = gradientScaleProperties.Properties.BackgroundColor.Value;
            if (gradientScaleProperties.IsMarkHeightPolicyChanged)
                builder.LabelEntity.MarkHeightPolicy = gradientScaleProperties.Properties.MarkHeightPolicy.Value;
            if (gradientScaleProperties.IsTickMarkWidthInDotsChanged)
                builder.LabelEntity.TickMarkWidthInDots = gradientScaleProperties.Properties.TickMarkWidthInDots ?? GradientScaleProperties.DefaultTickMarkWidthInDots;
            if (gradientScaleProperties.IsPrintNumbersChanged)
                builder.LabelEntity.PrintNumbers = gradientScaleProperties.Properties.PrintNumbers.Value;
            if (gradientScaleProperties.IsNumbersOrientationChanged)
                builder.LabelEntity.NumbersOrientation = gradientScaleProperties.Properties.NumbersOrientation.Value;
            if (gradientScaleProperties.IsNumberingFlowChanged)
                builder.LabelEntity.NumberingFlow = gradientScaleProperties.Properties.NumberingFlow.Value;
            if (gradientScaleProperties.IsFontSizeCalculationChanged)
                builder.LabelEntity.FontSizeCalculation = gradientScaleProperties.Properties.FontSizeCalculation.Value;
            // A null FontSizeInDots means a calculated size. Marks are computed with
            // FontSizeType.Calculated over the full Width, and FontSize takes the computed size
            // only if at least one mark came back.
            if (gradientScaleProperties.IsFontSizeInDotsChanged)
                if (gradientScaleProperties.Properties.FontSizeInDots != null)
                    builder.LabelEntity.FontSizeInDots = gradientScaleProperties.Properties.FontSizeInDots.Value;
                else
                {
                    double fSize;
                    var markInfos = builder.CalculateMarkInfos(builder.LabelEntity.Width, FontSizeType.Calculated, true, out fSize);
                    if (markInfos.Count > 0)
                        builder.LabelEntity.FontSize = fSize;
                }
            if (gradientScaleProperties.IsIncludeRangeIndicatorChanged)
                builder.LabelEntity.IncludeRangeIndicator = gradientScaleProperties.Properties.IncludeRangeIndicator.Value;
            if (gradientScaleProperties.IsRangeIndicatorHeightChanged)
                builder.LabelEntity.RangeIndicatorHeight = gradientScaleProperties.Properties.RangeIndicatorHeight ?? GradientScaleProperties.DefaultRangeIndicatorHeight;
            // A missing in-range start or length becomes the default value of its type.
            if (gradientScaleProperties.IsInRangeAreaStartChanged)
                builder.LabelEntity.InRangeAreaStart = gradientScaleProperties.Properties.InRangeAreaStart.GetValueOrDefault();
            if (gradientScaleProperties.IsInRangeAreaLengthChanged)
                builder.LabelEntity.InRangeAreaLength = gradientScaleProperties.Properties.InRangeAreaLength.GetValueOrDefault();
        }
    }
}
