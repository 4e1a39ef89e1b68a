/*
 * Collects the selected entities that pass the magnehelic gauge test, wraps each in a property
 * adapter and fills the Current property set with one value per gauge property. Each value is read
 * through GetPropertyValue with a selector lambda over the adapters. Each reload replaces the
 * adapter list and overwrites every Current property listed here, so for these properties nothing
 * from an earlier selection remains.
 */
namespace LabelEditor.EquipmentVisuals
{
    using System.Collections.Generic;
    using System.Linq;

    using PrintEngine.UDF;

    public class MagnehelicGaugePropertyHolder : GaugePropertyHolder<MagnehelicGaugeProperties, MagnehelicGaugePropertyAdapter>
    {
        /// <summary>
        /// Adapters is rebuilt before any property is read, because the selector lambdas below take
        /// adapters. An empty selection leaves an empty adapter list. The input entities are tested
        /// as given, with no unpacking of groups.
        /// </summary>
        public override void ReloadNewValues(IEnumerable<EntityBase> labelEntities)
        {
            // ToList builds the list now, so the filter and the adapter construction run once per
            // reload rather than on each enumeration.
            Adapters = labelEntities.Where(MagnehelicGaugeProperties.IsAcceptableEntity)
                .Select(lamEntity =>
                    new MagnehelicGaugePropertyAdapter(lamEntity as GroupEntity)).ToList();

            // Base gauge geometry and fill settings come first: thickness, value range, angle
            // range, and the fill and cut flags.
            Current.Thickness = GetPropertyValue(e => e.Thickness);
            Current.StartValue = GetPropertyValue(e => e.StartValue);
            Current.EndValue = GetPropertyValue(e => e.EndValue);
            Current.StartDegree = GetPropertyValue(e => e.StartDegree);
            Current.EndDegree = GetPropertyValue(e => e.EndDegree);
            Current.IsFillObject = GetPropertyValue(e => e.IsFillObject);
            Current.CutAround = GetPropertyValue(e => e.CutAround);

            // Each area is an include flag plus a start and an end, and both in-range areas are
            // read the same way.
            Current.IncludeArea1 = GetPropertyValue(e => e.IncludeArea1);
            Current.InRangeArea1Start = GetPropertyValue(e => e.InRangeArea1Start);
            Current.InRangeArea1End = GetPropertyValue(e => e.InRangeArea1End);
            Current.IncludeArea2 = GetPropertyValue(e => e.IncludeArea2);
            Current.InRangeArea2Start = GetPropertyValue(e => e.InRangeArea2Start);
            Current.InRangeArea2End = GetPropertyValue(e => e.InRangeArea2End);

            // Caution areas have before and after variants for both area 1 and area 2, each with
            // its own flag and bounds.
            Current.IncludeCautionArea1Before = GetPropertyValue(e => e.IncludeCautionArea1Before);
            Current.CautionArea1StartBefore = GetPropertyValue(e => e.CautionArea1StartBefore);
            Current.CautionArea1EndBefore = GetPropertyValue(e => e.CautionArea1EndBefore);

            Current.IncludeCautionArea1After = GetPropertyValue(e => e.IncludeCautionArea1After);
            Current.CautionArea1StartAfter = GetPropertyValue(e => e.CautionArea1StartAfter);
            Current.CautionArea1EndAfter = GetPropertyValue(e => e.CautionArea1EndAfter);
            Current.IncludeCautionArea2Before = GetPropertyValue(e => e.IncludeCautionArea2Before);
            Current.CautionArea2StartBefore = GetPropertyValue(e => e.CautionArea2StartBefore);
            Current.CautionArea2EndBefore = GetPropertyValue(e => e.CautionArea2EndBefore);
            Current.IncludeCautionArea2After = GetPropertyValue(e => e.IncludeCautionArea2After);
            Current.CautionArea2StartAfter = GetPropertyValue(e => e.CautionArea2StartAfter);
            Current.CautionArea2EndAfter = GetPropertyValue(e => e.CautionArea2EndAfter);

            // Out-of-range areas are not symmetric here: area 1 has both an after set and a before
            // set, while area 2 has only a before set.
            Current.IncludeOutOfRangeArea1After = GetPropertyValue(e => e.IncludeOutOfRangeArea1After);
            Current.OutOfRangeArea1StartAfter = GetPropertyValue(e => e.OutOfRangeArea1StartAfter);
            Current.OutOfRangeArea1EndAfter = GetPropertyValue(e => e.OutOfRangeArea1EndAfter);

            Current.IncludeOutOfRangeArea1Before = GetPropertyValue(e => e.IncludeOutOfRangeArea1Before);
            Current.OutOfRangeArea1StartBefore = GetPropertyValue(e => e.OutOfRangeArea1StartBefore);
            Current.OutOfRangeArea1EndBefore = GetPropertyValue(e => e.OutOfRangeArea1EndBefore);
            Current.IncludeOutOfRangeArea2Before = GetPropertyValue(e => e.IncludeOutOfRangeArea2Before);
            Current.OutOfRangeArea2StartBefore = GetPropertyValue(e => e.OutOfRangeArea2StartBefore);
            Current.OutOfRangeArea2EndBefore = GetPropertyValue(e => e.OutOfRangeArea2EndBefore);
        }
    }
}
