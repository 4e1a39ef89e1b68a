/*
 * Exposes striped gauge settings for a selection of entities. ReloadNewValues unpacks group
 * entities, keeps only those that StripedGaugeProperties accepts, and wraps each one in a
 * StripedGaugePropertyAdapter. It then fills in the values the selection shares. Angle and
 * StripeWidth raise change notifications through their setters, while the in-range values are
 * written straight to Properties.
 */
using PrintEngine.LabelProperties;
using PrintEngine.UDF;
using System.Collections.Generic;
using System.Linq;

namespace LabelEditor.EquipmentVisuals
{
    public class StripedGaugePropertyHolder : GaugePropertyHolder<StripedGaugeProperties, StripedGaugePropertyAdapter>
    {
        public double? Angle
        {
            get
            {
                return Properties.Angle;
            }
            set
            {
                Properties.Angle = value;
                OnPropertyChanged("Angle");
            }
        }


        public double? StripeWidth
        {
            get
            {
                return Properties.StripeWidth;
            }
            set
            {
                Properties.StripeWidth = value;
                OnPropertyChanged("StripeWidth");
            }
        }

        public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            List<EntityBase> entities = UnpackEntitiesFromGroupEntity(labelEntities);
            // Adapters is replaced first, so the values gathered below reflect the current
            // selection rather than the previous one.
            Adapters = entities
                        .Where(StripedGaugeProperties.IsAcceptableEntity)
                        .Select(lamEntity => new StripedGaugePropertyAdapter(lamEntity as GroupEntity))
                        .ToList();

            //  Set all common items.
            Angle = GetPropertyValue(e => e.Angle);
            // These go through the property setters, so each assignment also raises
            // OnPropertyChanged.
            StripeWidth = GetPropertyValue(e => e.StripeWidth);

            // These two are set directly on Properties, so unlike Angle and StripeWidth they raise
            // no OnPropertyChanged here.
            Properties.InRangeAreaStart = GetPropertyValue(e => e.InRangeAreaStart);
            Properties.InRangeAreaLength = GetPropertyValue(e => e.InRangeAreaLength);

        }
    }
}
