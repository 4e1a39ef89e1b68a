using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF;

namespace PrintEngine.Renderers.AutoFit
{
    /// <summary>
    /// What an auto fit changed.
    /// </summary>
    [Flags]
    public enum AutoFitResult
    {
        None = 0,
        Unchanged = None,
        FontSizeChanged = 1,
        SizeChanged = 2,
        MaxLinesExceeded = 4,
        StackedTextExceeded = 8,
        TextDoesNotFit = 16,
        MinimumFontSizeReached = 32
    }

    public static class AutoFitResultHelper
    {
        public static bool IsFontSizeChanged(this AutoFitResult result)
        {
            return (result & AutoFitResult.FontSizeChanged) == AutoFitResult.FontSizeChanged;
        }

        /// <summary>
        /// The text was made as small as the fit goes (and may still not fit).
        /// </summary>
        public static bool IsMinimumFontSizeReachedFlagSet(this AutoFitResult result)
        {
            return (result & AutoFitResult.MinimumFontSizeReached) == AutoFitResult.MinimumFontSizeReached;
        }
    }

    /// <summary>
    /// A remembered fit: the font scale that made a text fit a size.
    /// </summary>
    public class AutoFitData
    {
        public AutoFitData(Size bounds, double scale)
        {
            Bounds = bounds;
            Scale = scale;
        }

        public Size Bounds { get; private set; }
        public double Scale { get; private set; }
    }

    /// <summary>
    /// Fits text to boxes by scaling its fonts, and sizes text boxes to their text.
    /// Sizes are in drawing units (96 per inch).
    /// </summary>
    public class AutoFitEngine
    {
        private const double MinimumFontSize = 2.0;
        private const double DefaultMaximumFontSize = 400.0;
        private static readonly AutoFitEngine _instance = new AutoFitEngine();

        public static AutoFitEngine Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A zone of the label: text is kept within its print zone.
        /// </summary>
        public class ZoneItem
        {
            public ZoneItem(Rect bounds, bool isPrintZone)
            {
                Bounds = bounds;
                IsPrintZone = isPrintZone;
            }

            public Rect Bounds { get; private set; }
            public bool IsPrintZone { get; private set; }
        }

        /// <summary>
        /// Scales the fonts of the entity's text so that it fills the size without passing it.
        /// </summary>
        public AutoFitResult FitTextToSize(RichTextEntity entity, Size bounds)
        {
            if (entity?.Value == null || bounds.Width <= 0 || bounds.Height <= 0)
                return AutoFitResult.None;
            var document = entity.Value.Clone();
            double scale = FindScale(entity, document, bounds);
            return ApplyScale(entity, document, scale);
        }

        /// <summary>
        /// Fits one line of text (no wrapping) to the size by scaling its fonts. With
        /// updateEntity the entity takes the fitted document as its text.
        /// </summary>
        public AutoFitResult SingleLineAutoFitTextToBounds(RichTextEntity entity, RichTextDocument document, Size bounds, bool updateEntity = true)
        {
            if (entity == null || document == null || bounds.Width <= 0 || bounds.Height <= 0)
                return AutoFitResult.None;
            double scale = FindScale(document, bounds, TextWrapping.NoWrap, null, CommonTextHelper.GetExpansion(entity), entity.MaxFontSize);
            if (Math.Abs(scale - 1.0) < 1e-6)
                return AutoFitResult.None;
            ScaleFonts(document, scale);
            if (updateEntity)
            {
                entity.Value = document;
                CommonTextHelper.UpdateTextEntityMetrics(entity);
            }
            return AutoFitResult.FontSizeChanged;
        }

