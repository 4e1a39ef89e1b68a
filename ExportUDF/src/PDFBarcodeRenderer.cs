using PdfSharp.Drawing;
using PrintEngine.Common;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System;
using System.Diagnostics.CodeAnalysis;
using PrintEngine.Common.Framework.Extensions;

namespace ExportUDF
{
    /// <summary>
    /// This method is responsible for the barcode label print/export. This is a demo which only covers the following scenario.
    /// </summary>
    public class PDFBarcodeRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified barcode object.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.InvalidCastException">
        /// output is not a BarcodeEntity.
        /// </exception>
        /// <exception cref="System.ArgumentNullException">XGraphics;XGraphics cannot be null.</exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods"), SuppressMessage("ReSharper", "PossibleInvalidCastException")]
        // ReSharper disable once SuggestBaseTypeForParameter
        public void Render(XGraphics context, EntityBase labelObject)
        {
            // The first dereference of labelObject is the visibility check, so a null labelObject
            // throws NullReferenceException rather than ArgumentNullException.
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }

            // Hidden barcodes draw nothing and skip the type check below.
            if (labelObject.CanShowOnScreen == false)
            {
                return;
            }

            // ReSharper disable once MergeConditionalExpression
            // ReSharper disable once PossibleNullReferenceException
            var barcode = labelObject as BarcodeEntity;
            if (barcode == null)
            {
                throw new InvalidCastException("labelObject should be a BarcodeEntity.");
            }
            // Measuring uses the screen renderer for the barcode's shape type, giving a size in
            // dots.
            var renderer = RendererFactory.GetRenderer(barcode.ShapeTypeId);

            var size = renderer.Measure(barcode);

            // The bitmap is rendered at six times the default DPI so the barcode stays sharp when
            // scaled into the PDF.
            var bitmap = BitmapExporter.ExportToBitmap(labelObject, 6 * Convert.ToInt32(UnitConvert.DefaultDpi));

            //Draw the label image into the PDF
            context.DrawImage(bitmap.ToXImage(), barcode.Position.X, barcode.Position.Y, size.Width.DotsToInches(), size.Height.DotsToInches());

        }
    }
}
