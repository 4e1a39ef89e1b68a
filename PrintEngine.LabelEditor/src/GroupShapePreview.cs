/*
 * Builds a drag preview for a group shape, drawn as a flat list of child previews.
 * CloneLabelEntity fills that list from the group's entities, recursing into nested groups.
 * SetInitialState, OffsetPreview and OnApplyResizing then keep each child preview's position in
 * step with the group. Draw renders all children under one rotation about the group's centre.
 */
#region Using Directives

using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;

#endregion

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// A Grouping shape.  It can contain 1 or more shapes.
    /// </summary>
    public class GroupShapePreview : ShapePreviewBase
    {
        #region Data

        /// <summary>
        /// Flat list of child previews: a nested group adds its own preview plus all of its
        /// descendants' previews to this same list.
        /// </summary>
        private List<IShapePreview> m_previewShapes;
        /// <summary>
        /// Cached read-only view over m_previewShapes, created on the first PreviewShapes read.
        /// </summary>
        private IList<IShapePreview> m_previewShapesWrapper;

        #endregion

        #region Properties
        /// <summary>
        /// Hides the base OriginalPosition. SetInitialState and Move update this copy, and
        /// OnApplyResizing does not read it.
        /// </summary>
        new private Point OriginalPosition { get; set; }
        private double OriginalWidth { get; set; }
        private double OriginalHeight { get; set; }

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

        #region Constructor

        public GroupShapePreview()
        {
            BorderThickness = 1;
        }

        #endregion

        #region Methods
        /// <summary>
        /// The list is replaced only when it is null or empty; otherwise entries are appended.
        /// During recursion the list already holds the nested group's own preview, so the nested
        /// children land in the same list.
        /// </summary>
        public override void CloneLabelEntity(IShape theShape)
        {
            GroupShape groupShape = theShape as GroupShape;

            if ((m_previewShapes == null) ||
                (m_previewShapes.Count == 0))
            {
                m_previewShapes = new List<IShapePreview>();
            }

            if (groupShape == null)
            {
                return;
            }

            GroupEntity groupEntity = groupShape.LabelEntity as GroupEntity;

            // Every entity gets a preview with a cloned entity, so changes to the preview leave
            // the label's entities untouched.
            foreach (EntityBase eb in groupEntity.EntityList)
            {
                if (eb is GroupEntity)
                {
                    // Only GroupEntities are recursed.  Other shapes are not to be created.
                    IShape s = ShapeFactory.GetShape(eb.ShapeTypeId, eb, theShape.OwnerLabelNumber);
                    // For a nested group, a real shape is also built from the entity so the
                    // recursive call can read that group's entity list.
                    IShapePreview shape = ShapePreviewFactory.GetShape(eb.ShapeTypeId);
                    if (s != null)
                    {
                        // Make clones.
                        shape.LabelEntity = eb.Clone();

                        m_previewShapes.Add(shape);

                        // Clone
                        CloneLabelEntity(s);
                    }
                }
                else
                {
                    // Okay not a group entity.
                    IShapePreview shape = ShapePreviewFactory.GetShape(eb.ShapeTypeId);
                    if (shape != null)
                    {
                        // Make clones.
                        shape.LabelEntity = eb.Clone();

                        m_previewShapes.Add(shape);
                    }
                }
            }

            // The recursive calls set these for the inner groups first. The outermost call assigns
            // them last, so the outer group wins.
            OriginalShape = theShape;

			// Associate the "outter" EntityBase with the preview.
			base.LabelEntity = groupEntity;
        }

        #region Drawing

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // Rotation is applied once around the group's centre so all children turn together.
            // For example, position (100,50) and size 200x40 give centre (200,70).
            if (LabelEntity.Rotation != 0)
            {
                double width = Width;
                double height = Height;
                Size size = new Size(width, height);
                Point position = new Point(this.Position.X, this.Position.Y);
                Point center = new Rect(position, size).GetCenter();

                drawingContext.PushTransform(new RotateTransform(LabelEntity.Rotation, center.X, center.Y));
            }

            if (m_previewShapes != null)
            {
                foreach (var previewShape in m_previewShapes)
                {
                    previewShape.Draw(drawingContext);
                }
            }

            // Pops only under the same condition as the push, keeping the drawing context's
            // transform stack balanced.
            if (LabelEntity.Rotation != 0)
            {
                // Pop the transform off
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Set the initial state.
        /// </summary>
        /// <param name="position">The parent's initial position point in dots.</param>
        /// <param name="width">The parent's width in dots.</param>
        /// <param name="height">The parent's height in dots.</param>
        public override void SetInitialState(Point position, double width, double height)
        {
            Position = position;
            Width = width;
            Height = height;

            // Children take their initial state from their own cloned entities (converted from
            // inches to dots), not from the group's arguments.
            if (m_previewShapes != null)
            {
                foreach (var previewShape in m_previewShapes)
                {
                    previewShape.SetInitialState(
                            previewShape.LabelEntity.Position.InchesToDots(),
                            previewShape.LabelEntity.Width.InchesToDots(), 
                            previewShape.LabelEntity.Height.InchesToDots());

                }
            }

            OriginalPosition = Position;
            OriginalWidth = Width;
            OriginalHeight = Height;
        }

        /// <summary>
        /// Only the group's own position moves here; child previews keep their positions.
        /// </summary>
        public override void Move(Point position)
        {
            Position = position;

            OriginalPosition = Position;
        }

        /// <summary>
        /// Offset the Preview, when shapes move together preserving the offsets.
        /// </summary>
        /// <param name="offsetX">The X delta to apply to the Preview's X position.</param>
        /// <param name="offsetY">The Y delta to apply to the Preview's Y position.</param>
        public override void OffsetPreview(double offsetX, double offsetY)
        {
            // Group and children shift by the same delta, so the children's offsets relative to
            // the group are preserved.
            Position = new Point(Position.X + offsetX, Position.Y + offsetY);

            if (m_previewShapes != null)
            {
                foreach (var previewShape in m_previewShapes)
                {
                    previewShape.OffsetPreview(offsetX, offsetY);
                }
            }
        }

        public override void Resize(double resizeX, double resizeY, Point anchorPoint)
        {
            base.Resize(resizeX, resizeY, anchorPoint);
        }

        /// <summary>
        /// Apply the resizing, when a shape has been resized.
        /// </summary>
        protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            // Each child's entity is resized. Its position is then scaled away from the anchor:
            // new = anchor + (childPosDots - anchor) * factor. For example, anchor X 40, child X
            // 100 dots and resizeX 1.5 give 40 + 60 * 1.5 = 130.
            foreach (var previewShape in this.m_previewShapes)
            {
                previewShape.LabelEntity.Resize(resizeX, resizeY);

                double deltaX = (previewShape.LabelEntity.Position.X.InchesToDots() - anchorPoint.X) * resizeX;
                double deltaY = (previewShape.LabelEntity.Position.Y.InchesToDots() - anchorPoint.Y) * resizeY;

                previewShape.Position = new Point(anchorPoint.X + deltaX, anchorPoint.Y + deltaY);
            }
        }

        #endregion Drawing

        #endregion

    }
}
