/*
 * Backs the property panel for rotational arrows. Each setter writes straight to Properties and
 * raises a change notification under the matching property name. ReloadNewValues rebuilds the
 * adapter list from the selected entities, then fills Current with one value per property through
 * GetPropertyValue. The parameterless constructor leaves _labelEntityPropertyHolder null.
 */
using System.Collections.Generic;
using System.Linq;
using PrintEngine.LabelProperties;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
	public class RotationalArrowPropertyHolder : GaugePropertyHolder<RotationalArrowProperties, RotationalArrowPropertyAdapter>
	{
		private readonly EntityPropertyHolder _labelEntityPropertyHolder;

		public RotationalArrowPropertyHolder(EntityPropertyHolder labelEntityPropertyHolder)
		{
			_labelEntityPropertyHolder = labelEntityPropertyHolder;
		}

		public RotationalArrowPropertyHolder()
		{
		}

		/// <summary>
		/// The value is nullable, and no setter validates or range-checks its input. The string
		/// passed to OnPropertyChanged must match the property name for bindings to refresh.
		/// </summary>
		public double? ArrowHeadLength
		{
			get { return Properties.ArrowHeadLength; }
			set
			{
				Properties.ArrowHeadLength = value;
				OnPropertyChanged("ArrowHeadLength");
			}
		}

		public double? ArrowHeadWidth
		{
			get { return Properties.ArrowHeadWidth; }
			set
			{
				Properties.ArrowHeadWidth = value;
				OnPropertyChanged("ArrowHeadWidth");
			}
		}

		public double? ArrowStemWidth
		{
			get { return Properties.ArrowStemWidth; }
			set
			{
				Properties.ArrowStemWidth = value;
				OnPropertyChanged("ArrowStemWidth");
			}
		}

		public bool? IsFilled
		{
			get { return Properties.IsFilled; }
			set
			{
				Properties.IsFilled = value;
				OnPropertyChanged("IsFilled");
			}
		}

		public double? LineThickness
		{
			get { return Properties.LineThickness; }
			set
			{
				Properties.LineThickness = value;
				OnPropertyChanged("LineThickness");
			}
		}

		public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
		{
			// Group entities are unpacked first. Only entities that pass
			// RotationalArrowProperties.IsAcceptableEntity become adapters, and the Current values
			// below are gathered from that list.
			var entities = UnpackEntitiesFromGroupEntity(labelEntities);
			Adapters =
				entities.Where(RotationalArrowProperties.IsAcceptableEntity)
					.Select(lamEntity => new RotationalArrowPropertyAdapter(lamEntity as GroupEntity))
					.ToList();

			Current.ArrowHeadLength = GetPropertyValue(e => e.ArrowHeadLength);
			Current.ArrowHeadWidth = GetPropertyValue(e => e.ArrowHeadWidth);
			Current.ArrowStemWidth = GetPropertyValue(e => e.ArrowStemWidth);
			Current.IsFilled = GetPropertyValue(e => e.IsFilled);
			Current.IncludeLeftArrowHead = GetPropertyValue(e => e.IncludeLeftArrowHead);
			Current.IncludeRightArrowHead = GetPropertyValue(e => e.IncludeRightArrowHead);
			Current.StartDegree = GetPropertyValue(e => e.StartDegree);
			Current.EndDegree = GetPropertyValue(e => e.EndDegree);
			Current.IsFilled = GetPropertyValue(e => e.IsFilled);
			Current.LineThickness = GetPropertyValue(e => e.LineThickness);
		}
	}
}
