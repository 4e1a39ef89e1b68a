/*
 * Exposes normalization as a static call that builds a fresh normalizer for one adapter and its
 * original properties, then runs it.
 */
namespace LabelEditor.EquipmentVisuals
{
    using PrintEngine.UDF;

    public static class MagnehelicGaugeValidator
    {
        public static void NormalizeProperties(MagnehelicGaugePropertyAdapter adapter, MagnehelicGaugeProperties originalProperties)
        {
            new MagnehelicGaugeNormalizer(adapter, originalProperties).Normalize();
        }
    }
}
