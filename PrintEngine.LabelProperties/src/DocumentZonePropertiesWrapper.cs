using System.Windows;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// The settings of a line-mode zone (font, line count, alignment, rotation, wire mark, auto
    /// fit) read from and written to the font, rich-text and stacked-text sets of a
    /// <see cref="DefaultProperties"/>, so that new zones and their lines get them.
    /// </summary>
    public class DocumentZonePropertiesWrapper
    {
        private readonly DefaultProperties _defaults;

        public DocumentZonePropertiesWrapper(DefaultProperties defaults)
        {
            _defaults = defaults;
            if (_defaults.FontProperties == null) _defaults.FontProperties = new FontProperties();
            if (_defaults.RichTextProperties == null) _defaults.RichTextProperties = new RichTextProperties();
            if (_defaults.StackedTextProperties == null) _defaults.StackedTextProperties = new StackedTextProperties();
        }

        public string FontFamily
        {
            get { return _defaults.FontProperties.FontFamily; }
            set { _defaults.FontProperties.FontFamily = value; }
        }

        public double? FontSize
        {
            get { return _defaults.FontProperties.FontSize; }
            set { _defaults.FontProperties.FontSize = value; }
        }

        public int? FixedLineCount
        {
            get { return _defaults.StackedTextProperties.FixedLineCount; }
            set { _defaults.StackedTextProperties.FixedLineCount = value; }
        }

        public VerticalAlignment? VerticalAlignment
        {
            get { return _defaults.StackedTextProperties.VerticalAlignment; }
            set { _defaults.StackedTextProperties.VerticalAlignment = value; }
        }

        public double? Rotation
        {
            get { return _defaults.StackedTextProperties.Rotation; }
            set { _defaults.StackedTextProperties.Rotation = value; }
        }

        public bool? IsWireMarked
        {
            get { return _defaults.StackedTextProperties.WireMark; }
            set { _defaults.StackedTextProperties.WireMark = value; }
        }

        /// <summary>Auto fit of the zone's lines (a rich-text setting).</summary>
        public bool? IsAutoFit
        {
            get { return _defaults.RichTextProperties.AutoFit; }
            set { _defaults.RichTextProperties.AutoFit = value; }
        }
    }
}
