using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using PrintEngine.UDF;

namespace PrintEngine.LabelProperties
{
    /// <summary>
    /// Font of a text or barcode entity. For rich text every run is read (mixed values become
    /// null) and every run is written.
    /// </summary>
    [Serializable]
    public class FontProperties : EntityPropertiesBase
    {
        /// <summary>
        /// Marks a run that the rich text box inserts only to carry subscript/superscript
        /// formatting at the caret.
        /// </summary>
        public static readonly DependencyProperty DummyRunForSupcriptSuperscriptProperty =
            DependencyProperty.RegisterAttached("DummyRunForSupcriptSuperscript", typeof(bool), typeof(FontProperties), new PropertyMetadata(false));

        public static bool GetDummyRunForSupcriptSuperscript(DependencyObject run)
        {
            // A null run reads as false instead of throwing.
            return run != null && (bool)run.GetValue(DummyRunForSupcriptSuperscriptProperty);
        }

        public static void SetDummyRunForSupcriptSuperscript(DependencyObject run, bool value)
        {
            // The run must not be null.
            run.SetValue(DummyRunForSupcriptSuperscriptProperty, value);
        }

        private bool? _allCaps;
        private bool? _bold;
        private string _fontFamily;
        private double? _fontSize;
        private Guid? _id;
        private bool? _italic;
        private bool? _strikeout;
        private bool? _underline;
        private Color? _color;
        private bool? _subscript;
        private bool? _superscript;
        /// <summary>
        /// These three fields are not serialized, so a copy made by serialization has them null.
        /// </summary>
        [NonSerialized]
        private object _tag;
        [NonSerialized]
        private RichTextBox _richTextBox;
        [NonSerialized]
        private object _selectionProperties;

        public bool? AllCaps { get { return _allCaps; } set { Set(ref _allCaps, value, "AllCaps"); } }
        public bool? Bold { get { return _bold; } set { Set(ref _bold, value, "Bold"); } }
        public string FontFamily { get { return _fontFamily; } set { Set(ref _fontFamily, value, "FontFamily"); } }
        public double? FontSize { get { return _fontSize; } set { Set(ref _fontSize, value, "FontSize"); } }
        public Guid? ID { get { return _id; } set { Set(ref _id, value, "ID"); } }
        public bool? Italic { get { return _italic; } set { Set(ref _italic, value, "Italic"); } }
        public bool? Strikeout { get { return _strikeout; } set { Set(ref _strikeout, value, "Strikeout"); } }
        public bool? Underline { get { return _underline; } set { Set(ref _underline, value, "Underline"); } }
        public Color? Color { get { return _color; } set { Set(ref _color, value, "Color"); } }
        public bool? Subscript { get { return _subscript; } set { Set(ref _subscript, value, "Subscript"); } }
        public bool? Superscript { get { return _superscript; } set { Set(ref _superscript, value, "Superscript"); } }

        [NotASnapshotValue]
        public object Tag { get { return _tag; } set { _tag = value; } }

        /// <summary>
        /// The rich text box being edited, when the selection is inside one.
        /// </summary>
        [NotASnapshotValue]
        public RichTextBox RichTextBox { get { return _richTextBox; } set { _richTextBox = value; } }

        [NotASnapshotValue]
        public object SelectionProperties { get { return _selectionProperties; } set { _selectionProperties = value; } }

        public override bool IsAcceptableEntity(EntityBase entity)
        {
            return entity is RichTextEntity || entity is BarcodeEntity;
        }

        /// <summary>
        /// The first font fills the values. Each further font is read into a temporary set and
        /// merged, so values that differ become null. With no fonts, the previous values stay.
        /// </summary>
        public override void ReadFrom(EntityBase entity)
        {
            var fonts = GetFonts(entity).ToList();
            if (fonts.Count == 0)
                return;
            ReadFont(fonts[0]);
            foreach (var font in fonts.Skip(1))
            {
                var other = new FontProperties();
                other.ReadFont(font);
                Merge(other);
            }
        }

        /// <summary>Copies the font values to the other set.</summary>
        public void CopyTo(FontProperties target)
        {
            CopyValuesTo(target);
        }

