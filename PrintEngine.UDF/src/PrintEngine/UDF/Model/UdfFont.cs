using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Font of a rich-text document, paragraph or run, and of barcode human-readable text.
    /// Size is kept in the unit the editor gives it and copied unchanged to WPF text elements.
    /// </summary>
    [Serializable]
    public class UdfFont : ICloneable
    {
        public const string DefaultFontFamily = "Arial";
        public const double DefaultSize = 12d;

        public UdfFont()
            : this(DefaultFontFamily, DefaultSize)
        {
        }

        public UdfFont(string fontFamily, double size)
        {
            FontFamily = fontFamily;
            Size = size;
            Color = Colors.Black;
            BaselineAlignment = BaselineAlignment.Baseline;
        }

        public string FontFamily { get; set; }
        public double Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool StrikeOut { get; set; }
        public Color Color { get; set; }
        public BaselineAlignment BaselineAlignment { get; set; }

        /// <summary>The text is shown in capitals.</summary>
        public bool AllCaps { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// True when both fonts draw the same way.
        /// </summary>
        public bool IsVisuallyEquivalent(UdfFont other)
        {
            if (other == null)
                return false;

            return string.Equals(FontFamily, other.FontFamily, StringComparison.OrdinalIgnoreCase)
                && Size.Equals(other.Size)
                && Bold == other.Bold
                && Italic == other.Italic
                && Underline == other.Underline
                && StrikeOut == other.StrikeOut
                && Color == other.Color
                && BaselineAlignment == other.BaselineAlignment
                && AllCaps == other.AllCaps;
        }

        /// <summary>
        /// Sets the font on a WPF text element or flow document (TextElement properties).
        /// </summary>
        public void CopyTo(DependencyObject target)
        {
            if (!string.IsNullOrEmpty(FontFamily))
                target.SetValue(TextElement.FontFamilyProperty, new FontFamily(FontFamily));
            if (Size > 0)
                target.SetValue(TextElement.FontSizeProperty, Size);
            target.SetValue(TextElement.FontWeightProperty, Bold ? FontWeights.Bold : FontWeights.Normal);
            target.SetValue(TextElement.FontStyleProperty, Italic ? FontStyles.Italic : FontStyles.Normal);
            target.SetValue(TextElement.ForegroundProperty, new SolidColorBrush(Color));

            var decorations = new TextDecorationCollection();
            if (Underline)
                decorations.Add(TextDecorations.Underline);
            if (StrikeOut)
                decorations.Add(TextDecorations.Strikethrough);

            if (target is Inline)
            {
                target.SetValue(Inline.TextDecorationsProperty, decorations);
                target.SetValue(Inline.BaselineAlignmentProperty, BaselineAlignment);
            }
            else if (target is Paragraph)
            {
                target.SetValue(Paragraph.TextDecorationsProperty, decorations);
            }
        }

        /// <summary>
        /// Reads the font of a WPF text element or flow document.
        /// </summary>
        public void CopyFrom(DependencyObject source)
        {
            var family = source.GetValue(TextElement.FontFamilyProperty) as FontFamily;
            if (family != null)
                FontFamily = family.Source;
            Size = (double)source.GetValue(TextElement.FontSizeProperty);
            Bold = ((FontWeight)source.GetValue(TextElement.FontWeightProperty)).ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight();
            Italic = (FontStyle)source.GetValue(TextElement.FontStyleProperty) != FontStyles.Normal;
            var brush = source.GetValue(TextElement.ForegroundProperty) as SolidColorBrush;
            if (brush != null)
                Color = brush.Color;

            TextDecorationCollection decorations = null;
            if (source is Inline)
            {
                decorations = source.GetValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
                BaselineAlignment = (BaselineAlignment)source.GetValue(Inline.BaselineAlignmentProperty);
            }
            else if (source is Paragraph)
            {
                decorations = source.GetValue(Paragraph.TextDecorationsProperty) as TextDecorationCollection;
            }

            if (decorations != null)
            {
                Underline = false;
                StrikeOut = false;
                foreach (var decoration in decorations)
                {
                    if (decoration.Location == TextDecorationLocation.Underline)
                        Underline = true;
                    else if (decoration.Location == TextDecorationLocation.Strikethrough)
                        StrikeOut = true;
                }
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(FontFamily ?? string.Empty);
            writer.Write(Size);
            writer.Write(Bold);
            writer.Write(Italic);
            writer.Write(Underline);
            writer.Write(StrikeOut);
            writer.Write(Color);
            writer.Write((int)BaselineAlignment);
            writer.Write(AllCaps);
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            FontFamily = reader.ReadString();
            Size = reader.ReadDouble();
            Bold = reader.ReadBoolean();
            Italic = reader.ReadBoolean();
            Underline = reader.ReadBoolean();
            StrikeOut = reader.ReadBoolean();
            Color = reader.ReadColor();
            BaselineAlignment = (BaselineAlignment)reader.ReadInt32();
            AllCaps = reader.ReadBoolean();
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", FontFamily, Size);
        }
    }
}
