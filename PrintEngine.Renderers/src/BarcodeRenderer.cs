using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Logging;
using PrintEngine.UDF;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws barcode entities: the encoded modules as filled rectangles (one rectangle per run of
    /// dark modules in a row) and, for a linear barcode, its human-readable text.
    /// </summary>
    public class BarcodeRenderer : CommonBarcodeRenderer, IRenderer
    {
        /// <summary>
        /// A mask that prints the whole text as one group (with the check digit when the text
        /// does not end with it).
        /// </summary>
        public static string CreateDefaultMask(string humanReadableText, string checkDigit)
        {
            // A null text is treated as empty.
            string text = humanReadableText ?? string.Empty;
            // Ordinal comparison. Text "12345" with check digit "7" becomes "123457", which gives
            // a mask of six '#'.
            if (!string.IsNullOrEmpty(checkDigit) && !text.EndsWith(checkDigit, StringComparison.Ordinal))
                text += checkDigit;
            return new string('#', text.Length);
        }

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            Render(drawingContext, labelObject, drawMode, new RenderOverride());
        }

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode = DrawMode.Normal, IRenderOverrides overrides = null)
        {
            var barcode = labelObject as BarcodeEntity;
            // A null context or a non-barcode entity draws nothing.
            if (drawingContext == null || barcode == null)
                return;
            overrides = overrides ?? new RenderOverride();
            // In print mode a non-printable barcode is skipped. In editor mode it is drawn at half
            // opacity further down.
            if (drawMode.IsPrintMode() && !barcode.CanPrint)
                return;

            BarcodeModel model;
            try
            {
                // An encoding failure is logged and a red crossed box is drawn in its place, so
                // the rest of the label still renders.
                model = Encode(barcode);
            }
            catch (EncodingException ex)
            {
                ProxyLogger.Instance.Error(ex);
                DrawInvalid(drawingContext, barcode, overrides);
                return;
            }

            var bounds = CalculateBounds(barcode, true);
            if (overrides.PositionOffset.HasValue)
                bounds.Offset(overrides.PositionOffset.Value.X, overrides.PositionOffset.Value.Y);
            // Counts the pushes so that finally pops exactly as many, even when drawing throws.
            int pushed = 0;
            if (barcode.Rotation != 0)
            {
                // Rotates about the centre of the bounds, after the position offset has been
                // applied.
                drawingContext.PushTransform(new RotateTransform(barcode.Rotation, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2));
                pushed++;
            }
            if (drawMode.IsEditorMode() && (!barcode.CanPrint || (barcode.IsTemplate && overrides.GrayTemplateObjects == true)))
            {
                drawingContext.PushOpacity(0.5);
                pushed++;
            }
            try
            {
                if (!overrides.DrawTransparentBackground && barcode.BackColor.A > 0)
                    drawingContext.DrawRectangle(new SolidColorBrush(barcode.BackColor), null, bounds);

                var brush = new SolidColorBrush(overrides.OverrideForeColor ?? barcode.ForeColor);
                // Frozen because one brush fills every module rectangle, the bearer box and the
                // text.
                brush.Freeze();
                var symbol = CalculateSymbolSize(barcode, model);
                double textHeight = model.IsTwoDimensional ? 0 : HumanReadableHeight(barcode);
                bool textAbove = IsTop(barcode.HumanReadableLocation);
                // Text above the symbol pushes the symbol down by the text height.
                var symbolOrigin = new Point(bounds.X, bounds.Y + (textAbove ? textHeight : 0));
                DrawModules(drawingContext, model, brush, new Rect(symbolOrigin, symbol));
                if (barcode.IsBearerBox && !model.IsTwoDimensional)
                {
                    // The bar is twice Density times DotsPerInch. For example, 0.01 at 96 gives
                    // 1.92. The pen is centred on the symbol's edge, so half the bar overlaps the
                    // symbol.
                    double bar = barcode.Density * DotsPerInch * 2;
                    drawingContext.DrawRectangle(null, new Pen(brush, bar), new Rect(symbolOrigin, symbol));
                }
                if (textHeight > 0)
                    DrawHumanReadable(drawingContext, barcode, model, brush, new Rect(bounds.X, textAbove ? bounds.Y : symbolOrigin.Y + symbol.Height, symbol.Width, textHeight));
            }
            finally
            {
                for (int i = 0; i < pushed; i++)
                    drawingContext.Pop();
            }
        }

        private static bool IsTop(PositionPoint location)
        {
            // Any location whose name contains "Top" puts the text above the symbol.
            return location.ToString().Contains("Top");
        }

        /// <summary>
        /// Each run of dark modules in a row becomes one rectangle.
        /// </summary>
        public static void DrawModules(SyranexDrawingContext drawingContext, BarcodeModel model, Brush brush, Rect symbol)
        {
            double moduleWidth = symbol.Width / model.Columns;
            double moduleHeight = symbol.Height / model.Rows;
            var geometry = new GeometryGroup();
            for (int row = 0; row < model.Rows; row++)
            {
                int column = 0;
                while (column < model.Columns)
                {
                    // A row of modules 1,1,0,1 gives two rectangles, two modules and one module
                    // wide.
                    if (!model.Modules[row, column])
                    {
                        column++;
                        continue;
                    }
                    int start = column;
                    while (column < model.Columns && model.Modules[row, column])
                        column++;
                    geometry.Children.Add(new RectangleGeometry(new Rect(symbol.X + start * moduleWidth, symbol.Y + row * moduleHeight, (column - start) * moduleWidth, moduleHeight)));
                }
            }
            // All rectangles go out in one draw call.
            drawingContext.DrawGeometry(brush, null, geometry);
        }

        private void DrawHumanReadable(SyranexDrawingContext drawingContext, BarcodeEntity barcode, BarcodeModel model, Brush brush, Rect area)
        {
            // The entity's Template overrides the barcode type's default mask.
            string mask = string.IsNullOrEmpty(barcode.Template)
                ? PrintEngine.BarcodeLibrary.BarcodeProperties.GetDefaultMask(barcode.BarcodeType, barcode.HumanReadableLocation, barcode.Value)
                : barcode.Template;
            var font = barcode.Font ?? new UdfFont();
            var textRenderer = new TextRenderer(mask, CreateTypeface(font), barcode.HumanReadableLocation, 0, font.Size);
            // Falls back to one group covering the whole text when neither mask yields anything.
            if (string.IsNullOrEmpty(textRenderer.TextMask))
                textRenderer.TextMask = CreateDefaultMask(model.HumanReadableText, model.CheckDigit);
            var groups = textRenderer.MaskAndSplitText(model.HumanReadableText, model.CheckDigit);
            if (groups.Length == 0)
                return;
            // Points to drawing units at 72 points per inch. For example, 12 pt at 96 per inch
            // gives 16.
            double emSize = font.Size * DotsPerInch / 72.0;
            // The text width is split equally among the groups, and each group is centred in its
            // slot. For example, width 192 with 3 groups gives 64 each.
            double step = area.Width / groups.Length;
            for (int i = 0; i < groups.Length; i++)
            {
                var text = new FormattedText(groups[i], CultureInfo.CurrentCulture, FlowDirection.LeftToRight, textRenderer.Typeface, emSize, brush, 1.0)
                {
                    TextAlignment = TextAlignment.Center,
                    MaxTextWidth = Math.Max(1, step)
                };
                drawingContext.DrawText(text, new Point(area.X + i * step, area.Y));
            }
        }

        private void DrawInvalid(SyranexDrawingContext drawingContext, BarcodeEntity barcode, IRenderOverrides overrides)
        {
            // Uses the entity's own box with no rotation or position offset.
            var box = new Rect(barcode.Position.X * DotsPerInch, barcode.Position.Y * DotsPerInch, barcode.Width * DotsPerInch, barcode.Height * DotsPerInch);
            var pen = new Pen(Brushes.Red, 1);
            drawingContext.DrawRectangle(null, pen, box);
            drawingContext.DrawLine(pen, box.TopLeft, box.BottomRight);
            drawingContext.DrawLine(pen, box.TopRight, box.BottomLeft);
        }

        public Size Measure(EntityBase labelObject)
        {
            // Measure always gives the unrotated size.
            return CalculateBounds(labelObject, false).Size;
        }

        public Size Measure(EntityBase labelObject, object variableData)
        {
            return Measure(labelObject);
        }

        public Rect CalculateBounds(EntityBase labelObject)
        {
            return CalculateBounds(labelObject, true);
        }

        /// <summary>
        /// The bounds with the human-readable text; the flag says whether the rotation is applied.
        /// An invalid barcode takes the entity's box.
        /// </summary>
        public Rect CalculateBounds(EntityBase labelObject, bool noPadding)
        {
            var barcode = labelObject as BarcodeEntity;
            Rect bounds;
            try
            {
                bounds = barcode != null ? CalculateBounds(barcode, true)
                                         : new Rect(labelObject.Position.X * DotsPerInch, labelObject.Position.Y * DotsPerInch, labelObject.Width * DotsPerInch, labelObject.Height * DotsPerInch);
            }
            catch (EncodingException)
            {
                // An entity that cannot be encoded takes its own box, which matches what
                // DrawInvalid draws.
                bounds = new Rect(labelObject.Position.X * DotsPerInch, labelObject.Position.Y * DotsPerInch, labelObject.Width * DotsPerInch, labelObject.Height * DotsPerInch);
            }
            // When rotation applies, the result is the axis-aligned box around the rotated
            // rectangle. For example, 100 x 50 at 90° becomes 50 x 100.
            if (!noPadding || labelObject.Rotation == 0)
                return bounds;
            var center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            return new RotateTransform(labelObject.Rotation, center.X, center.Y).TransformBounds(bounds);
        }

        public Rect CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            return CalculateBounds(labelObject, includeRotation);
        }

        public bool IsDataValid(EntityBase labelObject)
        {
            var barcode = labelObject as BarcodeEntity;
            if (barcode == null)
                return false;
            try
            {
                // Valid means encoding raises no EncodingException. Any other exception reaches
                // the caller.
                Encode(barcode);
                return true;
            }
            catch (EncodingException)
            {
                return false;
            }
        }

        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return IsDataValid(labelObject);
        }
    }
}