        public override void ApplyTo(EntityBase entity)
        {
            if (!IsAcceptableEntity(entity))
                return;
            // ToList takes the fonts once before any of them are written.
            foreach (var font in GetFonts(entity).ToList())
                WriteFont(font);
            // The fonts were edited in place. The entity then gets a new document or font object
            // instead of the one it already held.
            if (entity is RichTextEntity text && text.Value != null)
                text.Value = text.Value.Clone();
            else if (entity is BarcodeEntity barcode && barcode.Font != null)
                barcode.Font = (UdfFont)barcode.Font.Clone();
        }

        public void ReadFont(UdfFont font)
        {
            FontFamily = font.FontFamily;
            FontSize = font.Size;
            Bold = font.Bold;
            Italic = font.Italic;
            Underline = font.Underline;
            Strikeout = font.StrikeOut;
            Color = font.Color;
            // A plain baseline reads as both false, and at most one of the two is ever true.
            Subscript = font.BaselineAlignment == BaselineAlignment.Subscript;
            Superscript = font.BaselineAlignment == BaselineAlignment.Superscript;
        }

        public void WriteFont(UdfFont font)
        {
            if (FontFamily != null) font.FontFamily = FontFamily;
            if (FontSize.HasValue) font.Size = FontSize.Value;
            if (Bold.HasValue) font.Bold = Bold.Value;
            if (Italic.HasValue) font.Italic = Italic.Value;
            if (Underline.HasValue) font.Underline = Underline.Value;
            if (Strikeout.HasValue) font.StrikeOut = Strikeout.Value;
            if (Color.HasValue) font.Color = Color.Value;
            // Subscript wins when both are true. When one is null and the other false, the font's
            // baseline is left as it is. Only two explicit falses reset it to Baseline.
            if (Subscript == true) font.BaselineAlignment = BaselineAlignment.Subscript;
            else if (Superscript == true) font.BaselineAlignment = BaselineAlignment.Superscript;
            else if (Subscript == false && Superscript == false) font.BaselineAlignment = BaselineAlignment.Baseline;
        }

        /// <summary>
        /// A barcode yields only its own font, if any. Rich text falls back in order: run fonts,
        /// then paragraph fonts if no run has one, then the document font.
        /// </summary>
        private static IEnumerable<UdfFont> GetFonts(EntityBase entity)
        {
            if (entity is BarcodeEntity barcode)
            {
                if (barcode.Font != null)
                    yield return barcode.Font;
                yield break;
            }
            var text = entity as RichTextEntity;
            if (text?.Value == null)
                yield break;
            bool any = false;
            foreach (var paragraph in text.Value.Paragraphs)
            {
                // Runs without a font are skipped and do not count as found.
                foreach (var run in paragraph.Runs.Where(r => r.Font != null))
                {
                    any = true;
                    yield return run.Font;
                }
            }
            if (!any)
            {
                foreach (var paragraph in text.Value.Paragraphs.Where(p => p.Font != null))
                {
                    any = true;
                    yield return paragraph.Font;
                }
            }
            if (!any && text.Value.Font != null)
                yield return text.Value.Font;
        }
    }

    [Serializable]
    public class FontPropertyHolder : FontProperties, IPropertyHolder
    {
        /// <summary>
        /// Not serialized, so after deserialization this is null. CloneOriginalRichTextDocument
        /// checks for that.
        /// </summary>
        [NonSerialized]
        private Dictionary<EntityBase, RichTextDocument> _originalDocuments = new Dictionary<EntityBase, RichTextDocument>();

        /// <summary>The font values as loaded (or last reset), or null before loading.</summary>
        public FontProperties Original
        {
            get { return OriginalValues as FontProperties; }
        }

        /// <summary>Also keeps a copy of each loaded rich text's document (its runs carry the fonts).</summary>
        public override void ResetOriginal()
        {
            base.ResetOriginal();
            // The documents are cloned so that later in-place font writes do not alter the kept
            // originals. Entities without a document are left out.
            _originalDocuments = Entities.OfType<RichTextEntity>().Where(e => e.Value != null)
                .ToDictionary(e => (EntityBase)e, e => e.Value.Clone());
        }

        /// <summary>
        /// A copy of the document the rich text had when loaded (its current one when it was not
        /// loaded here).
        /// </summary>
        public RichTextDocument CloneOriginalRichTextDocument(RichTextEntity richTextEntity)
        {
            RichTextDocument document;
            if (_originalDocuments != null && _originalDocuments.TryGetValue(richTextEntity, out document))
                return document.Clone();
            return richTextEntity.Value?.Clone();
        }
    }
}
