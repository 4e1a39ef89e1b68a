/*
 * A drag handle that sets the width of a rotational arrow's head. HandleThePreview measures the
 * pointer's horizontal distance from the left or right edge of the preview bounds and stores it in
 * inches. The edge depends on the included arrow head and its angle. Constrain keeps the pointer
 * at least the stem width away from the edge that belongs to the included head.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class RotationalArrowHeadWidthHandle : HandleBase
    {
        private readonly RotationalArrowShape _shape;


        private RotationalArrowHeadWidthHandle( UIElement adornedElement ) : base(adornedElement)
        {
        }

        private RotationalArrowHeadWidthHandle( UIElement adornedElement, Guid resizeTool ) : base(adornedElement, resizeTool)
        {
        }

        public RotationalArrowHeadWidthHandle( UIElement adornedElement,
                                               Point handlePoint,
                                               Point anchorPoint,
                                               HandleType handleType,
                                               Cursor cursor,
                                               Color handleColor,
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

            // Does nothing when the adorned element is not a RotationalArrowShape. The head side
            // is read from that shape, while the angles and bounds come from the preview.
            if ( _shape == null ) {
                return;
            }

            var shape = (RotationalArrowShapePreview) shapePreview;
            double startAngle = shape.EntityAdapter.StartDegree;
            double endAngle = shape.EntityAdapter.EndDegree;

            double angleOffset = 0;

            double value;

            // A right head with an end angle in [0,180), or a left head with a start angle there,
            // measures leftward from Right; otherwise the width is measured rightward from Left.
            // Example: Right 300 and pointer X 260 give 40 dots.
            if ( _shape.EntityAdapter.IncludeRightArrowHead ) {
                if ( endAngle >= angleOffset && endAngle < angleOffset + 180 ) {
                    value = shape.Bounds.Right - point.X;
                }
                else {
                    value = point.X - shape.Bounds.Left;
                }
            }
            else {
                if ( startAngle >= angleOffset && startAngle < angleOffset + 180 ) {
                    value = shape.Bounds.Right - point.X;
                }
                else {
                    value = point.X - shape.Bounds.Left;
                }
            }

            // Stored in inches, the unit the adapter holds.
            shape.SetArrowHeadWidth( value.DotsToInches() );

            Location = new Point(point.X, point.Y);
        }

        public override Point Constrain( bool isShapeRotated, Point point ) {
            if ( _shape == null ) {
                return point;
            }

            // Measured in dots, from Right for a right head and from Left otherwise, regardless of
            // the angles used in HandleThePreview.
            var width = _shape.EntityAdapter.IncludeRightArrowHead
                    ? _shape.BoundsInDots.Right - point.X
                    : point.X - _shape.BoundsInDots.Left;


            // A pointer closer to that edge than the stem width in dots is moved to exactly that
            // distance from the edge, and its Y is kept.
            if ( width < _shape.EntityAdapter.ArrowStemWidth.InchesToDots() ) {
                
                if (! _shape.EntityAdapter.IncludeRightArrowHead ) {
                    return new Point(_shape.BoundsInDots.Left + _shape.EntityAdapter.ArrowStemWidth.InchesToDots(), point.Y);
                }
                return new Point(_shape.BoundsInDots.Right - _shape.EntityAdapter.ArrowStemWidth.InchesToDots(), point.Y);
            }


            return point;
        }
    }
}
