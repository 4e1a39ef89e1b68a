using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	/// <summary>
	/// Prepares a rotating-arrow entity for a preview image.
	/// </summary>
	public class RotationArrowPreviewBuilder : IPreviewBuilder
	{
		public void BuildToPreview(EntityBase entity)
		{
			var adapter = new RotationalArrowPropertyAdapter((GroupEntity)entity);
			// Only an exact LightGray background is swapped to white; other colors stay.
			if (adapter.BackColor == System.Windows.Media.Colors.LightGray)
			{
				adapter.BackColor = System.Windows.Media.Colors.White;
			}
			// Builds without normalising, as for printing (with the bleed past a cut line).
			RotationalArrowBuilder.BuildEntityWithoutNormalization(adapter, true);
		}
	}
}
