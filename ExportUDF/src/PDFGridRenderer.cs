/*
 * Draws a grid entity into a PDF graphics context in three passes: the outline poly-polyline, then
 * every cell's content, then the border poly-polyline. Only the cell pass is wrapped in the grid's
 * rotation. GridOutlineBuilder builds the outline and the borders, and a PDFPolyPolyLineRenderer
 * draws them outside that transform. Cell content is reached by walking the GridStructure
 * recursively, and each leaf entity is drawn by the renderer PDFRendererFactory returns for its
 * TypeId.
 */
using PdfSharp.Drawing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ExportUDF
{
    /// <summary>
    /// This class is responsible for the grid print/export. This is a demo which only covers the basic scenario.
    /// </summary>
    /// <seealso cref="IPDFRenderer" />
    public class PDFGridRenderer : IPDFRenderer
    {
        /// <summary>
        /// Renders the specified grid object in the graphics
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="labelObject">The entity.</param>
        /// <exception cref="System.ArgumentNullException">
        /// XGraphics;XGraphics cannot be null.
        /// or
        /// imageObject;imageObject cannot be null.
        /// </exception>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods"), SuppressMessage("ReSharper", "PossibleInvalidCastException")]
        public void Render(XGraphics context, EntityBase labelObject)
        {
            if (context == null)
            {
                throw new ArgumentNullException("XGraphics", "XGraphics cannot be null.");
            }
            // Any labelObject that is not a GridEntity, including null, throws here before
            // visibility is checked.
            if (!(labelObject is GridEntity gridObject))
            {
                throw new ArgumentNullException("gridObject", "imageObject cannot be null.");
            }
            if (gridObject.CanShowOnScreen == false)
            {
                return; 
            }
            GridStructure structure = gridObject.Structure;

            var polyPolyLineRenderer = new PDFPolyPolyLineRenderer();

            var gridOutlinePolyPolyLine = GridOutlineBuilder.BuildGridOutlite(gridObject);

            polyPolyLineRenderer.Render(context, gridOutlinePolyPolyLine);

            XGraphicsState xGraphicsState = null;
            // The graphics state is saved only when rotating, so the Restore below runs exactly
            // when a transform was pushed. Rotation is about the grid's center, e.g. position
            // (10,20) with size 40x10 rotates around (30,25).
            if (gridObject.Rotation != 0)
            {
                xGraphicsState = context.Save();
                var center = new System.Windows.Rect(gridObject.Position, new System.Windows.Size(gridObject.Width, gridObject.Height)).GetCenter();
                context.RotateAtTransform(gridObject.Rotation, center);
            }
            RenderInnerObjects(structure, context);
            if (xGraphicsState != null)
            {
                context.Restore(xGraphicsState);
            }

            // Borders are built and drawn after the restore, so they are not rotated with the cell
            // content.
            var gridBorderPolyPolyLine = GridOutlineBuilder.BuildGridBorders(gridObject);
            
            polyPolyLineRenderer.Render(context, gridBorderPolyPolyLine);
        }

        /// <summary>
        /// Renders the inner objects.
        /// </summary>
        /// <param name="structure">The structure.</param>
        /// <param name="context">The context.</param>
        private void RenderInnerObjects(GridStructure structure, XGraphics context)
        {
            // Cells are visited column by column, and within each column by row index. A parent
            // cell draws nothing itself; its nested structure is walked with the same context. A
            // leaf cell is skipped when it has no LabelEntity or its type has no configured
            // renderer.
            for (int col = 0; col < structure.ColumnCount; col++)
            {
                for (int row = 0; row < structure.RowCount; row++)
                {
                    if (structure[col, row].IsParentCell)
                    {
                        RenderInnerObjects(structure[col,row].Structure, context);
                    }
                    else if (structure[col, row].LabelEntity != null)
                    {
                        var renderer = PDFRendererFactory.GetRenderer(structure[col, row].LabelEntity.TypeId);
                        if (renderer != null)
                        {
                            renderer.Render(context, structure[col, row].LabelEntity);
                        }
                    }
                }
            }
        }
    }
}
