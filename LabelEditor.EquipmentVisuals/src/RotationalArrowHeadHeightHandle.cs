/*
 * A drag handle that sets the height of a rotational arrow's head. HandleThePreview measures the
 * pointer's vertical distance from the top or bottom of the preview bounds and stores that
 * distance in inches as the head height. Which edge it measures from depends on which arrow head
 * is drawn and where its angle lies. Constrain stops the pointer from coming too close to the
 * bottom of the shape.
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
    public class RotationalArrowHeadHeightHandle : HandleBase
    {
        private readonly RotationalArrowShape _shape;


        private RotationalArrowHeadHeightHandle( UIElement adornedElement ) : base(adornedElement)
        {
        }

        private RotationalArrowHeadHeightHandle( UIElement adornedElement, Guid resizeTool ) : base(adornedElement,
            resizeTool)
        {

        }

        public RotationalArrowHeadHeightHandle( UIElement adornedElement,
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
            // Null when the adorned element is not a RotationalArrowShape; Constrain then passes
            // points through unchanged.
            _shape = adornedElement as RotationalArrowShape;
        }

        public override void HandleThePreview( Point point, IShapePreview shapePreview
                , bool constrainObjectsOnLabel, Size orientedLabelSize ) {

            var shape = (RotationalArrowShapePreview) shapePreview;
            double startAngle = shape.EntityAdapter.StartDegree;
            double endAngle = shape.EntityAdapter.EndDegree;

            double angleOffset = 0;

            double value = 0;

            // The right head follows the end angle and the left head the start angle. For the
            // right head, an angle in [0,180) measures down from Top, otherwise up from Bottom;
            // the left head is the reverse. Example: right head, end angle 90, Top 100 and pointer
            // Y 160 give 60 dots.
            if ( shape.EntityAdapter.IncludeRightArrowHead ) {
                if ( endAngle >= angleOffset && endAngle < angleOffset + 180 ) {
                    value = point.Y - shape.Bounds.Top;
                }
                else {
                    value = shape.Bounds.Bottom - point.Y;
                }
            }
            else {
                if ( startAngle >= angleOffset && startAngle < angleOffset + 180 ) {
                    value = shape.Bounds.Bottom - point.Y;
                }
                else {
                    value = point.Y - shape.Bounds.Top;
                }
            }

            // Converted from dots, the unit of the bounds, to inches, the unit the adapter holds.
            shape.SetArrowHeadHeight( value.DotsToInches() );

            Location = new Point(point.X,  point.Y);
        }

        public override Point Constrain( bool isShapeRotated, Point point ) {
            if ( _shape == null ) {
                return point;
            }


            // This is half of how far the head extends past the stem. With a 0.4 in head and a 0.2
            // in stem it is 0.1, so the pointer may come no closer than 0.3 in (converted to dots)
            // to Bottom and is pinned to that line if it does.
            var middleOfArrowHead = (_shape.EntityAdapter.ArrowHeadWidth-_shape.EntityAdapter.ArrowStemWidth) / 2;
            if ( point.Y > _shape.BoundsInDots.Bottom - (_shape.EntityAdapter.ArrowStemWidth+ middleOfArrowHead).InchesToDots() ) {
                return new Point(point.X, _shape.BoundsInDots.Bottom - (_shape.EntityAdapter.ArrowStemWidth + middleOfArrowHead).InchesToDots());
            }

   
            return point;
        }
    }
}
