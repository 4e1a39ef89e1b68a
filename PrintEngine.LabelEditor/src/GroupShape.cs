/*
 * Treats a group of label entities as one editable shape. Drawing goes through the renderer
 * registered for the group's type id; if that renderer is the group renderer and it throws, a
 * dashed outline of each child is drawn instead. Moving and resizing act on the child entities,
 * which are wrapped in shapes from ShapeFactory when needed. ResizeShape stores the group's
 * position in a field, and the next MoveShape uses it as the old position in the undo record and
 * then clears it, so a resize followed by a move is recorded from where the group was before the
 * resize.
 */
using System ;
using System . Collections . Generic ;
using System . ComponentModel ;
using System . Linq ;
using System . Windows ;
using System . Windows . Input ;
using System . Windows . Media ;
using PrintEngine . Common . Framework . Extensions ;
using PrintEngine.Renderers;

namespace PrintEngine . LabelEditor
{
    public class GroupShape : ShapeBase
    {
        /// <summary>
        /// Group position saved by ResizeShape, in the same units as entity positions; null unless
        /// a resize has happened since the last MoveShape.
        /// </summary>
        private Point? _positionBeforeResize ;

        /// <summary>
        /// Initializes a new instance of <see cref="GroupShape"/> class.
        /// </summary>
        public GroupShape ( UDF . EntityBase labelEntity, int labelNumber )
            : base ( labelEntity, labelNumber )
        {
        }

        /// <inheritdoc />
        public override Rect BoundsInInches
        {
            get
            {
                var groupEntity = LabelEntity as UDF.GroupEntity ;
                if ( groupEntity != null )
                {
                    foreach ( UDF.EntityBase childEntity in groupEntity.EntityList )
                    {
                        IShape childShape = ShapeFactory.GetShape ( childEntity.ShapeTypeId, childEntity ) ;
                        if ( childShape != null )
                        {
                            Rect childrect = childShape.BoundsInDots ;
                        }
                    }
                }

                return base.BoundsInInches ;
            }
        }

        /// <inheritdoc />
        public override void Draw ( Common . Framework . Renderers . SyranexDrawingContext drawingContext )
        {
            // The base drawing comes first and the selection outline last, so the outline is
            // painted over the rendered group content.
            base . Draw ( drawingContext ) ;
            PrintEngine . Renderers . IRenderer renderer = Renderers . RendererFactory . GetRenderer ( LabelEntity . TypeId ) ;

            // The cut, outline, text-geometry and fill flags are read from the static ShapeBase
            // settings on each draw, so every group follows the current editor-wide options.
            var renderOverride = new PrintEngine . Renderers . RenderOverride
                                {
                                    DrawTransparentBackground = true,
                                    bDrawGroupEntityCutElements = ShapeBase . bDrawGroupEntityCutElements,
                                    HideCutOutline = ShapeBase . HideShapeCutOutline,
                                    bDrawTextAsGeometry = ShapeBase . bDrawTextAsGeometry,
                                    PreventGroupedEntitiesToBeCutAndFill = ShapeBase . PreventGroupedEntitiesToBeCutAndFill
                                } ;
            try
            {
                // Only a failure of the group renderer is handled below; an exception from any
                // other renderer is rethrown with its original stack trace.
                renderer . Render ( drawingContext, LabelEntity, renderOverride : renderOverride ) ;
            }
            catch ( Exception ex )
            {
                // If the group renderer fails, log it and draw dashed outlines of the children instead.
                if ( renderer is PrintEngine . Renderers . GroupEntityRenderer )
                {
                    // The error is logged before the fallback, so the failure is recorded even
                    // though the canvas still shows something.
                    PrintEngine . Logging . ProxyLogger . Instance . Error ( ex ) ;
                    var groupEntity = ( LabelEntity as UDF . GroupEntity ) ;
                    foreach ( UDF . EntityBase childEntity in groupEntity . EntityList )
                    {
                        IShape childShape = ShapeFactory . GetShape ( childEntity.ShapeTypeId, childEntity ) ;
                        Size o = childShape . BoundsInInches . Size ;
                        // The child shape's size in inches is written back into the entity's Width
                        // and Height, so this fallback changes entity data as well as drawing.
                        childEntity . Width = o . Width ;
                        childEntity . Height = o . Height ;
                        // Rotation pivot is the center of the child's bounds in dots; e.g. bounds
                        // at (100, 50) sized 40 by 20 give a pivot of (120, 60).
                        Point childCenter = new System.Windows.Point ( ( childShape . BoundsInDots . Left + childShape . BoundsInDots . Width / 2 ),
                                                                      ( childShape . BoundsInDots . Top + childShape . BoundsInDots . Height / 2 ) ) ;
                        // A TopLeft rotation anchor moves the pivot to the bounds' top-left
                        // corner, matching how that child is rotated.
                        if ( childEntity . RotationAnchor == UDF . PositionPoint . TopLeft )
                        {
                            childCenter = childShape . BoundsInDots . TopLeft ;
                        }

                        // Each child's transform is pushed and then popped, so its rotation
                        // applies only to its own rectangle.
                        drawingContext . PushTransform ( new RotateTransform ( childEntity . Rotation, childCenter.X, childCenter.Y ) ) ;
                        drawingContext . DrawRectangle ( Brushes . Transparent,
                                                       new Pen ( Brushes . Red, 1 ) { DashStyle = DashStyles . Dash },
                                                       childShape . BoundsInDots ) ;
                        drawingContext . Pop ( ) ;
                    }
                }
                else
                {
                    throw ;
                }
            }

            DrawSelectionOutline ( drawingContext ) ;
        }

