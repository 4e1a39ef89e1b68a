/*
 * Shows a half-transparent preview of a barcode label entity while it is being moved or resized.
 * Draw renders the entity once, unrotated and shifted to the origin, into a cached DrawingVisual.
 * It then paints that visual as a brush into a rectangle placed at the entity's position and
 * turned by its rotation. OnApplyResizing copies the preview's dot geometry back into the entity
 * in inches, scales the barcode density by the horizontal factor, and drops the cache so the next
 * Draw renders again.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.Logging;

namespace PrintEngine.LabelEditor
{
    public class BarcodeShapePreview : ShapePreviewBase
    {
        /// <summary>
        /// Cached render of the unrotated barcode with its top-left at the origin; null means Draw
        /// must render it again.
        /// </summary>
        private DrawingVisual m_SavedVisual;

        /// <summary>
        /// Copies the preview's dot position and size into the entity in inches; the barcode
        /// density follows only the horizontal factor.
        /// </summary>
        protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            LabelEntity.Position = Position.DotsToInches();
            LabelEntity.Height = Height.DotsToInches();
            LabelEntity.Width = Width.DotsToInches();
            if (LabelEntity is BarcodeEntity entity)
            {
                // Example: density 2 with resizeX 1.5 becomes 3; resizeY is not used for density.
                entity.Density *= resizeX;
            }

            // Dropping the cache makes the next Draw re-render with the new size and density.
            m_SavedVisual = null;
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (m_SavedVisual == null)
            {
                m_SavedVisual = new DrawingVisual();
                using (SyranexDrawingContext savedContext = SyranexDrawingContext.Create(m_SavedVisual.RenderOpen(),
                    SyranexDrawingContext.AutoClose.Yes, SyranexDrawingContext.MonochromizeMode.Region, null, null, false))
                {
                    LabelEntity.Position = Position.DotsToInches();
                    // The entity renders at its own position, so shifting by minus that position
                    // in dots puts it at the visual's origin; a position of (1, 0.5) inch shifts
                    // by (-96, -48).
                    savedContext.PushTransform(new TranslateTransform(-LabelEntity.Position.X * 96d, -LabelEntity.Position.Y * 96d));
                    savedContext.PushOpacity(0.5);

                    // Rotation is forced to 0 while rendering and restored in the finally block
                    // even when rendering fails; it is applied later by the outer rotate transform
                    // instead.
                    double rotation = LabelEntity.Rotation;
                    try
                    {
                        LabelEntity.Rotation = 0;
                        BarcodeShape shape = OriginalShape as BarcodeShape;
                        IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
                        // Only a barcode whose data is valid is measured, and the measured dot
                        // size is stored back as width and height in inches.
                        if (shape != null && shape.IsDataValid)
                        {
                            Size size = renderer.Measure(LabelEntity);
                            LabelEntity.Width = size.Width / 96;
                            LabelEntity.Height = size.Height / 96;
                        }

                        RenderOverride overrides = new RenderOverride { DrawTransparentBackground = true };
                        renderer.Render(savedContext, LabelEntity, overrides: overrides);
                    }
                    catch (Exception error)
                    {
                        ProxyLogger.Instance.Error(error);

                        // If this label isn't supported, draw a big black box instead of the image
                        Brush brush = System.Windows.Media.Brushes.Black;
                        savedContext.DrawRectangle(brush, null, new Rect(LabelEntity.Position, new Size(LabelEntity.Width, LabelEntity.Height)).InchesToDots());
                    }
                    finally
                    {
                        LabelEntity.Rotation = rotation;
                    }

                    // The two pops undo the opacity and then the translation, in reverse order of
                    // pushing.
                    savedContext.Pop();
                    savedContext.Pop();
                }
            }

            LabelEntity.Position = Position.DotsToInches();

            // The cached image is placed at the current position and turned about its top-left
            // corner, or about its centre when RotationAnchor is Center; for example, a 2 by 1
            // inch barcode turns around (96, 48).
            drawingContext.PushTransform(new TranslateTransform(LabelEntity.Position.X * 96d, LabelEntity.Position.Y * 96d));
            double rotationX = 0;
            double rotationY = 0;
            if (LabelEntity.RotationAnchor == PositionPoint.Center)
            {
                rotationX = LabelEntity.Width / 2 * 96; // Convert inches to dots.
                rotationY = LabelEntity.Height / 2 * 96; // Convert inches to dots.
            }
            drawingContext.PushTransform(new RotateTransform(LabelEntity.Rotation, rotationX, rotationY));

            // The cached visual fills a rectangle of the entity's size in dots.
            VisualBrush visualBrush = new VisualBrush(m_SavedVisual);
            drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, LabelEntity.Width * 96, LabelEntity.Height * 96));
            drawingContext.Pop();
            drawingContext.Pop();
        }
    }
}
