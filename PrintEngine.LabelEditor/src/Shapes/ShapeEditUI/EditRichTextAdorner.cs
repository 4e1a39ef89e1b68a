/*
 * Draws an extra underline beneath each 6 and 9 in a rich text edit box, but only when the shape's
 * rich text asks for it. The adorner joins the box's adorner layer when the box loads, replacing
 * an adorner already there, and leaves the layer on unload. On each render it walks the document
 * run by run and measures the underline position and thickness from the run's typeface and font
 * size. It then fills a rectangle under each matching character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintEngine.LabelEditor.Shapes.ShapeEditUI
{
    class EditRichTextAdorner : Adorner
    {
        private AdornerLayer layer;

        public EditRichTextAdorner(RichTextEditBox adornedElement) :
            base(adornedElement)
        {
            // Removing before adding keeps this adorner's handlers attached at most once.
            adornedElement.Loaded -= HandlerEditorLoaded;
            adornedElement.Unloaded -= HandlerEditorUnloaded;

            adornedElement.Loaded += HandlerEditorLoaded;
            adornedElement.Unloaded += HandlerEditorUnloaded;

            // The adorner ignores mouse and keyboard input, so input reaches the edit box
            // underneath.
            IsHitTestVisible = false;
            Focusable = false;
        }

        private RichTextEditBox EditBox
        {
            get { return AdornedElement as RichTextEditBox; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (EditBox != null)
            {
                var shape = EditBox.RichTextShape;
                if (shape != null)
                {
                    var rt = shape.UdfRichText;
                    // Only rich text with Underline6And9 set gets the extra underlines; the base
                    // render runs in every case.
                    if (rt != null && rt.Underline6And9)
                    {
                        RenderUnderline6And9(drawingContext);
                    }
                }
            }

            base.OnRender(drawingContext);
        }

        private void CalculateUnderlineMetrics(
            String     text, 
            Typeface   typeface, 
            CultureInfo culture, 
            FlowDirection direction, 
            Double        fontSize, 
            out Double baseline, 
            out Double baselineOffset, 
            out Double width, 
            out Double thickness)
        {
            // Formats the single character to get its baseline and advance width. The brush does
            // not matter because nothing is drawn with this text.
            var ft = new FormattedText(text, culture, direction, typeface, fontSize, Brushes.Black);
            
            // Typeface underline metrics are fractions of the em size, so they are scaled by the
            // font size; the position is negated to give a distance below the baseline.
            baselineOffset = -typeface.UnderlinePosition * fontSize;
            baseline = ft.Baseline;

            width = ft.Width;
            thickness = typeface.UnderlineThickness * fontSize;
        }

        private void HandlerEditorLoaded(object sender, RoutedEventArgs e)
        {
            this.layer = AdornerLayer.GetAdornerLayer(EditBox);

            if (this.layer != null)
            {
                // GetAdorners returns null when the element has no adorners. Otherwise the first
                // existing adorner is removed before this one is added.
                Adorner[] adorners = this.layer.GetAdorners(this.EditBox);
                if (adorners != null)
                    this.layer.Remove(adorners.First());

                this.layer.Add(this);
            }
        }

        private void HandlerEditorUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.layer != null)
            {
                this.layer.Remove(this);
                this.layer = null;
            }
        }

        private void RenderUnderline6And9(DrawingContext drawingContext)
        {
            // Steps through every context position of the document; only positions followed by
            // text inside a Run are measured.
            for (var pos = this.EditBox.Document.ContentStart; pos != null; pos = pos.GetNextContextPosition(LogicalDirection.Forward))
            {
                var  r = pos.Parent as Run;
                if (pos.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text && r != null)
                {
                    // A run with no language falls back to the current culture.
                    var culture = r.Language == null ? CultureInfo.CurrentCulture : r.Language.GetEquivalentCulture();
                    var typeface = new Typeface(r.FontFamily, r.FontStyle, r.FontWeight, r.FontStretch);

                    // Each character of the text run is read one at a time, at its offset from the
                    // run start.
                    for (var i = 0; i < pos.GetTextRunLength(LogicalDirection.Forward); i++)
                    {
                        var c = new char[1];
                        var p = pos.GetPositionAtOffset(i);
                        if (p.GetTextInRun(LogicalDirection.Forward, c, 0, 1) == 1 && c[0] == '6' || c[0] == '9')
                        {
                            double baseline, baselineOffset, width, thickness;
                            this.CalculateUnderlineMetrics(Convert.ToString(c[0]), typeface, culture, r.FlowDirection, r.FontSize, out baseline, out baselineOffset, out width, out thickness);
                            var cr = p.GetCharacterRect(LogicalDirection.Forward);
                            // The rectangle is one character wide and centred vertically on the
                            // underline: the character's top plus the baseline plus the underline
                            // offset, minus half the thickness.
                            var rect = new Rect(cr.TopLeft.X, cr.TopLeft.Y + baseline + baselineOffset - thickness * 0.5, width, thickness);
                            // Horizontal guidelines at the baseline and at the underline top snap
                            // the rectangle to device pixels, so the thin line stays sharp.
                            var guidelineSet = new GuidelineSet(new Double[0], new Double[] { cr.Y + baseline, cr.Y + baseline + baselineOffset - thickness * 0.5 });

                            // Popping in finally keeps the drawing context's push stack balanced
                            // even if drawing throws.
                            drawingContext.PushGuidelineSet(guidelineSet);
                            try
                            {
                                // Filled with the run's foreground brush and no outline, so the
                                // underline matches the text colour.
                                drawingContext.DrawRectangle(r.Foreground, null, rect);
                            }
                            finally
                            {
                                drawingContext.Pop();
                            }
                        }
                    }
                }
            }
        }
    }
}
