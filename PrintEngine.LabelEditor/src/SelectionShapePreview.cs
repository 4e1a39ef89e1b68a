/*
 * Previews a multi-shape selection by holding one child preview per selected shape and forwarding
 * drawing, offsets and resizes to those children. CloneLabelEntity has to run first. It builds the
 * child list from the selection's shapes through ShapePreviewFactory and skips shapes that have no
 * configured preview. Draw, OffsetPreview and OnApplyResizing then iterate that list without a
 * null check. The override does not call the base clone, so this object's own LabelEntity is not
 * set there. Its Position is therefore a plain field, and its size changes are written only
 * through the children's entities.
 */
using System.Collections.Generic;
using System.Windows;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.UDF;
using PrintEngine.Common.Framework.Renderers;

namespace PrintEngine.LabelEditor
{
    public class SelectionShapePreview : ShapePreviewBase
    {


        #region Properties
        private List<IShapePreview> m_previewShapes;
        /// <summary>
        /// A stored field, so setting the selection position never writes a label entity the way
        /// the base Move does.
        /// </summary>
        public override System.Windows.Point Position
        {
            get
            {
                return m_startPosition;
            }
            set
            {
                m_startPosition = value;
            }
        }

        /// <summary>
        /// Read-only view created on first access and cached afterwards; read it only after
        /// CloneLabelEntity has built the list.
        /// </summary>
        public IList<IShapePreview> PreviewShapes
        {
            get
            {
                if (m_previewShapesWrapper == null)
                {
                    m_previewShapesWrapper = m_previewShapes.AsReadOnly();
                }
                return m_previewShapesWrapper;
            }
        }

        #endregion

        public SelectionShapePreview()
        {
            BorderThickness = 1;
        }

        public override void CloneLabelEntity(IShape theShape)
        {
            // The shape is expected to be a SelectionShape; each child gets a new preview looked
            // up by its ConfigTypeId, which then clones that child's entity.
            SelectionShape original = theShape as SelectionShape;      
            m_previewShapes = new List<IShapePreview>();
            foreach (IShape shape in original.Shapes)
            {
                IShapePreview shapePreview = ShapePreviewFactory.GetShape(shape.ConfigTypeId);
                if (shapePreview !=null)
                {
                    shapePreview.CloneLabelEntity(shape);
                    m_previewShapes.Add(shapePreview);
                }
            }
        }

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            foreach (IShapePreview previewShape in m_previewShapes)
            {
                previewShape.Draw(drawingContext);
            }
        }


        public override void SetInitialState(Point position, double width, double height)
        {
            Position = position;
            Width = width;
            Height = height;
            if (m_previewShapes!=null)
            {
                foreach (IShapePreview shapePreview in m_previewShapes)
                {
                    // Each child is reset from its own entity, converting inches to dots, rather
                    // than from the selection rectangle passed in.
                    shapePreview.SetInitialState(shapePreview.LabelEntity.Position.InchesToDots(),
                                                 shapePreview.LabelEntity.Width.InchesToDots(),
                                                 shapePreview.LabelEntity.Height.InchesToDots());
                }
            }
        }

        /// <summary>
        /// Moves only the selection frame; unlike OffsetPreview, the children stay where they are.
        /// </summary>
        public override void Move(Point position)
        {
            Position = position;
        }


        private Point m_startPosition;
        private IList<IShapePreview> m_previewShapesWrapper  = null;

        public override void OffsetPreview(double offsetX, double offsetY)
        {
            Position = new Point(Position.X + offsetX, Position.Y + offsetY);
            foreach (IShapePreview shapePreview in m_previewShapes)
            {
                shapePreview.OffsetPreview(offsetX, offsetY);
            }
        }

        /// <summary>
        /// Replaces the base write-back, because this object has no entity of its own. Every child
        /// receives the same factors and anchor and runs its own rotation-aware Resize, which
        /// writes that child's entity.
        /// </summary>
        protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            foreach (IShapePreview shapePreview in m_previewShapes)
            {
                shapePreview.Resize(resizeX, resizeY, anchorPoint);
            }
        }
    }
}
