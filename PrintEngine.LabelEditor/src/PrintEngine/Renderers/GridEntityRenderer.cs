using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.Renderers
{
    /// <summary>
    /// Draws a grid entity as its outline followed by the objects placed in its cells, converting
    /// inch-based sizes and positions to 96 units per inch.
    /// </summary>
    public class GridEntityRenderer : IRenderer
    {
        /// <summary>
        /// Renders the GridShape to the DrawingContext.
        /// </summary>
        /// <param name="drawingContext">The drawingContext it renders the label on.</param>
        /// <param name="labelObject">The LabelObject.</param>
        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode)
        {
            var renderOverrides = new RenderOverride();
            this.Render(drawingContext, labelObject, drawMode, renderOverrides);
        }
        /// <summary>
        /// Renders the GridShape to the DrawingContext.
        /// </summary>
        /// <param name="drawingContext">The drawingContext it renders the label on.</param>
        /// <param name="labelObject">The LabelObject.</param>
        /// <param name="drawMode">Indicates drowing mode for gallery or main canvas</param>
        /// <param name="renderOverrides">Set of optional parameters</param>
        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, DrawMode drawMode, IRenderOverrides renderOverrides)
        {
            if (drawingContext == null)
                throw new ArgumentNullException("DrawingContext", "DrawingContext cannot be null.");

            var gridEntity = labelObject as GridEntity;
            if (gridEntity == null)
                throw new ArgumentNullException("gridEntity", "gridEntity cannot be null.");

            // Entities that cannot be shown on screen are skipped only in Drawing mode; other
            // modes still render them.
            if (!gridEntity.CanShowOnScreen && drawMode == DrawMode.Drawing)
                return;

            double Width = gridEntity.Width * 96;
            double Height = gridEntity.Height * 96;
            Size imageSize = new Size(Width, Height);

            Point objectOrigin = new Point(gridEntity.Position.X * 96, gridEntity.Position.Y * 96);
            // The offset is applied after the inch-to-96 conversion, so it is already in drawing
            // units.
            if (renderOverrides.PositionOffset != null && renderOverrides.PositionOffset.HasValue)
                objectOrigin.Offset(renderOverrides.PositionOffset.Value.X, renderOverrides.PositionOffset.Value.Y);
            Rect objectBounds = new Rect(objectOrigin, imageSize);

            // Rotation is about the object's centre; every push here must be matched by the Pop at
            // the end, in reverse order.
            if (gridEntity.Rotation != 0)
            {
                Point center = objectBounds.GetCenter();
                drawingContext.PushTransform(new RotateTransform(gridEntity.Rotation, center.X, center.Y));
            }

            if (drawMode == DrawMode.Drawing)
            {
                // This condition must stay identical to the one before the Pop below, or the
                // opacity and rotation pushes get unbalanced.
                if (!labelObject.CanPrint || (labelObject.IsTemplate && renderOverrides.GrayTemplateObjects == true))
                    drawingContext.PushOpacity(0.5);
            }

            // The outline is drawn before the cell contents so the contents sit on top of it.
            PolyPolyLineEntity outliteGridEntity = PrintEngine.UDF.GridOutlineBuilder.BuildGridOutlite(gridEntity);
            IRenderer outliteGridRenderer = RendererFactory.GetRenderer(outliteGridEntity.TypeId);
            if (outliteGridRenderer != null)
            {
                outliteGridRenderer.Render(drawingContext, outliteGridEntity, drawMode, renderOverrides);
            }

            // Cell contents are always drawn in Design mode; in other modes only when the override
            // asks for it.
            if (drawMode == DrawMode.Design || (renderOverrides.bDrawGridEntityCellContent != null && renderOverrides.bDrawGridEntityCellContent.Value == true))
            {
                Action<GridCell> renderContent = cell =>
                {
                    if (cell.LabelEntity != null)
                    {
                        // The factory result is used without a null check here, unlike the outline
                        // renderer above.
                        RendererFactory.GetRenderer(cell.LabelEntity.TypeId)
                            .Render(drawingContext, cell.LabelEntity, drawMode, renderOverrides);
                    }
                };

                ((GridEntity)labelObject).Structure.ProcessContentObjects(renderContent);
            }

            // Pops the 0.5 opacity pushed above; it runs before the rotation Pop because it was
            // pushed after it.
            if (drawMode == DrawMode.Drawing)
            {
                if (!labelObject.CanPrint || (labelObject.IsTemplate && renderOverrides.GrayTemplateObjects == true))
                    drawingContext.Pop();
            }

            if (gridEntity.Rotation != 0)
            {
                drawingContext.Pop();
            }
        }
        /// <summary>
        /// Measures the GridShape
        /// </summary>
        /// <param name="labelObject">The LabelObject.</param>
        /// <returns>return the Size of the shape</returns>
        public Size Measure(EntityBase labelObject, object variableData)
        {
            // Width and Height are in inches; for example 2 by 1 inches measures 192 by 96.
            return new Size(labelObject.Width * 96, labelObject.Height * 96);
        }
        /// <summary>
        /// Measures the GridShape
        /// </summary>
        /// <param name="labelObject">The LabelObject.</param>
        /// <returns>returns the Size of the shape</returns>
        public Size Measure(EntityBase labelObject)
        {
            return new Size(labelObject.Width * 96, labelObject.Height * 96);
        }
        /// <summary>
        /// Calculates the bounds of the GridShape
        /// </summary>
        /// <param name="labelObject">The LabelObject.</param>
        /// <returns>Returns the bounds with rotation on it</returns>
        public Rect CalculateBounds(EntityBase labelObject)
        {
            return CalculateBounds(labelObject, true);
        }
        /// <summary>
        /// Calculates the bounds of the GridShape
        /// </summary>
        /// <param name="labelObject">The LabelObject.</param>
        /// <param name="includeRotation">indicates if the rotaion should be affect the calculation</param>
        /// <returns>Returns the bounds</returns>
        public Rect CalculateBounds(EntityBase labelObject, bool includeRotation)
        {
            GridEntity gridEntity = labelObject as GridEntity;
            if (gridEntity == null)
                throw new ArgumentException("labelObject must be of GridShape type.", "labelObject");

            double Width = gridEntity.Width * 96;
            double Height = gridEntity.Height * 96;
            Size imageSize = new Size(Width, Height);

            Point objectOrigin = new Point(gridEntity.Position.X * 96, gridEntity.Position.Y * 96);
            Rect objectBounds = new Rect(objectOrigin, imageSize);

            // With rotation, the axis-aligned box of the rotated rectangle is returned, so a 90
            // degree turn swaps width and height around the same centre.
            if (includeRotation)
            {
                Point center = objectBounds.GetCenter();
                objectBounds = new RotateTransform(gridEntity.Rotation, center.X, center.Y).TransformBounds(objectBounds);
            }

            return objectBounds;

        }
        /// <summary>
        /// Calculates the bounds of the shape
        /// </summary>
        /// <param name="labelObject">The labelObject to calculated the bounds on.</param>
        /// <param name="variableData">The variable data it represents.</param>
        /// <param name="includeRotation">Indicates if the rotation should be taken into account.</param>
        /// <returns>Returns the calculated bounds as an Rect structure.</returns>
        public Rect CalculateBounds(EntityBase labelObject, object variableData, bool includeRotation)
        {
            // Ignores variableData; includeRotation is passed through.
            return CalculateBounds(labelObject, includeRotation);
        }
        /// <summary>
        /// Returns whether a particular shape has valid data.
        /// </summary>
        /// <param name="labelObject">The shape to check if data is valid.</param>
        /// <returns>Returns whether the shape data is valid or invalid.  Since barcodes &amp; shapes can't be validated, this method always returns true.</returns>
        public bool IsDataValid(EntityBase labelObject)
        {
            return true;
        }
        /// <summary>
        /// Returns whether a particular shape has valid data.
        /// </summary>
        /// <param name="labelObject">The shape to check if data is valid.</param>
        /// <param name="variableData">The variable data being checked.</param>
        /// <returns>Returns whether the shape data is valid or invalid.  Since barcodes &amp; shapes can't be validated, this method always returns true.</returns>
        public bool IsDataValid(EntityBase labelObject, object variableData)
        {
            return true;
        }
    }
}
