/*
 * Builds a circle gauge for preview by wrapping the entity in an adapter. The cast throws
 * InvalidCastException for any entity that is not a GroupEntity.
 */
namespace LabelEditor.EquipmentVisuals
{
    using PrintEngine.LabelEditor;
    using PrintEngine.UDF;

    public class NewCircleGaugePreviewBuilder : IPreviewBuilder
    {
        public void BuildToPreview(EntityBase entity)
        {
            new NewCircleGaugeBuilder(new NewCircleGaugePropertyAdapter((GroupEntity)entity)).BuildEntity(true);
        }
    }
}
