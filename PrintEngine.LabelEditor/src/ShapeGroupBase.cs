using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public class ShapeGroupBase : ShapeContainerBase
    {

        #region properties
        /// <summary>
        /// Makes no sence to set the rotation angle of an Group. 
        /// Clients can call IShape.Rotate: this method is ignored in Group
        /// A Shape that supports rotation should have an overridden DrawingRotation.
        /// </summary>
        public override double Rotation => 0;
        #endregion

        #region constructors
        public ShapeGroupBase(EntityBase entity, int labelNumber) : base(entity, labelNumber)
        {
        }
        #endregion

        #region public methods
        public override void Draw()
        {
            foreach (var shape in Shapes)
            {
                shape.Draw();
            }
        }
        #endregion

        #region protected methodss
        /// <summary>
        /// groups can redefine handles as needed, if the group should be a rotate or resize group.
        /// </summary>
        /// <param name="handleColor"></param>
        /// <param name="secondaryHandleColor"></param>
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            if (Shapes.Count > 0)
            {
                base.CreateHandles(handleColor, secondaryHandleColor);
            }

            // remove resize handles from template
            if (Shapes.Where(x => x.LabelEntity.IsTemplate).Count() > 0)
            {
                HandleLayer handleLayer = HandleLayer.GetHandleLayer(this);
                if (handleLayer != null)
                {
                    Adorner[] adorns = handleLayer.GetAdorners(this);
                    if (adorns != null)
                    {
                        // This cast assumes every adorner on the handle layer for this group is a
                        // HandleBase.
                        foreach (var handle in adorns.Cast<HandleBase>())
                        {
                            handle.AllowResize = false;
                        }
                    }
                   
                }
            }
        }

        /// <summary>
        /// Moves all of the shapes in the group, calling their respective MoveShape methods
        /// and maintaining the boundary wheels.
        /// </summary>
        /// <param name="startPosition">Start position.</param>
        public override void MoveShape(Point startPosition, bool preserveIsTemplate)
        {
            // Get the difference in the first shape's position and the given position.
            Point inchPoint = startPosition.DotsToInches();
            // Every child moves by the same offset, the one between the group's top-left and the
            // target. This keeps their layout relative to each other.
            Point thisTopLeft = BoundsInInches.TopLeft;
            var moveX = inchPoint.X - thisTopLeft.X;
            var moveY = inchPoint.Y - thisTopLeft.Y;

            // Apply the difference to the rest.
            foreach (var shape in Shapes)
            {
                var tl = shape.BoundsInInches.TopLeft;
                tl.Offset(moveX, moveY);

                shape.MoveShape(tl.InchesToDots(), false);
            }

            MoveAndDrawHandles();
        }       

        /// <summary>
        /// Resize the shape by the provided scaled value in both directions.
        /// </summary>
        /// <param name="horizontalFactor">Horizontal factor.</param>
        /// <param name="verticalFactor">Vertical factor.</param>
        /// <param name="anchorPoint">Anchor point.</param>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            foreach (var shape in Shapes)
            {
                var posInInches = shape.BoundsInInches.TopLeft;
                // The child's top-left is scaled away from the anchor by the factors. For example,
                // with the anchor at 0, a factor of 2 and a child at 1 in, the child moves to 2
                // in.
                var relativePos = new Point(posInInches.X - anchorPoint.X, posInInches.Y - anchorPoint.Y);
                relativePos.X *= horizontalFactor;
                relativePos.Y *= verticalFactor;
                posInInches = new Point(anchorPoint.X + relativePos.X, anchorPoint.Y + relativePos.Y);
                
                shape.MoveShape(posInInches.InchesToDots(), false);
                // This cast assumes the preview passed in is a SelectionShapePreview. Each child
                // receives its own matching preview, or null if none matches.
                var multiSelectionShapePreview = (SelectionShapePreview)shapePreview;
                shape.ResizeShape(horizontalFactor, verticalFactor, shape.LabelEntity.Position, multiSelectionShapePreview.PreviewShapes.FirstOrDefault(lamItem => lamItem.OriginalShape == shape));
            }

            InvalidateMeasure();
        }

        /// <summary>
        /// Disable resizing handles for each shape in the group. For example our start/end
        /// for a line can no longer be resized if drawn in a template.
        /// </summary>
        public void DisableResizingHandles()
        {
            var handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer != null)
            {
                Adorner[] adorns = handleLayer.GetAdorners(this);
                if (adorns != null)
                {
                    foreach (var handle in adorns.Cast<HandleBase>())
                    {
                        handle.AllowResize = false;
                    }
                }
            }
        }

        /// <summary>
        /// Resize the shape by the provided scaled value in both directions.
        /// </summary>
        /// <param name="horizontalFactor">Horizontal factor.</param>
        /// <param name="verticalFactor">Vertical factor.</param>
        /// <param name="sizeType">type of resize scale or preserve aspect or neither</param>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, ResizeType sizeType)
        {
            foreach (var shape in Shapes)
            {
                var posInInches = shape.BoundsInInches.TopLeft;
                var relativePos = new Point(posInInches.X - anchorPoint.X, posInInches.Y - anchorPoint.Y);
                relativePos.X *= horizontalFactor;
                relativePos.Y *= verticalFactor;
                posInInches = new Point(anchorPoint.X + relativePos.X, anchorPoint.Y + relativePos.Y);

                shape.MoveShape(posInInches.InchesToDots(), false);
                // Children here scale around the group's anchor, while the preview overload uses
                // each child's own position.
                shape.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, sizeType);
            }

            InvalidateMeasure();
        }

        #endregion
    }
}
