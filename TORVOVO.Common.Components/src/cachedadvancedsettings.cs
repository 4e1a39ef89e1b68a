/*
 * A plain property bag with no logic that holds copies of advanced post-print settings while the
 * dialog is open, such as energy, speed, peel and cut modes, and row counts.
 */
using PrintEngine.Common;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;

namespace TORVOVO.Common.Components
{
	// Helper class for storing Advanced Print Settings state while the dialog is open
	internal class CachedAdvancedSettings
	{
        public int PostPrintEnergyValue { get; set; }

        public int PostPrintSpeedValue { get; set; }

        public PostPrintUserSelectedMode PostPrintUserSelectedMode { get; set; }

        public PostPrintUserSelectedPeelMode PostPrintUserSelectedPeelMode { get; set; }

        public PostPrintAccessoryInstalled PostPrintAccessoryTypeInstalled { get; set; }

		public EndOfJobCutOption EndOfJobCutOption { get; set; }
		
		public PerforationCutOption PerfCutOption { get; set; }

		public int PostPrintCutAfterRowValue { get; set; }

		public int PostPrintPerfCutAfterRowValue { get; set; }

		/// <summary>
		/// This is a separate flag, and nothing in this class ties it to PerfCutOption.
		/// </summary>
		public bool IsPerforationCutterPerforationOptionSelected{ get; set; }
	}
}
