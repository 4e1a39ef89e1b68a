/*
 * Represents an arc as three points taken from the first, middle and last vertices of the entity's
 * first polyline. The points are converted to dots, ordered so Point1 has the smaller X, and
 * offset by the shape's bounds. MoveShape and ResizeShape refresh the points, and CreateHandles
 * puts one move handle on each, rotated with the shape. Draw renders the entity and then overlays
 * a dashed selection outline.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using Extensions = PrintEngine.UDF.Extensions;

namespace LabelEditor.HotShapes
{
    public class ArcShape    
		: ShapeBase
	{
		public ArcShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
		{}
		#region WpfAdorner Overridden Methods

		/// <summary>
		/// Draws the shape
		/// </summary>
		/// <param name="drawingContext"></param>
		public override void Draw(SyranexDrawingContext drawingContext)
		{
			// The entity is drawn with the color from GetDrawColor and a transparent background,
			// and the outline is drawn after it so it lies on top.
			var renderer = PrintEngine.Renderers.RendererFactory.GetRenderer(LabelEntity.TypeId);
			var renderOverride = new PrintEngine.Renderers.RenderOverride { OverrideForeColor = GetDrawColor(LabelEntity.ForeColor) , DrawTransparentBackground = true};
			renderer.Render(drawingContext, LabelEntity, PrintEngine.Renderers.DrawMode.Label, renderOverride);

			DrawSelectionOutline(drawingContext);
		}

	    /// <summary>
	    /// Absolute positions in dots of the arc's start, middle and end vertices, kept in step
	    /// with the entity by MoveShape, ResizeShape and ArcShapePreview.UpdatePosition.
	    /// </summary>
	    public Point Point1 { get; set; }

	    public Point Point2 { get; set; }

	    public Point Point3 { get; set; }
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
		{
			// Old handles are removed first, so each early return below leaves the shape with no
			// handles.
			DeleteHandles();

			if(!IsSelected)
				return;

			if (ParentGroup != null)
				return;	// Groups only resize as a group
		   
		   
		   
			if (SelectionGroup != null && SelectionGroup.IsMultipleShapeSelection)
				return;

		    handleColor = GetDrawColor(handleColor);

			// Create Move Handle
			Rect boundsInDots = BoundsInDots;
			// Handles are rotated about the same origin as the entity, so they land on the drawn
			// arc: the bounds' center by default, or the top-left corner when RotationAnchor is
			// TopLeft.
			Point origin = Extensions.RectExtensions.GetCenter(boundsInDots);	// default to center point.
			if(( LabelEntity != null ) && ( LabelEntity.RotationAnchor == PositionPoint.TopLeft ))
				origin = boundsInDots.TopLeft;

			var rotateTransform = new RotateTransform(Rotation, origin.X, origin.Y);

            var start = rotateTransform.Transform(Point1);
            var end = rotateTransform.Transform(Point2);
            var end1 = rotateTransform.Transform(Point3);

			var handleLayer = HandleLayer.GetHandleLayer(this);

			// Each handle's tag names the point it controls, and ArcShapePreview.UpdatePosition
			// casts the tag back to ArcHandleType to pick the point to replace.
			var h2H = (Move)CreateHandle(start, start, HandleType.All, Cursors.SizeAll, handleColor);
		    h2H.Tag = ArcHandleType.First;
            handleLayer.Add(h2H);
			var h3H = (Move)CreateHandle(end, end, HandleType.All, Cursors.SizeAll, handleColor);
		    h3H.Tag = ArcHandleType.Second;
            handleLayer.Add(h3H);
			var h4H = (Move)CreateHandle(end1, end1, HandleType.All, Cursors.SizeAll, handleColor);
		    h4H.Tag = ArcHandleType.Third;
            handleLayer.Add(h4H);
		}

        /// <summary>
        /// Moves this shape to the specified starting position.
        /// </summary>
        /// <param name="startPosition">The starting position.</param>
        /// <param name="preserveIsTemplate">if set to <c>true</c> [preserve is template].</param>
        public override void MoveShape(Point startPosition, bool preserveIsTemplate)
        {
            base.MoveShape(startPosition, preserveIsTemplate);
            var t = LabelEntity as PolyPolyLineEntity;

            if (t.PolyLines.Count != 0)
            {
                var p = t.PolyLines[0];
                Point1 = p.Points[0].InchesToDots();
                // The middle index uses integer division: 21 vertices give index 10, and a
                // three-vertex polyline gives index 1.
                Point2 = p.Points[p.Points.Count / 2].InchesToDots();
                Point3 = p.Points[p.Points.Count - 1].InchesToDots();

                if (Point1.X > Point3.X) //change start and end poit when X value of start point is greater than end point.
                {
                    var tx = Point1.X;
                    var ty = Point1.Y;

                    Point1 = new Point(Point3.X, Point3.Y);
                    Point3 = new Point(tx, ty);
                }

                // Adding the bounds' top-left turns the polyline vertices into the absolute
                // positions the handles use.
                Point1 = new Point(Point1.X + BoundsInDots.Left, Point1.Y + BoundsInDots.Top);
                Point2 = new Point(Point2.X + BoundsInDots.Left, Point2.Y + BoundsInDots.Top);
                Point3 = new Point(Point3.X + BoundsInDots.Left, Point3.Y + BoundsInDots.Top);
            }
        }


        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
		{
            // The factors, anchor and preview are not read. The points are re-derived from the
            // first polyline as in MoveShape, and the handles are then redrawn at them.
            var p = (LabelEntity as PolyPolyLineEntity).PolyLines[0];

            Point1 = p.Points[0].InchesToDots();
            Point2 = p.Points[p.Points.Count / 2].InchesToDots();
            Point3 = p.Points[p.Points.Count - 1].InchesToDots();

            if (Point1.X > Point3.X)
            {
                var tx = Point1.X;
                var ty = Point1.Y;

                Point1 = new Point(Point3.X, Point3.Y);
                Point3 = new Point(tx, ty);
            }

            Point1 = new Point(Point1.X + BoundsInDots.Left, Point1.Y + BoundsInDots.Top);
            Point2 = new Point(Point2.X + BoundsInDots.Left, Point2.Y + BoundsInDots.Top);
            Point3 = new Point(Point3.X + BoundsInDots.Left, Point3.Y + BoundsInDots.Top);

            MoveAndDrawHandles();
		}

		#endregion
		#region Methods

		protected override void DrawSelectionOutline(SyranexDrawingContext drawingContext, Color color)
		{
			# region Create Pen

			// create pen for thickness calculation
			var getZoomFactorEventArgs = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
			RaiseEvent(getZoomFactorEventArgs);
			// Thickness is the inverse of the zoom fraction, so the outline keeps its on-screen
			// width: 0.5 at 200 percent and 2.0 at 50 percent. When no zoom is reported, 100
			// percent is assumed.
			int zoomPcnt = getZoomFactorEventArgs.ZoomFactor.HasValue ? getZoomFactorEventArgs.ZoomFactor.Value : 100;
			double thickness = 1.0 / ( zoomPcnt / 100.0 );
			var pen = new Pen(new SolidColorBrush(GetDrawColor(color)), thickness);
			pen.DashStyle = DashStyles.Dash;


			# endregion Create Pen
           
			var renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
			var renderOverrides = new RenderOverride {OverridePen = pen};
			// Shapes on labels past the last printable label number draw their template objects
			// grayed.
			if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
				renderOverrides.GrayTemplateObjects = true;

			// Only the pen is overridden, so the dashed outline follows the arc's own path.
			renderer.Render(drawingContext, LabelEntity, DrawMode.Label, renderOverrides);

		}

		#endregion
	}
}
