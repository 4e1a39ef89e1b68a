// Written for the build: the names the print options and the print page compare a printer's reported
// substrate mode (an int in its bidirectional data) with; the values are AdvancedSettingsConstants'.
namespace TORVOVO.Common.Components
{
    public static class SubstrateMode
    {
        public const int SubstrateModeSmart = AdvancedSettingsConstants.SUBSTRATE_MODE_SMART;
        public const int Manual = AdvancedSettingsConstants.SUBSTRATE_MODE_MANUAL;
    }

    public static class NativeBiDirectionalEnums
    {
        public static class SensorMode
        {
            public const int SmartCell = AdvancedSettingsConstants.SUBSTRATE_MODE_SMART;
        }
    }
}