        public override void MoveShape ( Point startPosition, bool preserveIsTemplate )
        {
            // A locked group ignores the move, and no moved event is raised.
            if ( IsLocked ) return ;

            // Get the starting position of the group's Entity
            Point previousPosition = LabelEntity . Position ;

            // startPosition arrives in dots while entity positions are in inches, so it is
            // converted before the offset is taken.
            Point startPositionInInch = startPosition.DotsToInches ( ) ;
            foreach ( UDF . EntityBase childEntity in ( LabelEntity as UDF . GroupEntity ) . EntityList )
            {
                IShape childShape = ShapeFactory . GetShape ( childEntity.ShapeTypeId, childEntity ) ;
                // Each child moves by the same offset as the group; e.g. group at (1, 1), target
                // (1.5, 2), child at (2, 3) gives (2.5, 4), which is converted back to dots for
                // the child's MoveShape.
                childShape . MoveShape ( new Point ( childEntity.Position.X + ( startPositionInInch.X - previousPosition.X ),
                                                    childEntity.Position.Y + ( startPositionInInch.Y - previousPosition.Y ) ).InchesToDots ( ),
                                        false );
            }
            var movedArgs = new List<CommandHistory.MovedEntity> ( ) ;
            // After a resize, the undo record starts from the position saved before that resize,
            // and the saved value is cleared so later moves use the current position.
            if ( _positionBeforeResize . HasValue )
            {
                movedArgs . Add ( new CommandHistory.MovedEntity ( LabelEntity, _positionBeforeResize . Value, startPositionInInch ) ) ;
                _positionBeforeResize = null ;
            }
            else
            {
                movedArgs . Add ( new CommandHistory.MovedEntity ( LabelEntity, previousPosition, startPositionInInch ) ) ;
            }

            // The event carries the group entity with its old and new positions in inches, for
            // listeners such as the command history.
            var e = new SelectionMovedEventArgs ( ShapeBase . ShapeMovedEvent, this, movedArgs ) ;
            RaiseEvent ( e ) ;

            // Children are always moved with preserveIsTemplate false, but the group updates the
            // last printable label number only when asked to.
            if ( !preserveIsTemplate )
            {
                UpdateLastPrintableLabelNbr ( ) ;
            }
        }

        /// <inheritdoc />
        public override void ResizeShape ( double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview )
        {
            var groupEntity = LabelEntity as UDF . GroupEntity ;
            _positionBeforeResize = groupEntity . Position ;
            foreach ( UDF . EntityBase entity in groupEntity . EntityList )
            {
                entity . Resize ( horizontalFactor, verticalFactor ) ;
                // Each child's position is scaled relative to anchorPoint; e.g. anchor (1, 1),
                // child at (2, 3), factors 2 and 0.5 give (1 + 2, 1 + 1) = (3, 2).
                var x = ( entity.Position.X - anchorPoint.X ) * horizontalFactor ;
                var y = ( entity.Position.Y - anchorPoint.Y ) * verticalFactor ;
                entity . Position = new Point ( anchorPoint.X + x, anchorPoint.Y + y ) ;
            }

            // Apply the same resize to related group entities
            foreach ( UDF . GroupEntity entity in BuildUDF . ObjectCopiesHelper . GetRelatedEntities ( groupEntity ) . OfType < UDF . GroupEntity > ( ) )
            {
                // Related group entities get the same factors around the same anchor, so they stay
                // in step with this group.
                foreach ( UDF . EntityBase e in entity . EntityList )
                {
                    e . Resize ( horizontalFactor, verticalFactor ) ;
                    var x = ( e.Position.X - anchorPoint.X ) * horizontalFactor ;
                    var y = ( e.Position.Y - anchorPoint.Y ) * verticalFactor ;
                    e . Position = new Point ( anchorPoint.X + x, anchorPoint.Y + y ) ;
                }
            }
        }

        /// <inheritdoc />
        public override bool CanDataBind => false ;

        /// <inheritdoc />
        [ DefaultValue ( UDF . ResizeHandleType . All ) ]
        public override UDF . ResizeHandleType ResizePattern
        {
            // An unrotated group offers every resize handle; a rotated one switches to rotated
            // resizing.
            get => Rotation == 0 ? UDF . ResizeHandleType . All : UDF . ResizeHandleType . RotatedResize ;
            // The pattern depends only on rotation, so assigning it is rejected with an exception.
            set => throw new InvalidOperationException ( "Can't set ResizePattern property on Group!" ) ;
        }
    }
}
