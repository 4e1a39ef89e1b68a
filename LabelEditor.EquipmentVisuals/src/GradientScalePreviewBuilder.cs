/*
 * Builds a gradient scale preview for an entity cast to GroupEntity, normalizing the in-range
 * indicator and not building for printing.
 */
using System.Windows;

using PrintEngine.UDF;
using PrintEngine.LabelEditor;

namespace LabelEditor.EquipmentVisuals
{
    public class GradientScalePreviewBuilder : IPreviewBuilder
    {
        public void BuildToPreview(EntityBase entity)
        {
            var builder = new GradientScaleBuilder(new GradientScalePropertyAdapter((GroupEntity)entity));

            builder.Build(normalizeInRangeIndicator: true, buildForPrinting: false);
        }
    }
}
