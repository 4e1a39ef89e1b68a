/*
 * A drag handle that sets the stem width of a rotational arrow. HandleThePreview rebuilds an arc
 * from the shape's radius, its current stem width and its start and end degrees. It then picks one
 * end of that arc according to the included arrow head and changes the stem width by the
 * horizontal gap between that end and the pointer. Constrain stops the pointer from rising more
 * than the head width above the shape's bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class RotationalArrowStemWidthHandle : HandleBase
    {
        private readonly RotationalArrowShape _shape;


        private RotationalArrowStemWidthHandle( UIElement adornedElement ) : base(adornedElement)
        {
        }

        private RotationalArrowStemWidthHandle( UIElement adornedElement, Guid resizeTool ) : base(adornedElement,
            resizeTool)
        {
        }

        public RotationalArrowStemWidthHandle( UIElement adornedElement,
                                               Point handlePoint,
                                               Point anchorPoint,
                                               HandleType handleType,
                                               Cursor cursor,
                                               Color handleColor,
                                               Rect boundsInDots,
                                               Guid resizeTool
        )
                : this(adornedElement, resizeTool)
        {
            Location = handlePoint;
            AnchorPoint = anchorPoint;
            Cursor = cursor;
            HandleColor = handleColor;
            Radius = 4;
            HandleType = handleType;
            _shape = adornedElement as RotationalArrowShape;
        }

        public override void HandleThePreview( Point point, IShapePreview shapePreview
                , bool constrainObjectsOnLabel, Size orientedLabelSize ) {

            var shape = (RotationalArrowShapePreview) shapePreview;
            double startAngle = shape.EntityAdapter.StartDegree;
            double endAngle = shape.EntityAdapter.EndDegree;

            // Unlike Constrain, this reads _shape without a null check, so the adorned element has
            // to be a RotationalArrowShape here.
            double arrowHeadRadius = _shape.EntityAdapter.Radius;

            // The arc is in inches, centred at (radius, radius) in the entity's local box, at
            // radius minus the stem width. The indexing below needs it to have at least one point.
            IList<Point> points = PolyLineHelper.MakeArc(new Point(arrowHeadRadius, arrowHeadRadius)
                    , arrowHeadRadius - _shape.EntityAdapter.ArrowStemWidth
                    , _shape.EntityAdapter.StartDegree
                    , _shape.EntityAdapter.EndDegree
                    , 1
                    , 1);
            double stemWidth;

            // end is the horizontal gap in inches between the pointer and the chosen arc end,
            // placed in label coordinates by adding the entity's X position. For a right head, the
            // first arc point is used when the start angle is in [180,360) and the last point
            // otherwise; the left head follows its own test. The gap is subtracted when the first
            // point is used and added for the last. Example: stem 0.2, arc end 1.5 and pointer 1.4
            // give end 0.1, so the width becomes 0.1 with the first point and 0.3 with the last.
            if ( _shape.EntityAdapter.IncludeRightArrowHead ) {
                if ( startAngle >= 180 && startAngle < 360 ) {
                    var end = points[0].X + _shape.LabelEntity.Position.X - point.X.DotsToInches();
                    stemWidth = _shape.EntityAdapter.ArrowStemWidth - end;
                }
                else {
                    var end = points[points.Count - 1].X + _shape.LabelEntity.Position.X - point.X.DotsToInches();
                    stemWidth = _shape.EntityAdapter.ArrowStemWidth + end;
                }
            }
            else {
                if ( endAngle >= 0 && startAngle < 180 ) {
                    var end = points[points.Count - 1].X + _shape.LabelEntity.Position.X - point.X.DotsToInches();
                    stemWidth = _shape.EntityAdapter.ArrowStemWidth + end;
                }
                else {
                    var end = points[0].X + _shape.LabelEntity.Position.X - point.X.DotsToInches();
                    stemWidth = _shape.EntityAdapter.ArrowStemWidth - end;
                }
            }
            // The value is in inches and is applied without any clamping in this method.
            shape.SetArrowStemWidth( stemWidth );

            Location = new Point(point.X, point.Y);
        }

        public override Point Constrain( bool isShapeRotated, Point point ) {
            if ( _shape == null ) {
                return point;
            }

            // Pins the pointer to one head width above Bottom when it is dragged higher. With a
            // 0.5 in head, the handle cannot rise more than 0.5 in (converted to dots) above the
            // bottom edge.
            if ( _shape.BoundsInDots.BottomRight.Y - point.Y > _shape.EntityAdapter.ArrowHeadWidth.InchesToDots() ) {
                return new Point(point.X, _shape.BoundsInDots.Bottom - _shape.EntityAdapter.ArrowHeadWidth.InchesToDots());
            }

            return point;
        }
    }
}
