/*
 * Builds a magnehelic gauge preview for an entity cast to GroupEntity, with BuildForPrinting set
 * and no normalization.
 */
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class MagnehelicGaugePreviewBuilder : IPreviewBuilder
    {
        public void BuildToPreview(EntityBase entity)
        {
            var builder = new MagnehelicGaugeBuilder(new MagnehelicGaugePropertyAdapter((GroupEntity)entity));
            builder.BuildForPrinting = true;

            builder.BuildWithoutNormalization();
        }
    }
}
