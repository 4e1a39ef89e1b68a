/*
 * Prepares an angle arrow group entity for preview: a light gray background becomes white, then
 * the arrow geometry is built without normalization.
 */
using PrintEngine.UDF;
using System.Windows.Media;
using PrintEngine.LabelEditor;

namespace LabelEditor.EquipmentVisuals
{
    public class AngleArrowPreviewBuilder : IPreviewBuilder
    {
        public void BuildToPreview(EntityBase entity)
        {
            AngleArrowPropertyAdapter adapter = new AngleArrowPropertyAdapter((GroupEntity)entity);

            if (adapter.BackColor == Colors.LightGray)
            {
                adapter.BackColor = Colors.White;
            }

            AngleArrowBuilder.BuildEntityWithoutNormalization(adapter, true);
        }
    }
}
