/*
 * Exposes the arrow settings of the selected angle-arrow entities as nullable properties for a
 * property panel. Each setter writes straight to the Properties object and raises a change
 * notification. That notification's string must match the property name for bindings to update.
 * ReloadNewValues rebuilds the adapter list from a new selection and refreshes the Current values
 * from it; it does not go through these setters.
 */
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class AngleArrowPropertyHolder : GaugePropertyHolder<AngleArrowProperties, AngleArrowPropertyAdapter>
    {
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

        public double? CornerRadius
        {
            get { return Properties.CornerRadius; }
            set
            {
                Properties.CornerRadius = value;
                OnPropertyChanged("CornerRadius");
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
            // The selection goes through UnpackEntitiesFromGroupEntity first. Only entities that
            // AngleArrowProperties.IsAcceptableEntity accepts get an adapter, and each adapter is
            // built over the entity cast to GroupEntity.
            List<EntityBase> entities = UnpackEntitiesFromGroupEntity(labelEntities);
            this.Adapters =
                (from lamEntity in entities.Where(AngleArrowProperties.IsAcceptableEntity)
                 select new AngleArrowPropertyAdapter(lamEntity as GroupEntity)).ToList();

            // Adapters is assigned before any GetPropertyValue call, so every value is read only
            // once the new adapter list is in place. Current also receives IncludeArrowHead,
            // UseRoundedCorner and the straight, left-sided and right-sided arrow flags, none of
            // which has a property on this holder.
            Current.ArrowHeadLength  = GetPropertyValue(e => e.ArrowHeadLength);
            Current.ArrowHeadWidth   = GetPropertyValue(e => e.ArrowHeadWidth);
            Current.ArrowStemWidth   = GetPropertyValue(e => e.ArrowStemWidth);
            Current.CornerRadius     = GetPropertyValue(e => e.CornerRadius);
            Current.IsFilled         = GetPropertyValue(e => e.IsFilled);
            Current.IncludeArrowHead = GetPropertyValue(e => e.IncludeArrowHead);
            Current.UseRoundedCorner = GetPropertyValue(e => e.UseRoundedCorner);
            Current.IsStraightArrow  = GetPropertyValue(e => e.IsStraightArrow);
            Current.IsLeftSidedArrow = GetPropertyValue(e => e.IsLeftSidedArrow);
            Current.IsRightSidedArrow = GetPropertyValue(e => e.IsRightSidedArrow);
            Current.IsFilled         = GetPropertyValue(e => e.IsFilled);
            Current.LineThickness    = GetPropertyValue(e => e.LineThickness);
        }
    }
}
