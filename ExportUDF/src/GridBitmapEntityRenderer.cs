using PrintEngine.Common.Framework.Renderers;
using PrintEngine.UDF;
using PrintEngine.Renderers;

namespace ExportUDF
{
    /// <summary>
    /// Draws the grid itself, then each cell's own content on top of it.
    /// </summary>
    public class GridBitmapEntityRenderer : IBitmapRenderer
    {
        #region Public Methods

        public void Render(SyranexDrawingContext drawingContext, EntityBase labelObject, RenderOverride renderOverride, bool isSingleEntity)
        {
            // The grid is drawn before its cells so the cell content is not covered. The cast
            // below throws for entities that are not GridEntity.
            RendererFactory.GetRenderer(labelObject.TypeId).Render(drawingContext, labelObject, DrawMode.Normal, renderOverride);
            ((GridEntity)labelObject).Structure.ProcessContentObjects((cell) =>
            {
                this.RenderContentObject(drawingContext, cell, renderOverride, isSingleEntity);
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Renders the contents of the provided cell to the drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render to.</param>
        /// <param name="cell">The cell we are rendering.</param>
        /// <param name="renderOverride">The render overrides for rendering the text.</param>
        /// <param name="isSingleEntity">True to indicate that we are rendering a single entity.</param>
        private void RenderContentObject(SyranexDrawingContext drawingContext, GridCell cell, RenderOverride renderOverride, bool isSingleEntity)
        {
            // Empty cells are skipped.
            if (cell.LabelEntity == null)
            {
                return;
            }

            // isSingleEntity is passed on unchanged to every cell's renderer.
            BitmapRendererFactory.GetRenderer(cell.LabelEntity).Render(drawingContext, cell.LabelEntity, renderOverride, isSingleEntity);
        }

        #endregion
    }
}
