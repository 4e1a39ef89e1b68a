/*
 * Edits a straight line stored as the first polyline of a PolyPolyLineEntity, using that
 * polyline's first two points as its ends. Drawing and the dashed selection outline both go
 * through the entity's renderer, and the outline pen width is scaled by a zoom factor requested
 * through a routed event. When the line is selected by itself and not inside a group, it gets one
 * MoveVertex handle per end, placed where the rotated line is rendered. Point1 and Point2 convert
 * between the stored points, which are relative to the entity position, and absolute positions in
 * inches.
 */
using System . ComponentModel ;
using System . Windows ;
using System . Windows . Input ;
using System . Windows . Media ;
using PrintEngine . Common . Framework . Extensions ;
using PrintEngine . Common . Framework . Renderers ;
using PrintEngine . LabelEditor . CommandHistory ;
using PrintEngine . UDF ;
using PrintEngine . UDF . Extensions ;
using PrintEngine.Renderers;

namespace PrintEngine . LabelEditor
{
    public class MonoLineShape : ShapeBase , ILineShape
    {
        #region public overrides

        /// <inheritdoc />
        public override void Draw ( SyranexDrawingContext drawingContext )
        {
            DrawWithRenderer ( drawingContext, PolyLineEntity ) ;
        }
        #region ShapeBase overrides


        /// <inheritdoc />
        protected override void CreateHandles ( Color handleColor,
                                                Color secondaryHandleColor )
        {
            // Old handles are removed before any early return, so a deselected, grouped or
            // multi-selected line is left with no handles of its own.
            DeleteHandles ( ) ;
            if ( ! IsSelected )
            {
                return ;
            }

            if ( ParentGroup != null )
            {
                return ;
            }

            if ( SelectionGroup != null && SelectionGroup . IsMultipleShapeSelection )
            {
                return ;
            }

            handleColor = GetSelectionDrawColor ( handleColor ) ;
            Point startHandlePos = Point1 . InchesToDots ( ) ;
            Point endHandlePos = Point2 . InchesToDots ( ) ;
            // Handles are rotated about the bounds center by the entity rotation to sit on the
            // rendered ends; e.g. at 90 degrees about (100, 100), an end at (150, 100) moves to
            // (100, 150).
            Point center = BoundsInDots . GetCenter ( ) ;
            // get the world transform
            Transform worldTransform = new RotateTransform ( PolyLineEntity . Rotation,
                                                            center.X,
                                                            center.Y ) ;
            // modify the handle position to represent how they are rendered.
            startHandlePos = worldTransform . Transform ( startHandlePos ) ;
            endHandlePos = worldTransform . Transform ( endHandlePos ) ;
            HandleLayer handleLayer = HandleLayer . GetHandleLayer ( this ) ;
            // Without a handle layer there is nowhere to add handles, so none are created.
            if ( handleLayer == null )
            {
                return ;
            }

            // Modify the resize pattern of the MoveVertex as needed
            var mv = ( MoveVertex ) CreateHandle ( startHandlePos,
                                                  startHandlePos,
                                                  HandleType . MoveVertex,
                                                  Cursors . ScrollAll,
                                                  handleColor ) ;
            // Vertex 0 is the handle for Point1 and vertex 1 the handle for Point2, matching the
            // point indexes in the first polyline.
            mv . VertexNumber = 0 ;
            // Under rotated resizing an end handle can still move its vertex but does not offer
            // resizing.
            if ( ResizePattern == ResizeHandleType . RotatedResize )
            {
                mv . AllowResize = false ;
            }

            handleLayer . Add ( mv ) ;
            mv = ( MoveVertex ) CreateHandle ( endHandlePos,
                                              endHandlePos,
                                              HandleType . MoveVertex,
                                              Cursors . ScrollAll,
                                              handleColor ) ;
            mv . VertexNumber = 1 ;
            if ( ResizePattern == ResizeHandleType . RotatedResize )
            {
                mv . AllowResize = false ;
            }

            handleLayer . Add ( mv ) ;
        }

        /// <inheritdoc />
        protected override void DrawSelectionOutline ( SyranexDrawingContext drawingContext,
                                                      Color color )
        {
            // Determines what the current zoom factor is so that we can adjust the
            // thickness of the pen to make the outline always have a constant width.
            var args = new GetZoomFactorEventArgs ( HandleBase . GetZoomFactorEvent, this ) ;
            RaiseEvent ( args ) ;
            // With no zoom reported, 100 percent is assumed.
            int currentZoomFactor = args . ZoomFactor . HasValue ? args . ZoomFactor . Value : 100 ;
            // Pen width is the inverse of the zoom ratio; e.g. zoom 200 gives 1 / 2 = 0.5, so
            // after scaling the outline stays about one unit wide on screen.
            double currentZoomRatio = 1.0 / ( currentZoomFactor / 100.0 ) ;
            Pen pen = new Pen ( new SolidColorBrush ( GetSelectionDrawColor ( color ) ), currentZoomRatio ) ;
            pen . DashStyle = DashStyles . Dash ;
            Renderers.IRenderer lineRenderer = Renderers . RendererFactory . GetRenderer ( PolyLineEntity . TypeId ) ;
            Renderers.RenderOverride renderOverride = new Renderers . RenderOverride { OverridePen = pen } ;
            // Lines on labels past the last printable label have their outline grayed.
            if ( OwnerLabelNumber > Region . LabelContents . LastPrintableLabelNbr )
            {
                renderOverride . GrayTemplateObjects = true ;
            }

            lineRenderer . Render ( drawingContext, PolyLineEntity, renderOverride : renderOverride ) ;
        }
        #endregion

        #endregion

        #region public methods
        [Browsable(false)]
        public Point Point1
        {
            get
            {
                // Requires the first polyline to have at least two points; stored points are
                // relative to the entity position, e.g. stored (0.5, 0) at position (1, 2) gives
                // (1.5, 2).
                Point pointAdjusted = PolyLineEntity.PolyLines [ 0 ].Points[0];
                pointAdjusted.Offset(PolyLineEntity.Position.X, PolyLineEntity.Position.Y);
                return pointAdjusted;
            }
            set
            {
                // The entity position is subtracted before storing, so setting Point1 and reading
                // it back gives the same absolute point.
                value.Offset( -PolyLineEntity.Position.X, -PolyLineEntity.Position.Y);
                PolyLineEntity . PolyLines [ 0 ] . Points [ 0 ] = value ;
            }
        }

        [Browsable(false)]
        public Point Point2
        {
            get
            {
                Point pointAdjusted = PolyLineEntity.PolyLines [ 0 ].Points[1];
                pointAdjusted.Offset(PolyLineEntity.Position.X, PolyLineEntity.Position.Y);
                return pointAdjusted;
            }
            set
            {
                // Same conversion as Point1, applied to the second stored point.
                value.Offset( -PolyLineEntity.Position.X, -PolyLineEntity.Position.Y);
                PolyLineEntity . PolyLines [ 0 ] . Points [ 1 ] = value ;
            }
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Gets the <see cref="PolyPolyLineEntity"/>
        /// </summary>
        internal PolyPolyLineEntity PolyLineEntity => LabelEntity as PolyPolyLineEntity;

        /// <summary>
        /// Initializes a new instance of <see cref="MonoLineShape"/> class.
        /// </summary>
        public MonoLineShape ( EntityBase labelEntity, int labelNumber )
            : base ( labelEntity, labelNumber )
        {
        }
        #endregion
    }
}
