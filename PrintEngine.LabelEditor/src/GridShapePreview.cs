/*
 * Draws a half-transparent copy of a grid during a resize, together with preview shapes for the
 * content of its cells. CloneLabelEntity copies the original's entity and then walks the copied
 * and original structures in step, pairing each content cell with the original child shape that
 * holds the matching entity to create that cell's preview. On each draw, the copied entity is
 * moved to the preview position and rendered, its cell bounds are recomputed, and every content
 * preview is repositioned and resized from its entity before it is drawn. GridShape.ResizeShape
 * later reads this copy's column widths and row heights.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class GridShapePreview : ShapePreviewBase
    {
        /// <summary>
        /// Content previews, rebuilt by CloneLabelEntity and redrawn on every Draw.
        /// </summary>
        private List<IShapePreview> _previewShapes = new List<IShapePreview>();

        public GridEntity Grid
        {
            get
            {
                return (GridEntity)LabelEntity;
            }
        }

        public GridShape OriginalGridShape
        {
            get
            {
                return (GridShape)OriginalShape;
            }
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity != null)
            {
                // The preview position, in dots, is written into the entity in inches before
                // rendering, so the grid is drawn where the drag currently puts it.
                LabelEntity.Position = Position.DotsToInches();
                // The opacity push is popped before the children are drawn, so only the grid
                // itself is faded and the content previews draw at full opacity.
                drawingContext.PushOpacity(0.5);
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
                renderer.Render(drawingContext, LabelEntity, DrawMode.Normal, new RenderOverride() { DrawTransparentBackground = true });
                drawingContext.Pop();
                // Cell entity bounds are refreshed after the grid moves, and the loop below reads
                // them to place and size each content preview.
                Grid.Structure.UpdateEntitiesBounds();
                foreach (IShapePreview shapePreview in _previewShapes)
                {
                    shapePreview.Position = shapePreview.LabelEntity.Position.InchesToDots();
                    shapePreview.Width = shapePreview.LabelEntity.Width.InchesToDots();
                    shapePreview.Height = shapePreview.LabelEntity.Height.InchesToDots();
                    shapePreview.Draw(drawingContext);
                }
            }
        }

        public override void CloneLabelEntity(IShape theShape)
        {
            base.CloneLabelEntity(theShape);
            // Old previews are cleared first so that cloning again does not stack duplicates.
            _previewShapes.Clear();
            AddContentShapePreviews(Grid.Structure, OriginalGridShape.Grid.Structure);
        }

        public override void SetInitialState(Point position, double width, double height)
        {
            base.SetInitialState(position, width, height);            
            foreach (IShapePreview shapePreview in _previewShapes)
            {                
                // Each content preview starts from its own entity's bounds converted to dots, not
                // from the values passed in for the grid.
                shapePreview.SetInitialState(shapePreview.LabelEntity.Position.InchesToDots(), shapePreview.LabelEntity.Width.InchesToDots(), shapePreview.LabelEntity.Height.InchesToDots());
            }
        }

        /// <summary>
        /// Relies on both structures having the same layout, since the original is indexed with the
        /// copy's column and row.
        /// </summary>
        private void AddContentShapePreviews(GridStructure clonedStructure, GridStructure originalStructure)
        {
            for (int iColumn = 0; iColumn < clonedStructure.ColumnCount; iColumn++)
            {
                for (int iRow = 0; iRow < clonedStructure.RowCount; iRow++)
                {
                    if (clonedStructure[iColumn, iRow].IsParentCell)
                    {
                        AddContentShapePreviews(clonedStructure[iColumn, iRow].Structure, originalStructure[iColumn, iRow].Structure);
                    }
                    else if (clonedStructure[iColumn, iRow].LabelEntity != null)
                    {
                        // First requires an original child shape holding the original cell's
                        // entity; without one it throws InvalidOperationException.
                        IShape shape = OriginalGridShape.Shapes.Where(lamItem=>lamItem.LabelEntity == originalStructure[iColumn, iRow].LabelEntity).First();
                        // The preview type is chosen by the original shape's ConfigTypeId, and the
                        // preview is bound to the copied cell entity so it moves with the copy.
                        IShapePreview previewShape = ShapePreviewFactory.GetShape(shape.ConfigTypeId);
                        previewShape.LabelEntity = clonedStructure[iColumn, iRow].LabelEntity;
                        previewShape.OriginalShape = shape;
                        _previewShapes.Add(previewShape);
                    }
                }
            }
        }
    }
}
