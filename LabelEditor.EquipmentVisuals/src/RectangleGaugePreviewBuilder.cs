/*
 * Builds preview content for a rectangle gauge by wrapping the GroupEntity in an adapter and
 * running the builder without normalization.
 */
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class RectangleGaugePreviewBuilder : IPreviewBuilder
    {
        public void BuildToPreview(EntityBase entity)
        {

            var gaugeAdapter = new RectangleGaugePropertyAdapter((GroupEntity)entity);
            RectangleGaugeBuilder.BuildEntityWithoutNormalization(gaugeAdapter);
        }
    }
}
