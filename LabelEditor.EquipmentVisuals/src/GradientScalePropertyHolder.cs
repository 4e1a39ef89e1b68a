/*
 * Exposes the editable settings of gradient scale label entities to the label editor.
 * ReloadNewValues rebuilds the adapter list from the selected entities that pass
 * GradientScaleProperties.IsAcceptableEntity, then loads each gauge setting into Current through
 * GetPropertyValue. The wrapper properties write into Properties and raise a change notification
 * under their own name. The IsXChanged helpers compare Current with Original field by field.
 * Current, Original, Properties, Adapters and GetPropertyValue come from the generic base class.
 */
using System.Collections.Generic;
using System.Linq;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class GradientScalePropertyHolder :
        GaugePropertyHolder<GradientScaleProperties, GradientScalePropertyAdapter>
    {
        /// <summary>
        /// Never assigned in the shown constructor, so Width and Height return null
        /// while it is unset.
        /// </summary>
        private readonly EntityPropertyHolder _labelEntityPropertyHolder;

        public GradientScalePropertyHolder()
        {
        }


        #region Label Entity properties section

        public double? Width => _labelEntityPropertyHolder?.Width;

        public double? Height => _labelEntityPropertyHolder?.Height;

        #endregion

        #region Gradient Scale Properties
        public bool? IncludeRangeIndicator
        {
            get => Properties.IncludeRangeIndicator;
            // Each setter stores the value in Properties first and only then raises
            // OnPropertyChanged, so a handler that reads the property back sees the new value; the
            // value is stored as given, including null.
            set
            {
                Properties.IncludeRangeIndicator = value;
                OnPropertyChanged(nameof(IncludeRangeIndicator));
            }
        }

        public int? StartingValue
        {
            get => Properties.StartingValue;
            set
            {
                Properties.StartingValue = value;
                OnPropertyChanged(nameof(StartingValue));
            }
        }

        public int? EndingValue
        {
            get => Properties.EndingValue;
            set
            {
                Properties.EndingValue = value;
                OnPropertyChanged(nameof(EndingValue));
            }
        }

        public double? Interval
        {
            get => Properties.Interval;
            set
            {
                Properties.Interval = value;
                OnPropertyChanged(nameof(Interval));
            }
        }

        public EndingType? EndingCalcType
        {
            get => Properties.EndingCalcType;
            set
            {
                Properties.EndingCalcType = value;
                OnPropertyChanged(nameof(EndingCalcType));
            }
        }

        public TickMarkHeight? MarkHeightPolicy
        {
            get => Properties.MarkHeightPolicy;
            set
            {
                Properties.MarkHeightPolicy = value;
                OnPropertyChanged(nameof(MarkHeightPolicy));
            }
        }

        public int? TickMarkWidthInDots
        {
            get => Properties.TickMarkWidthInDots;
            set
            {
                Properties.TickMarkWidthInDots = value;
                OnPropertyChanged(nameof(TickMarkWidthInDots));
            }
        }
        #endregion

        #region IsPropertyChanged helpers
        /// <summary>
        /// Each helper uses plain !=, so for nullable fields null against a value counts as changed
        /// and null against null does not, and any floating-point field is compared exactly with no
        /// tolerance.
        /// </summary>
        public bool IsStartingValueChanged => Current.StartingValue != Original.StartingValue;
        public bool IsEndingCalcTypeChanged => Current.EndingCalcType != Original.EndingCalcType;
        public bool IsIntervalChanged => Current.Interval != Original.Interval;
        public bool IsEndingValueChanged => Current.EndingValue != Original.EndingValue;
        /// <summary>
        /// FlipScale, BackgroundColor, PrintNumbers, NumbersOrientation, NumberingFlow,
        /// FontSizeCalculation and FontSizeInDots have change helpers but no wrapper property in
        /// this class, so they reach Current only through ReloadNewValues.
        /// </summary>
        public bool IsFlipScaleChanged => Current.FlipScale != Original.FlipScale;
        public bool IsBackgroundColorChanged => Current.BackgroundColor != Original.BackgroundColor;
        public bool IsMarkHeightPolicyChanged => Current.MarkHeightPolicy != Original.MarkHeightPolicy;
        public bool IsTickMarkWidthInDotsChanged => Current.TickMarkWidthInDots != Original.TickMarkWidthInDots;
        public bool IsPrintNumbersChanged => Current.PrintNumbers != Original.PrintNumbers;
        public bool IsNumbersOrientationChanged => Current.NumbersOrientation != Original.NumbersOrientation;
        public bool IsNumberingFlowChanged => Current.NumberingFlow != Original.NumberingFlow;
        public bool IsFontSizeCalculationChanged => Current.FontSizeCalculation != Original.FontSizeCalculation;
        public bool IsFontSizeInDotsChanged => Current.FontSizeInDots != Original.FontSizeInDots;
        public bool IsIncludeRangeIndicatorChanged => Current.IncludeRangeIndicator != Original.IncludeRangeIndicator;
        public bool IsRangeIndicatorHeightChanged => Current.RangeIndicatorHeight != Original.RangeIndicatorHeight;
        /// <summary>
        /// Only the in-range area has start and length helpers; the caution and out-of-range areas
        /// and IsFillObject are loaded into Current without a matching helper.
        /// </summary>
        public bool IsInRangeAreaStartChanged => Current.InRangeAreaStart != Original.InRangeAreaStart;
        public bool IsInRangeAreaLengthChanged => Current.InRangeAreaLength != Original.InRangeAreaLength;
        #endregion

        #region Bar Gauge Properties

        public int? RangeIndicatorHeight
        {
            get => Properties.RangeIndicatorHeight;
            set
            {
                Properties.RangeIndicatorHeight = value;
                OnPropertyChanged(nameof(RangeIndicatorHeight));
            }
        }

        #endregion

        /// <summary>
        /// Replaces the adapter list and refreshes Current from the new selection; Original is not
        /// assigned here, so the IsXChanged helpers measure against whatever baseline the base
        /// class holds.
        /// </summary>
        public override void ReloadNewValues(
            IEnumerable<EntityBase> labelEntities)
        {
            // The unpacked result, not labelEntities itself, is what gets filtered and wrapped
            // below.
            var translatedSource = UnpackEntitiesFromGroupEntity(labelEntities);

            // Adapters is assigned before any GetPropertyValue call below. Entities that fail
            // IsAcceptableEntity are dropped, and ToList materialises the adapters once so later
            // reads do not rerun the filter.
            Adapters = translatedSource
                .Where(GradientScaleProperties.IsAcceptableEntity)
                .Select(lamEntity => new GradientScalePropertyAdapter(lamEntity as GroupEntity)).ToList();

            #region Gradient Scale
            // Each line hands GetPropertyValue a selector over the adapter, and the result goes
            // into Current only, without raising a change notification.
            Current.StartingValue = GetPropertyValue(e => e.StartingValue);
            Current.EndingCalcType = GetPropertyValue(e => e.EndingCalcType);
            Current.Interval = GetPropertyValue(e => e.Interval);
            Current.EndingValue = GetPropertyValue(e => e.EndingValue);
            Current.FlipScale = GetPropertyValue(e => e.FlipScale);

            Current.BackgroundColor = GetPropertyValue(e => e.BackgroundColor);
            Current.MarkHeightPolicy = GetPropertyValue(e => e.MarkHeightPolicy);
            Current.TickMarkWidthInDots = GetPropertyValue(e => e.TickMarkWidthInDots);

            Current.PrintNumbers = GetPropertyValue(e => e.PrintNumbers);
            Current.NumbersOrientation = GetPropertyValue(e => e.NumbersOrientation);
            Current.NumberingFlow = GetPropertyValue(e => e.NumberingFlow);

            Current.FontSizeCalculation = GetPropertyValue(e => e.FontSizeCalculation);
            Current.FontSizeInDots = GetPropertyValue(e => e.FontSizeInDots);
            Current.IncludeRangeIndicator = GetPropertyValue(e => e.IncludeRangeIndicator);
            // RangeIndicatorHeight alone is also assigned through its wrapper property, so it is
            // written into Properties and raises OnPropertyChanged before the same value is stored
            // in Current.
            RangeIndicatorHeight = GetPropertyValue(e => e.RangeIndicatorHeight);
            Current.RangeIndicatorHeight = GetPropertyValue(e => e.RangeIndicatorHeight);
            #endregion

            #region BarGauge

            // The bar gauge areas are loaded as start and length pairs, the same pairs that
            // GradientScaleShape.ResizeShape scales together.
            Current.IsFillObject = GetPropertyValue(e => e.IsFillObject);
            Current.InRangeAreaStart = GetPropertyValue(e => e.InRangeAreaStart);
            Current.InRangeAreaLength = GetPropertyValue(e => e.InRangeAreaLength);

            Current.CautionRangeAreaOneStart = GetPropertyValue(e => e.CautionRangeAreaOneStart);
            Current.CautionRangeAreaOneLength = GetPropertyValue(e => e.CautionRangeAreaOneLength);

            Current.CautionRangeAreaTwoStart = GetPropertyValue(e => e.CautionRangeAreaTwoStart);
            Current.CautionRangeAreaTwoLength = GetPropertyValue(e => e.CautionRangeAreaTwoLength);

            Current.OutRangeAreaOneStart = GetPropertyValue(e => e.OutRangeAreaOneStart);
            Current.OutRangeAreaOneLength = GetPropertyValue(e => e.OutRangeAreaOneLength);

            Current.OutRangeAreaTwoStart = GetPropertyValue(e => e.OutRangeAreaTwoStart);
            Current.OutRangeAreaTwoLength = GetPropertyValue(e => e.OutRangeAreaTwoLength);

            #endregion
        }
    }
}
