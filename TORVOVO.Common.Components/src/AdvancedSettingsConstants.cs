/*
 * Holds integer substrate-mode codes; the smart code is compared with the printer-reported
 * SubstrateMode.
 */
namespace TORVOVO.Common.Components
{
    public class AdvancedSettingsConstants
    {
        public const int SUBSTRATE_MODE_SMART = 2;
        public const int SUBSTRATE_MODE_MANUAL = 3;
    }
}
