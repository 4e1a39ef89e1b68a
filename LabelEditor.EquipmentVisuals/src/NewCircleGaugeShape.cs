/*
 * Hosts a new circle gauge on the label. The constructor wraps the entity in an adapter and hands
 * that adapter to one builder, and every resize or property change path ends in a rebuild through
 * that builder. Editing is handed off by raising a bubbling routed event whose handlers may cancel
 * it.
 */
namespace LabelEditor.EquipmentVisuals
{
    using System;
    using System.Linq;
    using System.Windows;

    using PrintEngine.LabelEditor;
    using PrintEngine.UDF;

    public class NewCircleGaugeShape : LeanBaseShape
    {
        /// <summary>
        /// Bubble routing sends the event from the shape up through its ancestors, so a handler on
        /// a containing element can answer it.
        /// </summary>
        public static readonly RoutedEvent PromptForCircleGaugeEvent = EventManager.RegisterRoutedEvent(
            "PromptForCircleGaugeEvent", RoutingStrategy.Bubble,
            typeof(EventHandler<PromptForCircleGaugeEventArgs>), typeof(NewCircleGaugeShape));

        private readonly NewCircleGaugeBuilder _circleGaugeBuilder;

        public NewCircleGaugeShape(EntityBase labelEntity, int labelNumber) : base(labelEntity, labelNumber)
        {
            CircleGaugeAdapter = new NewCircleGaugePropertyAdapter(labelEntity as GroupEntity);
            _circleGaugeBuilder = new NewCircleGaugeBuilder(CircleGaugeAdapter);
            ShowSideBorderHandles = false;
        }

        public event EventHandler<PromptForCircleGaugeEventArgs> PromptForCircleGauge
        {
            add { AddHandler(PromptForCircleGaugeEvent, value); }
            remove { RemoveHandler(PromptForCircleGaugeEvent, value); }
        }

        private NewCircleGaugePropertyAdapter CircleGaugeAdapter { get; set; }

        /// <summary>
        /// First throws if the group has no children, and the cast throws if the first child is not
        /// a PolyPolyLineEntity.
        /// </summary>
        private PolyPolyLineEntity CircleGaugePolyLine =>
            (PolyPolyLineEntity)((GroupEntity)CircleGaugeAdapter.LabelEntity).EntityList.First();

        /// <summary>
        /// Width and height share the builder's minimum diameter, so the same floor applies in both
        /// directions.
        /// </summary>
        protected override double GetMinWidth()
        {
            return _circleGaugeBuilder.MinAllowedDiameter;
        }

        protected override double GetMinHeight()
        {
            return _circleGaugeBuilder.MinAllowedDiameter;
        }

        public override bool OpenForEditing()
        {
            var eventArgs = new PromptForCircleGaugeEventArgs(PromptForCircleGaugeEvent, LabelEntity);

            RaiseEvent(eventArgs);

            // Handlers report cancellation through CancelCreation on the same args object, which
            // is read after RaiseEvent returns.
            return !eventArgs.CancelCreation;
        }

        public override void ResizeShape(
            double horizontalFactor,
            double verticalFactor,
            Point anchorPoint,
            IShapePreview shapePreview)
        {
            // The base resize runs first, so the rebuild works from the new size.
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);

            OnLabelEntityPropertyChanged();
        }

        public void ResizeShapeCenter(double centerRadius)
        {
            // The radius is written only when the entity supports dynamic properties; the rebuild
            // below runs either way.
            if (LabelEntity is EntityWithDynamicProperties gaugeFactory)
            {
                gaugeFactory.SetProperty(
                    NewCircleGaugePropertyAdapter.PkCenterRadius, centerRadius);
            }

            OnLabelEntityPropertyChanged();
        }

        public override void OnLabelEntityPropertyChanged()
        {
            _circleGaugeBuilder.BuildEntity(BuildForPrinting);
        }
    }
}
