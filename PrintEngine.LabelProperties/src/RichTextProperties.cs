using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrintEngine.UDF;
using PrintEngine.UDF.Enumerations;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Layout settings of a rich text entity: auto fit, wrapping, alignment, spacing and
    /// vertical input.
    /// </summary>
    [Serializable]
    public class RichTextProperties : EntityPropertiesBase
    {
        private bool? _autoFit;
        private bool? _autoNumbered;
        private bool? _canToggleVerticalInput;
        private bool? _canVerticallyAutoSizeWithWrap;
        private double? _expandCondensePercentage;
        private double? _heightAdjustment;
        private HorizontalAlignment? _horizontalAlignment;
        private bool? _isVerticalInputEnabled;
        private bool? _isWrapText;
        private double? _lineSpacing;
        private double? _maxAutoSizedHeightWithWrap;
        private double? _minAutoSizedHeightWithWrap;
        private bool? _trimVerticalMargins;
        private bool? _underline6And9;
        private VerticalAlignment? _verticalAlignment;
        private WeedingType? _weeding;
        [NonSerialized]
        private RichTextBox _richTextBox;
        [NonSerialized]
        private object _selectionProperties;

        public bool? AutoFit { get { return _autoFit; } set { Set(ref _autoFit, value, "AutoFit"); } }
        public bool? AutoNumbered { get { return _autoNumbered; } set { Set(ref _autoNumbered, value, "AutoNumbered"); } }
        public bool? CanToggleVerticalInput { get { return _canToggleVerticalInput; } set { Set(ref _canToggleVerticalInput, value, "CanToggleVerticalInput"); } }
        public bool? CanVerticallyAutoSizeWithWrap { get { return _canVerticallyAutoSizeWithWrap; } set { Set(ref _canVerticallyAutoSizeWithWrap, value, "CanVerticallyAutoSizeWithWrap"); } }
        public double? ExpandCondensePercentage { get { return _expandCondensePercentage; } set { Set(ref _expandCondensePercentage, value, "ExpandCondensePercentage"); } }
        public double? HeightAdjustment { get { return _heightAdjustment; } set { Set(ref _heightAdjustment, value, "HeightAdjustment"); } }
        public HorizontalAlignment? HorizontalAlignment { get { return _horizontalAlignment; } set { Set(ref _horizontalAlignment, value, "HorizontalAlignment"); } }
        public bool? IsVerticalInputEnabled { get { return _isVerticalInputEnabled; } set { Set(ref _isVerticalInputEnabled, value, "IsVerticalInputEnabled"); } }
        public bool? IsWrapText { get { return _isWrapText; } set { Set(ref _isWrapText, value, "IsWrapText"); } }
        public double? LineSpacing { get { return _lineSpacing; } set { Set(ref _lineSpacing, value, "LineSpacing"); } }
        public double? MaxAutoSizedHeightWithWrap { get { return _maxAutoSizedHeightWithWrap; } set { Set(ref _maxAutoSizedHeightWithWrap, value, "MaxAutoSizedHeightWithWrap"); } }
        public double? MinAutoSizedHeightWithWrap { get { return _minAutoSizedHeightWithWrap; } set { Set(ref _minAutoSizedHeightWithWrap, value, "MinAutoSizedHeightWithWrap"); } }
        public bool? TrimVerticalMargins { get { return _trimVerticalMargins; } set { Set(ref _trimVerticalMargins, value, "TrimVerticalMargins"); } }
        public bool? Underline6And9 { get { return _underline6And9; } set { Set(ref _underline6And9, value, "Underline6And9"); } }
        public VerticalAlignment? VerticalAlignment { get { return _verticalAlignment; } set { Set(ref _verticalAlignment, value, "VerticalAlignment"); } }
        public WeedingType? Weeding { get { return _weeding; } set { Set(ref _weeding, value, "Weeding"); } }

        [NotASnapshotValue]
        public RichTextBox RichTextBox { get { return _richTextBox; } set { _richTextBox = value; } }

        [NotASnapshotValue]
        public object SelectionProperties { get { return _selectionProperties; } set { _selectionProperties = value; } }

        public override bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is RichTextEntity;
        }

        public override void ReadFrom(EntityBase entity)
        {
            var text = entity as RichTextEntity;
            if (text == null)
                return;
            AutoFit = text.AutoFit;
            AutoNumbered = text.AutoNumbered;
            CanVerticallyAutoSizeWithWrap = text.CanVerticallyAutoSizeWithWrap;
            ExpandCondensePercentage = text.ExpandCondensePercentage;
            HeightAdjustment = text.HeightAdjustment;
            IsVerticalInputEnabled = text.IsVerticalInputEnabled;
            IsWrapText = text.IsWrapText;
            MaxAutoSizedHeightWithWrap = text.MaxAutoSizedHeightWithWrap;
            MinAutoSizedHeightWithWrap = text.MinAutoSizedHeightWithWrap;
            TrimVerticalMargins = text.TrimVerticalMargins;
            Underline6And9 = text.Underline6And9;
            VerticalAlignment = text.VerticalTextAlignment;
            Weeding = text.Weeding;
            var document = text.Value;
            // With no document, alignment, spacing and CanToggleVerticalInput keep their previous
            // values.
            if (document != null)
            {
                // Only the first paragraph decides the alignment. The document's own alignment is
                // used only when there are no paragraphs.
                HorizontalAlignment = ToHorizontalAlignment(document.Paragraphs.Count > 0 ? document.Paragraphs[0].TextAlignment : document.TextAlignment);
                var spacings = document.Paragraphs.Select(p => p.LineSpacing).Distinct().ToList();
                // Differing spacings, or no paragraphs at all, give null.
                LineSpacing = spacings.Count == 1 ? spacings[0] : (double?)null;
                var plainText = document.Text ?? string.Empty;
                // The first and last index match only when there is no Environment.NewLine (both
                // -1) or exactly one. For example, "A" + NewLine + "B" gives true, and three lines
                // give false. Other line breaks are not counted.
                CanToggleVerticalInput = plainText.IndexOf(Environment.NewLine, StringComparison.Ordinal) == plainText.LastIndexOf(Environment.NewLine, StringComparison.Ordinal);
            }
        }

        public override void ApplyTo(EntityBase entity)
        {
            var text = entity as RichTextEntity;
            if (text == null)
                return;
            // CanToggleVerticalInput is only derived when reading and is never written back.
            if (AutoFit.HasValue) text.AutoFit = AutoFit.Value;
            if (AutoNumbered.HasValue) text.AutoNumbered = AutoNumbered.Value;
            if (CanVerticallyAutoSizeWithWrap.HasValue) text.CanVerticallyAutoSizeWithWrap = CanVerticallyAutoSizeWithWrap.Value;
            if (ExpandCondensePercentage.HasValue) text.ExpandCondensePercentage = ExpandCondensePercentage.Value;
            if (HeightAdjustment.HasValue) text.HeightAdjustment = HeightAdjustment.Value;
            if (IsVerticalInputEnabled.HasValue) text.IsVerticalInputEnabled = IsVerticalInputEnabled.Value;
            if (IsWrapText.HasValue) text.IsWrapText = IsWrapText.Value;
            if (MaxAutoSizedHeightWithWrap.HasValue) text.MaxAutoSizedHeightWithWrap = MaxAutoSizedHeightWithWrap.Value;
            if (MinAutoSizedHeightWithWrap.HasValue) text.MinAutoSizedHeightWithWrap = MinAutoSizedHeightWithWrap.Value;
            if (TrimVerticalMargins.HasValue) text.TrimVerticalMargins = TrimVerticalMargins.Value;
            if (Underline6And9.HasValue) text.Underline6And9 = Underline6And9.Value;
            if (VerticalAlignment.HasValue) text.VerticalTextAlignment = VerticalAlignment.Value;
            if (Weeding.HasValue) text.Weeding = Weeding.Value;
            // The document is cloned, edited and assigned as a whole, so the entity's current
            // document is not changed in place.
            if ((HorizontalAlignment.HasValue || LineSpacing.HasValue) && text.Value != null)
            {
                var document = text.Value.Clone();
                foreach (var paragraph in document.Paragraphs)
                {
                    if (HorizontalAlignment.HasValue) paragraph.TextAlignment = ToTextAlignment(HorizontalAlignment.Value);
                    if (LineSpacing.HasValue) paragraph.LineSpacing = LineSpacing.Value;
                }
                // The document alignment is set too, so a document with no paragraphs also takes
                // the new alignment.
                if (HorizontalAlignment.HasValue) document.TextAlignment = ToTextAlignment(HorizontalAlignment.Value);
                text.Value = document;
            }
        }

        /// <summary>
        /// Justify maps to Stretch and back, so all four alignments round-trip. Anything else
        /// becomes Left.
        /// </summary>
        public static HorizontalAlignment ToHorizontalAlignment(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Center: return System.Windows.HorizontalAlignment.Center;
                case TextAlignment.Right: return System.Windows.HorizontalAlignment.Right;
                case TextAlignment.Justify: return System.Windows.HorizontalAlignment.Stretch;
                default: return System.Windows.HorizontalAlignment.Left;
            }
        }

        public static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case System.Windows.HorizontalAlignment.Center: return TextAlignment.Center;
                case System.Windows.HorizontalAlignment.Right: return TextAlignment.Right;
                case System.Windows.HorizontalAlignment.Stretch: return TextAlignment.Justify;
                default: return TextAlignment.Left;
            }
        }
    }

    [Serializable]
    public class RichTextPropertyHolder : RichTextProperties, IPropertyHolder
    {
        /// <summary>The values as loaded (or last reset), or null before loading.</summary>
        public RichTextProperties Original
        {
            get { return OriginalValues as RichTextProperties; }
        }
    }
}
