/*
 * Collects the new circle gauge entities from a selection and fills Current with one value per
 * gauge property, read through GetPropertyValue over the resulting adapters. A second property
 * set, Verifiable, is kept apart from Current. CenterRadius reads and writes only Verifiable and
 * raises a change notification. Reloading sets Current.CenterRadius and does not touch Verifiable.
 */
namespace LabelEditor.EquipmentVisuals
{
    using System.Collections.Generic;
    using System.Linq;

    using PrintEngine.UDF;

    public class NewCircleGaugePropertyHolder : GaugePropertyHolder<NewCircleGaugeProperties, NewCircleGaugePropertyAdapter>
    {
        /// <summary>
        /// This property is backed by Verifiable rather than Current, so setting it does not change
        /// Current.CenterRadius.
        /// </summary>
        public double? CenterRadius
        {
            get { return Verifiable.CenterRadius; }
            set
            {
                Verifiable.CenterRadius = value;
                // The string must match the property name, because change listeners identify the
                // property by it.
                OnPropertyChanged("CenterRadius");
            }
        }

        public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            // Entities pass through UnpackEntitiesFromGroupEntity before filtering, unlike the
            // magnehelic holder, which filters its input as given.
            var unpackedEntities = UnpackEntitiesFromGroupEntity(labelEntities);

            Adapters = unpackedEntities.Where(lamEntity => NewCircleGaugeProperties.IsAcceptableEntity(lamEntity))
                .Select(lamEntity => new NewCircleGaugePropertyAdapter(lamEntity as GroupEntity)).ToList();

            // The fill and cut flags, center radius, angle range and number range are loaded
            // first. The zone include flags follow, then each zone's start and end.
            Current.IsFillObject = GetPropertyValue(e => e.IsFillObject);
            Current.CutAround = GetPropertyValue(e => e.CutAround);
            Current.CenterRadius = GetPropertyValue(e => e.CenterRadius);
            Current.CutCenter = GetPropertyValue(e => e.CutCenter);
            Current.CutInactiveArea = GetPropertyValue(e => e.CutInactiveArea);
            Current.StartDegree = GetPropertyValue(e => e.StartDegree);
            Current.EndDegree = GetPropertyValue(e => e.EndDegree);
            Current.StartNumber = GetPropertyValue(e => e.StartNumber);
            Current.EndNumber = GetPropertyValue(e => e.EndNumber);
            Current.IncludePreCaution1 = GetPropertyValue(e => e.IncludePreCaution1);
            Current.IncludePostCaution1 = GetPropertyValue(e => e.IncludePostCaution1);
            Current.IncludePreCaution2 = GetPropertyValue(e => e.IncludePreCaution2);
            Current.IncludePostCaution2 = GetPropertyValue(e => e.IncludePostCaution2);
            Current.IncludePostOutRange1 = GetPropertyValue(e => e.IncludePostOutRange1);
            Current.IncludePreOutRange1 = GetPropertyValue(e => e.IncludePreOutRange1);
            Current.IncludePreOutRange2 = GetPropertyValue(e => e.IncludePreOutRange2);
            Current.IncludeZone1 = GetPropertyValue(e => e.IncludeZone1);
            Current.IncludeZone2 = GetPropertyValue(e => e.IncludeZone2);
            // Start and end values are read for every flagged zone. IncludeZone1 and IncludeZone2
            // pair with the InRange1 and InRange2 bounds.
            Current.InRange1Start = GetPropertyValue(e => e.InRange1Start);
            Current.InRange1End = GetPropertyValue(e => e.InRange1End);
            Current.InRange2Start = GetPropertyValue(e => e.InRange2Start);
            Current.InRange2End = GetPropertyValue(e => e.InRange2End);
            Current.PreCaution1Start = GetPropertyValue(e => e.PreCaution1Start);
            Current.PreCaution1End = GetPropertyValue(e => e.PreCaution1End);
            Current.PreCaution2Start = GetPropertyValue(e => e.PreCaution2Start);
            Current.PreCaution2End = GetPropertyValue(e => e.PreCaution2End);
            Current.PostCaution1Start = GetPropertyValue(e => e.PostCaution1Start);
            Current.PostCaution1End = GetPropertyValue(e => e.PostCaution1End);
            Current.PostCaution2Start = GetPropertyValue(e => e.PostCaution2Start);
            Current.PostCaution2End = GetPropertyValue(e => e.PostCaution2End);
            Current.PostOutRange1Start = GetPropertyValue(e => e.PostOutRange1Start);
            Current.PostOutRange1End = GetPropertyValue(e => e.PostOutRange1End);
            Current.PreOutRange1Start = GetPropertyValue(e => e.PreOutRange1Start);
            Current.PreOutRange1End = GetPropertyValue(e => e.PreOutRange1End);
            Current.PreOutRange2Start = GetPropertyValue(e => e.PreOutRange2Start);
            Current.PreOutRange2End = GetPropertyValue(e => e.PreOutRange2End);
        }

        /// <summary>
        /// Readonly fixes which instance is used, not its contents, and CenterRadius changes that
        /// instance in place.
        /// </summary>
        public readonly NewCircleGaugeProperties Verifiable = new NewCircleGaugeProperties();
    }
}
