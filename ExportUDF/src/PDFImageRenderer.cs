/*
 * Draws an image entity into a PDF graphics context at its position and size, rotated about its
 * center when it has a rotation. A PolyPolyLineEntity passed here is handed on to the renderer
 * PDFRendererFactory gives for its TypeId, and any other entity type throws.
 */
using PdfSharp.Drawing;
using PrintEngine.UDF;
using System;
using System.Diagnostics.CodeAnalysis;
using PrintEngine.UDF.Extensions;
using System.Windows.Media.Imaging;

namespace ExportUDF
{
    /// <summary>
    /// This method is responsible for the image label print/export. This is a demo which only covers the following scenario.
    /// </summary>
    public class PDFImageRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified image object in the graphics
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.ArgumentNullException">
        /// XGraphics;XGraphics cannot be null.
        /// or
        /// labelObject;labelObject is not an image.
        /// </exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods"), SuppressMessage("ReSharper", "PossibleInvalidCastException")]
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }
            
            // Visibility is checked before the type, so a hidden entity of any type returns
            // without drawing or throwing.
            if (labelObject.CanShowOnScreen == false)
            {
                return;
            }
            
            if (labelObject is ImageEntity)
            {
                ImageEntity imageObject = labelObject as ImageEntity;
                XGraphicsState xGraphicsState = null;
                if (imageObject.Rotation != 0)
                {
                    xGraphicsState = context.Save();
                    var center = new System.Windows.Rect(imageObject.Position, new System.Windows.Size(imageObject.Width, imageObject.Height)).GetCenter();
                    context.RotateAtTransform(imageObject.Rotation, center);
                }

                // When GetBitmapImage returns null nothing is drawn, but a saved rotation state is
                // still restored below.
                BitmapImage image = imageObject.GetBitmapImage(); 
                
                if (image != null)
                {
                    // The bitmap is scaled to fill the entity's Width and Height, whatever its
                    // pixel size.
                    context.DrawImage(image.ToXImage(), imageObject.Position.X, imageObject.Position.Y,
                        imageObject.Width,
                        imageObject.Height);
                }

                if (xGraphicsState != null)
                {
                    context.Restore(xGraphicsState);
                }
            }
            else if (labelObject is PolyPolyLineEntity)
            {
                // The factory returns null when there is no configuration entry, or no PDFRenderer
                // entry, for the TypeId; the entity is then skipped without error.
                IPDFRenderer renderer = PDFRendererFactory.GetRenderer(labelObject.TypeId);

                if (renderer != null)
                {
                    renderer.Render(context, labelObject);
                }
            }
            else
            {
                throw new ArgumentNullException("labelObject", "labelObject is not an image.");
            }
        }
    }
}
