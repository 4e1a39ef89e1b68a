/*
 * Editor shape for the magnehelic gauge, holding a property adapter and a builder over its group
 * entity for its whole life. Property changes and resizes rebuild the entity through that builder.
 * Opening for editing raises a bubbling routed event, so a handler can prompt for settings or
 * cancel. Only the base bounds handles are created, and only when ShowBoundsHandles is set. The
 * handle helpers turn a dragged point into an angle around the builder's center and back into a
 * point on the gauge.
 */
namespace LabelEditor.EquipmentVisuals
{
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.Common.Framework.Renderers;
    using PrintEngine.LabelEditor;
    using PrintEngine.UDF;
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public class MagnehelicGaugeShape : LeanBaseShape
    {
        /// <summary>
        /// This builder shares Adapter with the shape, so each build sees the entity's current
        /// properties. It is reused by the rebuild and handle-constraint code.
        /// </summary>
        private MagnehelicGaugeBuilder _magnehelicGaugeBuilder;
        public MagnehelicGaugePropertyAdapter Adapter { get; set; }
       
        public event EventHandler<PromptForMagnehelicGaugeEventArgs> PromptForMagnehelicGauge
        {
            add
            {
                base.AddHandler(PromptForMagnehelicGaugeEvent, value);
            }
            remove
            {
                base.RemoveHandler(PromptForMagnehelicGaugeEvent, value);
            }
        }

        public MagnehelicGaugeShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
            Adapter = new MagnehelicGaugePropertyAdapter(labelEntity as GroupEntity);
            _magnehelicGaugeBuilder = new MagnehelicGaugeBuilder(Adapter);
        }

        private void AddMagnehelicGaugeHandle(HandleLayer layer, MagnehelicGaugeHandleType handleType, Point anchorPoint,
            Point location, Color handleColor)
        {
            // Caution handles always draw purple whatever colour is passed in. Every handle drags
            // with a horizontal-resize cursor and a radius of 4.
            if (handleType == MagnehelicGaugeHandleType.FirstCautionStart ||
                handleType == MagnehelicGaugeHandleType.FirstCautionEnd ||
                handleType == MagnehelicGaugeHandleType.SecondCautionStart ||
                handleType == MagnehelicGaugeHandleType.SecondCautionEnd)
            {
                handleColor = Colors.Purple;
            }
            MagnehelicGaugeHandle item = new MagnehelicGaugeHandle(this, handleType)
            {
                AnchorPoint = anchorPoint,
                Location = location,
                Radius = 4.0,
                Cursor = Cursors.SizeWE,
                HandleColor = handleColor
            };
            layer.Add(item);
        }

        private Point ConstrainMagnehelicGaugeHandle(Point point, MagnehelicGaugeHandle handle)
        {
            var pivotPoint = _magnehelicGaugeBuilder.CenterPoint;
            var pointInInches = point.DotsToInches();
            // CenterPoint is relative to the shape, so it is shifted by the shape's bounds to
            // match the pointer, which is in label inches.
            pivotPoint.Offset(this.BoundsInInches.X, this.BoundsInInches.Y);
            // Y is negated because screen Y grows downward, which makes the angle
            // counterclockwise. Atan only spans -π/2 to π/2, so π is added for points left of the
            // pivot: a point straight left gives atan(0) + π = π. A point straight above divides
            // by zero, and the infinite ratio gives π/2.
            var angle = Math.Atan((pivotPoint.Y - pointInInches.Y) / (pointInInches.X - pivotPoint.X));
            if (pointInInches.X < pivotPoint.X)
            {
                angle += Math.PI;
            }
            // The angle is snapped onto the gauge by mapping it to a relative value and back to a
            // point, which is then moved back to label coordinates in dots.
            var rv = _magnehelicGaugeBuilder.GetRelativeValueFromAngle(angle);
            Point p = _magnehelicGaugeBuilder.GetPointFromRelativeValue(rv);
            p.Offset(this.BoundsInInches.X, this.BoundsInInches.Y);
            return p.InchesToDots();
        }

        public override void OnLabelEntityPropertyChanged()
        {
            this._magnehelicGaugeBuilder.Build();
        }

        protected override void CreateHandles(HandleLayer layer, Color handleColor, Color secondaryColor)
        {
            if (base.ShowBoundsHandles)
            {
                base.CreateHandles(layer, handleColor, secondaryColor);
            }
        }

        public override Point Constrain(Point point, Point previousPoint, HandleBase handle)
        {

            return base.Constrain(point, previousPoint, handle);
        }

        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);
            this.OnLabelEntityPropertyChanged();
        }

        /// <summary>
        /// Handlers of the bubbling event may set CancelCreation; a return of true means editing
        /// went ahead.
        /// </summary>
        public override bool OpenForEditing()
        {
            PromptForMagnehelicGaugeEventArgs e = new PromptForMagnehelicGaugeEventArgs(PromptForMagnehelicGaugeEvent, base.LabelEntity);
            base.RaiseEvent(e);
            return !e.CancelCreation;
        }

        public static readonly RoutedEvent PromptForMagnehelicGaugeEvent = EventManager.RegisterRoutedEvent(nameof(PromptForMagnehelicGaugeEvent), RoutingStrategy.Bubble, typeof(EventHandler<PromptForMagnehelicGaugeEventArgs>), typeof(MagnehelicGaugeShape));

    }
}
