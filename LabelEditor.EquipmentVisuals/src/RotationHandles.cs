/*
 * Drag handles that turn pointer movement into rotational arrow angles and gauge rotation. The two
 * arrow handles measure the pointer's offset from AnchorPoint and convert it to a whole-degree
 * angle, measured clockwise from straight up on screen, where Y grows downward. Each handle writes
 * that angle to the start or end degree, depending on its flag. The change-degree handle also
 * enlarges the entity by a fraction of the offset. The base rotation handle sets the gauge
 * rotation from the atan2 of the offset and moves the handle to the pointer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.PropertiesUIs;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.RD.ValueAccessors;

namespace LabelEditor.EquipmentVisuals
{
    /// <summary>
    /// Created with a resize tool id; its IsHandleStartDegree flag selects whether a drag sets the
    /// start or the end degree.
    /// </summary>
    public class RotationalArrowCurveHandle : HandleBase
    {
        private bool _isStartDegree;
        private enum Quadrants { Quadrant1, Quadrant2, Quadrant3, Quadrant4 }

        public ArcHandleType Type { get; set; }

        internal bool IsHandleStartDegree
        {
            get { return _isStartDegree; }
            set { _isStartDegree = value; }
        }

        public RotationalArrowCurveHandle(UIElement adornedElement, Guid resizeTool) : base(adornedElement, resizeTool) {}

        /// <summary>
        /// The last two parameters are not read; the angle comes only from the pointer's offset to
        /// AnchorPoint.
        /// </summary>
        public override void HandleThePreview(Point point, IShapePreview shapePreview, bool constrainObjectsOnLabel, Size orientedLabelSize)
        {
            var prop = new RotationalArrowPropertyAdapter(shapePreview.LabelEntity as GroupEntity);

            var pointDeltaVector = new Point(point.X - AnchorPoint.X, point.Y - AnchorPoint.Y);
            var pointDeltaVectorLength =
                Math.Sqrt((Math.Abs(pointDeltaVector.X) * Math.Abs(pointDeltaVector.X)) + (Math.Abs(pointDeltaVector.Y) * Math.Abs(pointDeltaVector.Y)));

            // Acos of |dx|/length gives the angle from the horizontal axis, between 0 and 90,
            // rounded to a whole degree.
            var angle = Math.Round(Math.Acos(Math.Abs(pointDeltaVector.X) / pointDeltaVectorLength) * 180 / Math.PI);

            // Maps the 0 to 90 value to a clockwise angle from up. Examples: offset (1,-1) gives
            // 45, (1,1) gives 135, (-1,1) gives 225 and (-1,-1) gives 315.
            switch (GetQuadrant(pointDeltaVector))
            {
                case Quadrants.Quadrant1:
                    angle = 90 - angle;
                    break;
                case Quadrants.Quadrant2:
                    angle += 270;
                    break;
                case Quadrants.Quadrant3:
                    angle = 270 - angle;
                    break;
                case Quadrants.Quadrant4:
                    angle += 90;
                    break;
            }

            if (_isStartDegree)
            {
                prop.StartDegree = angle;
            }
            else
            {
                prop.EndDegree = angle;
            }
        }

        private static Quadrants GetQuadrant(Point pointOnAPlane)
        {
            if (pointOnAPlane.X > 0 && pointOnAPlane.Y < 0)
            {
                return Quadrants.Quadrant1;
            }
            if (pointOnAPlane.X < 0 && pointOnAPlane.Y < 0)
            {
                return Quadrants.Quadrant2;
            }
            if (pointOnAPlane.X < 0 && pointOnAPlane.Y > 0)
            {
                return Quadrants.Quadrant3;
            }
            if (pointOnAPlane.X > 0 && pointOnAPlane.Y > 0)
            {
                return Quadrants.Quadrant4;
            }

            // Offsets lying on either axis fall through to the first quadrant's formula.
            return Quadrants.Quadrant1;
        }
    }

    /// <summary>
    /// Used in the 'new rotational arrow' label object, for changing degrees of the arrow by setting start and end angles.
    /// </summary>
    public class RotationalArrowChangeDegreeHandle : HandleBase
    {
        /// <summary>
        /// Fixed at construction; true makes drags write StartDegree, false EndDegree.
        /// </summary>
        private readonly bool _isStartDegree;

        private RotationalArrowChangeDegreeHandle(UIElement adornedElement) : base(adornedElement) { }

        public RotationalArrowChangeDegreeHandle(UIElement adornedElement, Point handlePoint, Point anchorPoint,
            HandleType handleType, Cursor cursor, Color handleColor, bool isStartDegree) : this(adornedElement)
        {
            Location = handlePoint;
            AnchorPoint = anchorPoint;
            HandleColor = handleColor;
            // Handle radius, fixed for every instance of this handle.
            Radius = 4.0;
            HandleType = handleType;
            Cursor = cursor;
            _isStartDegree = isStartDegree;
        }

        private enum Quadrants { Quadrant1, Quadrant2, Quadrant3, Quadrant4 }

        /// <summary>
        /// Updates the start/end degree based on where the user moves their mouse
        /// </summary>
        /// <param name="point">The position passed in from the editor canvas (in DPI)</param>
        /// <param name="shapePreview">The shape's transparent representation</param>
        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            // The entity is read through the preview, so the degree and size edits go to the
            // preview's entity.
            var prop = new RotationalArrowPropertyAdapter(shapePreview.LabelEntity as GroupEntity);

            var pointDeltaVector = new Point(point.X - AnchorPoint.X, point.Y - AnchorPoint.Y);
            var pointDeltaVectorLength = Math.Sqrt((Math.Abs(pointDeltaVector.X) * Math.Abs(pointDeltaVector.X)) + (Math.Abs(pointDeltaVector.Y) * Math.Abs(pointDeltaVector.Y)));

            // Same angle mapping as RotationalArrowCurveHandle: whole degrees, clockwise from
            // straight up.
            var angle = Math.Round(Math.Acos(Math.Abs(pointDeltaVector.X) / pointDeltaVectorLength) * 180 / Math.PI);

            switch (GetQuadrant(pointDeltaVector))
            {
                case Quadrants.Quadrant1:
                    angle = 90 - angle;
                    break;
                case Quadrants.Quadrant2:
                    angle += 270;
                    break;
                case Quadrants.Quadrant3:
                    angle = 270 - angle;
                    break;
                case Quadrants.Quadrant4:
                    angle += 90;
                    break;
            }

            if (_isStartDegree)
            {
                prop.StartDegree = angle;
            }
            else
            {
                prop.EndDegree = angle;
            }
            
            // The size grows by 1/32 of the offset, converted from dots to inches. Example: an
            // offset of (64,-32) dots adds 2 dots to the width and removes 1 dot from the height.
            prop.Height = prop.Height + (pointDeltaVector.Y / 32.0).DotsToInches();
            prop.Width = prop.Width + (pointDeltaVector.X / 32.0).DotsToInches();
        }

        private static Quadrants GetQuadrant(Point pointOnAPlane)
        {
            if (pointOnAPlane.X > 0 && pointOnAPlane.Y < 0)
            {
                return Quadrants.Quadrant1;
            }
            if (pointOnAPlane.X < 0 && pointOnAPlane.Y < 0)
            {
                return Quadrants.Quadrant2;
            }
            if (pointOnAPlane.X < 0 && pointOnAPlane.Y > 0)
            {
                return Quadrants.Quadrant3;
            }
            if (pointOnAPlane.X > 0 && pointOnAPlane.Y > 0)
            {
                return Quadrants.Quadrant4;
            }

            return Quadrants.Quadrant1;
        }
    }

    /// <summary>
    /// Rotates a rectangle gauge by dragging; Constrain is overridden so the pointer position is
    /// passed through unchanged.
    /// </summary>
    public class BaseRotationHandle : HandleBase
    {
        public BaseRotationHandle(UIElement adornedElement) : base(adornedElement) {}

        public override void HandleThePreview(Point point, IShapePreview shapePreview)
        {
            var gaugePropertyAdapter = new BaseRectangleGaugePropertyAdapter(shapePreview.LabelEntity as GroupEntity);

            // Atan2 of the offset gives degrees in the range -180 to 180, measured from the
            // positive X axis toward positive Y. Example: an offset of (0,10) gives 90.
            var rotationAngle = Math.Atan2(point.Y - AnchorPoint.Y, point.X - AnchorPoint.X) * (180 / Math.PI);
            gaugePropertyAdapter.Rotation = rotationAngle;
            // The handle follows the pointer, so the next drag step measures from AnchorPoint to
            // the new position.
            Location = new Point(point.X, point.Y);
        }
        
        public override Point Constrain(bool isShapeRotated, Point point)
        {
            return point;
        }
    }
}
