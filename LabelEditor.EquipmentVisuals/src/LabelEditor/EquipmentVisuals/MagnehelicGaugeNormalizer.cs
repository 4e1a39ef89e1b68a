/*
 * Pairs a Magnehelic gauge property adapter with a set of original properties, keeping both in
 * read-only fields that the constructor assigns once without null checks.
 */
using PrintEngine.UDF;

namespace LabelEditor.EquipmentVisuals
{
    public class MagnehelicGaugeNormalizer : Normalizer
    {
        private readonly MagnehelicGaugePropertyAdapter _propertyAdapter;
        private readonly MagnehelicGaugeProperties _originalProperties;

        public MagnehelicGaugeNormalizer(
            MagnehelicGaugePropertyAdapter propertyAdapter,
            MagnehelicGaugeProperties originalProperties)
        {
            _propertyAdapter = propertyAdapter;
            _originalProperties = originalProperties;
        }
    }
}
