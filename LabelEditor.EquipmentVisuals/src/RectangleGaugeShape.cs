/*
 * Wraps the gauge's group entity in a rectangle gauge adapter once at construction, then rebuilds
 * the entity through RectangleGaugeBuilder each time a property change is reported.
 */
using System.Windows;
using PrintEngine.LabelEditor;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	public class RectangleGaugeShape : BaseRectangleGaugeShape
	{
		private RectangleGaugePropertyAdapter LabelEntity { get; set; }

		public RectangleGaugeShape(EntityBase labelEntity, int labelNumber)
			: base(labelEntity, labelNumber)
		{
			LabelEntity = new RectangleGaugePropertyAdapter(labelEntity as GroupEntity);
		}

		public override void OnLabelEntityPropertyChanged()
		{
			RectangleGaugeBuilder.BuildEntity(LabelEntity);
		}
	}
}
