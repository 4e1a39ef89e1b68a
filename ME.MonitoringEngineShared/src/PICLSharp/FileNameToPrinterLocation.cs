/*
 * Maps a firmware file name to the location string used in commands for a printer model, with the
 * keys stored in upper case. Three file names map to the MCU app, BLE app and BLE stack locations.
 */
namespace PICLSharp
{
    public class FileNameToPrinterLocation
    {
        public const string M511PiclCmdLocationStrMcuApp = "MCUAPP";
        public const string M511PiclCmdLocationStrBleApp = "BLEAPP";

        public const string M511PiclCmdLocationStrBleStack = "BLESTACK";

        public const string M511PiclFwFileNameMcuApp = "Artemis";
        public const string M511PiclFwFileNameBleApp = "BleHipBridge";

        public const string M511PiclFwFileNameBleStack = "stm32wb5x_BLE_Stack_full_fw";

        /// <summary>
        /// The keys are upper-cased with invariant culture, and the dictionary's default comparer
        /// is case-sensitive. Callers must upper-case a file name the same way before looking it
        /// up: "artemis" becomes "ARTEMIS", which maps to "MCUAPP".
        /// </summary>
        static public System.Collections.Generic.Dictionary<string, string> M511FileNamePrinterLocationConsts = new System.Collections.Generic.Dictionary<string, string>
        {
            {M511PiclFwFileNameMcuApp.ToUpperInvariant(), M511PiclCmdLocationStrMcuApp},
            {M511PiclFwFileNameBleApp.ToUpperInvariant(), M511PiclCmdLocationStrBleApp},
            {M511PiclFwFileNameBleStack.ToUpperInvariant(), M511PiclCmdLocationStrBleStack}
        };
    }
}
