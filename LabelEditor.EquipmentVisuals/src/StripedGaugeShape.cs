/*
 * Editor shape for a striped gauge. It wraps its entity in a StripedGaugePropertyAdapter once, at
 * construction. Whenever the entity's properties change, it rebuilds the gauge through
 * StripedGaugeBuilder, and it leaves all drawing to the base rectangle gauge shape.
 */
using LabelEditor.EquipmentVisuals;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor.Extensions;
using PrintEngine.LabelEditor.Shapes;
using PrintEngine.UDF;
using System.Windows;

namespace LabelEditor.EquipmentVisuals
{
    public class StripedGaugeShape : BaseRectangleGaugeShape
    {
        private StripedGaugePropertyAdapter LabelEntity
        {
            get;
            set;
        }

        public StripedGaugeShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // The adapter is created once and reused, so later rebuilds work on the same entity
            // the base class received.
            LabelEntity = new StripedGaugePropertyAdapter(labelEntity as GroupEntity);
        }

        public override void OnLabelEntityPropertyChanged()
        {
            // The gauge's contents are rebuilt in full from the adapter's current values on every
            // property change, rather than patched.
            StripedGaugeBuilder.BuildEntity(LabelEntity);
        }

        /// <summary>
        /// Draws this shape with the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            base.Draw(drawingContext);
        }

    }
}