        /// <summary>
        /// Fits an auto-fit text of fixed size to its own box; the cache keeps fits already found
        /// for the same text and box.
        /// </summary>
        public AutoFitResult AutoSizeFixedRichTextEntity(Region region, EntityBase labelObject, int labelNumber, IDictionary<string, IList<AutoFitData>> cache)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null || !entity.AutoFit || entity.Value == null)
                return AutoFitResult.None;
            var bounds = new Size(entity.Width * CommonTextHelper.DotsPerInch, entity.Height * CommonTextHelper.DotsPerInch);
            string key = CacheKey(entity);
            if (cache != null && cache.TryGetValue(key, out var fits))
            {
                var fit = fits.FirstOrDefault(f => f.Bounds == bounds);
                if (fit != null)
                    return ApplyScale(entity, entity.Value.Clone(), fit.Scale);
            }
            var document = entity.Value.Clone();
            double scale = FindScale(entity, document, bounds);
            if (cache != null)
            {
                if (!cache.TryGetValue(key, out fits))
                    cache[key] = fits = new List<AutoFitData>();
                fits.Add(new AutoFitData(bounds, scale));
            }
            return ApplyScale(entity, document, scale);
        }

        /// <summary>
        /// An auto-fit text is fitted to its box (kept within the print zone it lies in); another
        /// text box is sized to its text.
        /// </summary>
        public AutoFitResult AutoSizeRichTextEntity(Region region, EntityBase labelObject, int labelNumber, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache)
        {
            var entity = labelObject as RichTextEntity;
            if (entity == null || entity.Value == null)
                return AutoFitResult.None;
            if (entity.AutoFit)
            {
                var box = new Rect(entity.Position.X * CommonTextHelper.DotsPerInch, entity.Position.Y * CommonTextHelper.DotsPerInch,
                                   entity.Width * CommonTextHelper.DotsPerInch, entity.Height * CommonTextHelper.DotsPerInch);
                var zone = zones?.FirstOrDefault(z => z.IsPrintZone && z.Bounds.IntersectsWith(box));
                if (zone != null)
                    box.Intersect(zone.Bounds);
                if (box.IsEmpty)
                    return AutoFitResult.None;
                return FitTextToSize(entity, box.Size);
            }
            if (entity.IsFixedSize)
                return AutoFitResult.None;
            var metrics = CommonTextHelper.CalculateTextMetrics(CommonTextHelper.PrepareDocument(entity), CommonTextHelper.GetWrapping(entity), CommonTextHelper.GetLayoutWidth(entity));
            double width = entity.IsWrapText ? entity.Width : metrics.Width * CommonTextHelper.GetExpansion(entity) / CommonTextHelper.DotsPerInch;
            double height = metrics.Height / CommonTextHelper.DotsPerInch;
            if (Math.Abs(width - entity.Width) < 1e-4 && Math.Abs(height - entity.Height) < 1e-4)
                return AutoFitResult.None;
            entity.Width = width;
            entity.Height = height;
            CommonTextHelper.UpdateTextEntityMetrics(entity);
            return AutoFitResult.SizeChanged;
        }

        private double FindScale(RichTextEntity entity, RichTextDocument document, Size bounds)
        {
            var prepared = CommonTextHelper.PrepareDocument(entity, document);
            var wrapping = CommonTextHelper.GetWrapping(entity);
            double expansion = CommonTextHelper.GetExpansion(entity);
            return FindScale(prepared, bounds, wrapping, wrapping == TextWrapping.NoWrap ? (double?)null : bounds.Width / expansion, expansion, entity.MaxFontSize);
        }

        /// <summary>
        /// The largest font scale (by bisection) at which the text fits the bounds.
        /// </summary>
        private static double FindScale(RichTextDocument document, Size bounds, TextWrapping wrapping, double? layoutWidth, double expansion, int maxFontSize)
        {
            double largest = LargestFontSize(document);
            if (largest <= 0)
                return 1.0;
            double low = MinimumFontSize / largest;
            double high = (maxFontSize > 0 ? maxFontSize : DefaultMaximumFontSize) / largest;
            if (!Fits(document, low, bounds, wrapping, layoutWidth, expansion))
                return low;
            for (int i = 0; i < 30 && high - low > 1e-4; i++)
            {
                double middle = (low + high) / 2;
                if (Fits(document, middle, bounds, wrapping, layoutWidth, expansion))
                    low = middle;
                else
                    high = middle;
            }
            return low;
        }

        private static bool Fits(RichTextDocument document, double scale, Size bounds, TextWrapping wrapping, double? layoutWidth, double expansion)
        {
            var scaled = document.Clone();
            ScaleFonts(scaled, scale);
            var metrics = CommonTextHelper.CalculateTextMetrics(scaled, wrapping, layoutWidth);
            return metrics.Width * expansion <= bounds.Width + 1e-6 && metrics.Height <= bounds.Height + 1e-6;
        }

        private static AutoFitResult ApplyScale(RichTextEntity entity, RichTextDocument document, double scale)
        {
            if (Math.Abs(scale - 1.0) < 1e-4)
                return AutoFitResult.None;
            ScaleFonts(document, scale);
            entity.Value = document;
            CommonTextHelper.UpdateTextEntityMetrics(entity);
            return WithMinimumFlag(AutoFitResult.FontSizeChanged, document);
        }

        private static AutoFitResult WithMinimumFlag(AutoFitResult result, RichTextDocument scaled)
        {
            return LargestFontSize(scaled) <= MinimumFontSize + 1e-6 ? result | AutoFitResult.MinimumFontSizeReached : result;
        }

        /// <summary>
        /// Scales the font sizes of the document being edited (in place) so that the text fits
        /// the size; the entity gives wrapping, expansion and the largest font size.
        /// </summary>
        public AutoFitResult FitFlowDocumentToSize(RichTextEntity entity, FlowDocument document, Size bounds)
        {
            if (entity == null || document == null || bounds.Width <= 0 || bounds.Height <= 0)
                return AutoFitResult.None;
            var text = document.Save();
            double scale = FindScale(entity, text, bounds);
            if (Math.Abs(scale - 1.0) < 1e-4)
                return AutoFitResult.None;
            ScaleFontSizes(document, scale);
            ScaleFonts(text, scale);
            return WithMinimumFlag(AutoFitResult.FontSizeChanged, text);
        }

        private static void ScaleFontSizes(DependencyObject element, double scale)
        {
            if (element.ReadLocalValue(TextElement.FontSizeProperty) != DependencyProperty.UnsetValue)
                element.SetValue(TextElement.FontSizeProperty, (double)element.GetValue(TextElement.FontSizeProperty) * scale);
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().ToList())
                ScaleFontSizes(child, scale);
        }

        public static double LargestFontSize(RichTextDocument document)
        {
            var sizes = document.Paragraphs.SelectMany(p => p.Runs.Select(r => r.Font).Concat(new[] { p.Font }))
                                .Where(f => f != null).Select(f => f.Size).ToList();
            return sizes.Count > 0 ? sizes.Max() : document.Font?.Size ?? 0;
        }

        public static void ScaleFonts(RichTextDocument document, double scale)
        {
            var fonts = new HashSet<UdfFont>();
            if (document.Font != null) fonts.Add(document.Font);
            foreach (var paragraph in document.Paragraphs)
            {
                if (paragraph.Font != null) fonts.Add(paragraph.Font);
                foreach (var run in paragraph.Runs.Where(r => r.Font != null))
                    fonts.Add(run.Font);
            }
            foreach (var font in fonts)
                font.Size = Math.Round(font.Size * scale, 2);
        }

        private static string CacheKey(RichTextEntity entity)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", entity.Value.Text, LargestFontSize(entity.Value), entity.ExpandCondensePercentage);
        }
    }
}
