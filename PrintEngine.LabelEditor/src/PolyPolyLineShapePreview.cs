using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;

using PrintEngine.UDF;
using PrintEngine.Renderers;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The Shape Preview object for the Poly Poly Line Shape.
    /// Used as a stand in for the shape EntityBase while its being drawn on a Label.
    /// </summary>
    public class PolyPolyLineShapePreview : ShapePreviewBase
    {
        /// <summary>
        /// Gets the UDF poly poly line.
        /// </summary>
        /// <value>A PolyPolyLineEntity object.</value>
        public PolyPolyLineEntity UdfPolyPolyLine
        {
            get { return LabelEntity as PolyPolyLineEntity; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PolyPolyLineShapePreview"/> class.
        /// </summary>
        public PolyPolyLineShapePreview()
        {
            BorderThickness = 1;
        }

        /// <summary>
        /// Renders the preview on the Label's DrawingSurface.
        /// If a EntityBase was created (for example the initial New shape), the EntityBase is rendered.
        /// Otherwise the default rectangle component is rendered instead.
        /// </summary>
        /// <param name="drawingContext">
        /// The Label's DrawingContext that the preview will be rendered on.
        /// </param>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (LabelEntity != null)
            {
                // Cloning the LabelEntity to do a render operation on it, is too "heavy duty" technique for 
                // just drawing a shape preview. We will use the normal LabelEntity instead.
                LabelEntity.Position = Position.DotsToInches();
                // Every PushOpacity must be matched by the Pop below, or later drawing on this
                // context stays at half opacity.
                drawingContext.PushOpacity(0.5);
                IRenderer renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);

                var renderOverride = new RenderOverride
                {
                    DrawTransparentBackground = true
                };
                
                renderer.Render(drawingContext, LabelEntity, DrawMode.Actual, renderOverride);

                drawingContext.Pop();
            }
            else
            {
                base.Draw(drawingContext);
            }
        }

        /// <summary>
        /// Handles setting new values on the LabelEntity when a resize operation is performed on this preview.
        /// For the Poly Poly Line, this involves both the LabelEntity.Width and LabelEntity.Height properties.
        /// </summary>
        /// <param name="resizeX">The amount of horizontal growth.</param>
        /// <param name="resizeY">The amount of vertical growth.</param>
        /// <param name="anchorPoint">The anchor point of the mouse cursor when the resize operation began.
        /// PolyPoly does not need this for this operation.</param>
        protected override void OnApplyResizing(double resizeX, double resizeY, Point anchorPoint)
        {
            LabelEntity.Resize(resizeX, resizeY);
        }

        /// <summary>
        /// Updates the preview's position based on movement of the provided Adorner handle.
        /// Also, changes the LabelEntity so it's ready to be rendered in the right position.
        /// </summary>
        /// <param name="handleTag">The Adorner handle being moved.</param>
        /// <param name="thePoint">The new position of the handle.</param>
        public override void UpdatePosition(object handleTag, Point thePoint)
        {
            Point upperLeft = Position;
            Point lowerRight = new Point(Position.X + Width, Position.Y + Height);

            Point centerPoint = CalculateMiddle(upperLeft, lowerRight);

            // With an upper-left rotation anchor the shape turns about its corner, so the inverse
            // rotation must use that corner rather than the middle of the bounds.
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.UpperLeft)
            {
                centerPoint = upperLeft;
            }

            var myMatrix = new Matrix();

            // The handle point arrives in rotated screen space; rotating by the negative angle
            // about the same center maps it back into the shape's unrotated coordinates before it
            // is stored.
            myMatrix.RotateAt(-Rotation, centerPoint.X, centerPoint.Y);

            thePoint = myMatrix.Transform(thePoint);

            // The handle tag is the index of the dragged point in Points; a tag that is not an int
            // throws here.
            var index = (int)handleTag;

            Points[index] = new Point(thePoint.X, thePoint.Y);

            // Position is only recomputed when unrotated, because for a rotated shape the
            // upper-left of the stored points would no longer match the rotation center used
            // above.
            if (Rotation == 0)
            {
                Position = GetUpperLeftCornerOfAllPoints();
            }
            
            ModifyLabelEntity();
        }

        /// <summary>
        /// Sets the initial state of this preview based on the users mouse position
        /// and the EntityBase, displayed on the Label. If the EntityBase is still null, the position is set and the bounds
        /// variables are preserved (at their existing values). If the provided entity is valid (non-null) then the preview's
        /// position, size, stroke, and background are set accordingly.
        /// </summary>
        /// <param name="position">
        /// The position of the mouse cursor when the mouse button was pressed down
        /// and/or when the first call to ShapePreview.Draw() is called.
        /// </param>
        /// <param name="width">
        /// The width of the shape requested by the UDF.
        /// </param>
        /// <param name="height">
        /// The height of the shape requested by the UDF.
        /// </param>
        public override void SetInitialState(Point position, double width, double height)
        {
            // Calls the base class and sets this preview's state accordingly.
            base.SetInitialState(position, width, height);

            // Used when editing
            if (LabelEntity != null)
            {
                CreatePointsFromEntity();
            }
        }
        
        /// <summary>
        /// Converts the points in the shape to a PolyPolyEntity.
        /// </summary>
        /// <returns>A PolyPolyLine with current PolyPoly parameters and line plus points of this shape.</returns>
        public PolyPolyLineEntity CreatePolyPolyEntityFromPoints()
        {
            // A poly line needs at least two points, so fewer is rejected before any entity is
            // built.
            if (Points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");
            }

            var polyLines = new List<PolyLine>();
            
            // All points go into a single PolyLine; the entity is built with exactly one line.
            var line = new PolyLine();

            for (int i = 0; i < Points.Count; i++)
            {
                var originalPoint = new Point(Points[i].X, Points[i].Y);

                line.Points.Add(originalPoint.DotsToInches()); 
            }

            polyLines.Add(line);

            return MakeCoreEntities.CreatePolyPoly(ToolBase.CurrentLabel.Region, polyLines);
            
        }

        /// <summary>
        /// Replaces the poly lines of the LabelEntity with the points of this shape.
        /// </summary>
        public void ModifyLabelEntity()
        {
            if (Points.Count < 2)
            {
                throw new ArgumentException("Argument 'points' must contain at least 2 Point objects", "points");
            }

            // The cast yields null for a non-poly-poly entity, and the Clear below would then
            // throw.
            var polyPolyLineEntity = (LabelEntity as PolyPolyLineEntity);

            // The old lines are cleared first so the points replace them rather than adding a
            // second line.
            polyPolyLineEntity.PolyLines.Clear();

            var inchpoints = new List<Point>();
            for (int i = 0; i < Points.Count; i++ )
            {
                inchpoints.Add(Points[i].DotsToInches());
            }
 
            polyPolyLineEntity.AddPolyLineByPoints(inchpoints);
       
        }
        /// <summary>
        /// Creates the points from entity.
        /// Only used while editing shape.
        /// </summary>
        public void CreatePointsFromEntity()
        {
            // Easy to lose track of units this is Inches()
            var polyPolyLineEntity = (LabelEntity as PolyPolyLineEntity);
            // Only the first poly line is read, matching the single line built from Points; stored
            // points are in inches relative to the entity, so they are converted to dots and
            // offset by Position.
            foreach (Point point in polyPolyLineEntity.PolyLines[0].Points)
            {
                Points.Add(new Point(point.X.InchesToDots() + Position.X, point.Y.InchesToDots() + Position.Y));
            }
        }

        /// <summary>
        /// Gets the upper left corner of all points.
        /// </summary>
        /// <returns></returns>
        public Point GetUpperLeftCornerOfAllPoints()
        {
            
            // Starting at MaxValue lets any real point lower both coordinates; with no points the
            // result stays at MaxValue on both axes.
            Point upperLeft = new Point(Double.MaxValue, Double.MaxValue);
            foreach (Point point in Points)
            {
                if (point.X < upperLeft.X)
                {
                    // X and Y are tracked independently, so the result can be a corner no single
                    // point occupies, e.g. points (5,20) and (15,10) give (5,10).
                    upperLeft = new Point(point.X, upperLeft.Y);
                }

                if (point.Y < upperLeft.Y)
                {
                    upperLeft = new Point(upperLeft.X, point.Y);
                }
            }
            return upperLeft;
        }
    }
}
