using System;

namespace PrintersDiscovery
{
	/// <summary>
	/// A class to house all necessary information of a manually added printer.
	/// </summary>
	internal class ManualPrinterInfo
	{
		/// <summary>
		/// Indicates the discovery data of a manually found printer.
		/// </summary>
		public ManualPrinterDiscoveryData DiscoveryData
		{
			get; private set;
		}

		/// <summary>
		/// The time at which the printer was manually added.
		/// </summary>
		public DateTime TimeStamp
		{
			get; private set;
		}

		/// <summary>
		/// The validity status of the manually added printer.
		/// </summary>
		public VerificationState State
		{
			get; private set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ManualPrinterInfo"/> class.
		/// </summary>
		/// <param name="discoveryData">Discovery information of the manually found printer.</param>
		/// <param name="timeStamp">Time at which the printer was manually added.</param>
		/// <param name="state">The verification state of the manually added printer obtained as a result of hitting it over TCP.</param>
		internal ManualPrinterInfo(ManualPrinterDiscoveryData discoveryData, DateTime timeStamp, VerificationState state)
		{
			this.DiscoveryData = discoveryData;
			this.TimeStamp = timeStamp;
			this.State = state;
		}
	}
}
