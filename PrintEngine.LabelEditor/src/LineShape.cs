/*
 * Edits a straight line label entity on the design surface. Its bounds come from the line's two
 * endpoints in inches, and its rotated bounds turn both endpoints about the centre of the
 * unrotated bounds. When selected on its own, it puts two move handles on the rotated endpoints
 * and tags them as start and end. Its selection outline is the line itself, redrawn by its
 * renderer with a dashed pen.
 */
using PrintEngine.Renderers;
using System.Windows;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Windows.Input;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Common.Framework.Extensions;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public class LineShape : ShapeBase, ILineShape
    {
        #region Constructor

        public LineShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// A Rect built from two points spans them in any order: a line from (2,1) to (1,3) gives X
        /// 1, Y 1, width 1, height 2, and a horizontal line gives height 0.
        /// </summary>
        public override Rect BoundsInInches
        {
            get
            {
                Point p1 = UdfLine.Point1;
                Point p2 = UdfLine.Point2;
                return new Rect(p1, p2);
            }
        }

        /// <summary>
        /// Only the two endpoints are rotated, not four corners, so the result is the box around
        /// the rotated line itself.
        /// </summary>
        public override Rect RotatedBoundsInInches
        {
            get
            {
                Point boundCentre = BoundsInInches.GetCenter();
                RotateTransform rotation = new RotateTransform(Rotation, boundCentre.X, boundCentre.Y);

                Point p1 = rotation.Transform(UdfLine.Point1);
                Point p2 = rotation.Transform(UdfLine.Point2);
                return new Rect(p1, p2);
            }
        }

        public Point Point1
        {
            get
            {
                return UdfLine.Point1;
            }
            set
            {
                UdfLine.Point1 = value;
            }
        }

        public Point Point2
        {
            get
            {
                return UdfLine.Point2;
            }
            set
            {
                UdfLine.Point2 = value;
            }
        }
        #endregion
        /// <summary>
        /// Members here read through this without a null check, so they require the entity to be a
        /// LineEntity.
        /// </summary>
        internal LineEntity UdfLine => LabelEntity as LineEntity;

        #region Methods

        public override void Draw(SyranexDrawingContext drawingContext)
        {
            DrawWithRenderer(drawingContext, UdfLine);
        }

        /// <summary>
        /// Handles are always removed first. They are recreated only when the line is selected, is
        /// not inside a group, is not part of a multiple selection, and a handle layer exists.
        /// </summary>
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            DeleteHandles();
            if (!IsSelected)
            {
                return;
            }

            if (ParentGroup != null)
            {
                return;
            }

            if (SelectionGroup != null && SelectionGroup.IsMultipleShapeSelection)
            {
                return;
            }

            handleColor = GetSelectionDrawColor(handleColor);

            // The endpoints are converted to dots and turned by the line rotation around the
            // centre of the dot bounds, so the handles sit where the rotated line is drawn.
            Point point1 = UdfLine.Point1.InchesToDots();
            Point point2 = UdfLine.Point2.InchesToDots();

            Point boundCenter = BoundsInDots.GetCenter();
            RotateTransform rotation = new RotateTransform(UdfLine.Rotation, boundCenter.X, boundCenter.Y);
            point1 = rotation.Transform(point1);
            point2 = rotation.Transform(point2);

            HandleLayer handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer == null)
            {
                return;
            }

            // Each handle gets its own endpoint first and the opposite endpoint second; its Tag
            // marks which end of the line it stands for.
            Move handle = (Move)CreateHandle(point1, point2, HandleType.Move, System.Windows.Input.Cursors.SizeNWSE, handleColor);
            handle.Tag = MoveHandlePosition.StartPosition;
            // With NoResizing the handle is still added, but it cannot resize.
            if (ResizePattern == UDF.ResizeHandleType.NoResizing) // Invisible Point
            {
                handle.AllowResize = false;
            }
            handleLayer.Add(handle);

            handle = (Move)CreateHandle(point2, point1, HandleType.Move, System.Windows.Input.Cursors.SizeNWSE, handleColor);
            handle.Tag = MoveHandlePosition.EndPosition;
            if (ResizePattern == UDF.ResizeHandleType.NoResizing) // Invisible Point
            {
                handle.AllowResize = false;
            }
            handleLayer.Add(handle);
        }

        protected override void DrawSelectionOutline(SyranexDrawingContext drawingContext, Color color)
        {
            // The zoom comes from a routed event; when no handler supplies it, the value defaults
            // to 100 percent.
            GetZoomFactorEventArgs zoomEventArgs = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
            RaiseEvent(zoomEventArgs);

            int zoom = zoomEventArgs.ZoomFactor ?? 100;
            double zoomFactor = (double)zoom / (double)100;

            // Pen width is 1 divided by the zoom factor: zoom 200 gives a factor of 2.0 and a
            // width of 0.5, and zoom 50 gives a width of 2.
            Pen pen = new Pen(new System.Windows.Media.SolidColorBrush(GetSelectionDrawColor(color)), 1 / zoomFactor);
            pen.DashStyle = DashStyles.Dash;

            IRenderer renderer = RendererFactory.GetRenderer(UdfLine.TypeId);
            RenderOverride overrides = new RenderOverride { OverridePen = pen };
            // Shapes owned by a label past the last printable label number are drawn grayed.
            if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
            {
                overrides.GrayTemplateObjects = true;
            }
            renderer.Render(drawingContext, UdfLine, overrides: overrides);
        }
        #endregion
    }
}
