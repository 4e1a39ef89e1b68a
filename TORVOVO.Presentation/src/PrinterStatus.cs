namespace TORVOVO.Presentation
{
	/// <summary>
	/// Enum representing the status of the items of the printer combo-box
	/// as defined in the GlobalMenu.xml resource dictionary
	/// </summary>
	public enum PrinterStatus
	{
		/// <summary>
		/// Online and Offline are set only after the printer's status has been checked; until then
		/// a printer stays Unknown.
		/// </summary>
		Online,
		Offline,
		/// <summary>
		/// Used when we haven't checked the status of the printer.
		/// </summary>
		Unknown,
		/// <summary>
		/// The printer is online but printing.
		/// </summary>
		Busy,
		/// <summary>
		/// Names the print page and the batch print app read the same states under: a printer that
		/// is online is ready and available, one that is missing or offline is not found.
		/// </summary>
		Ready = Online,
		IsAvailable = Online,
		Ok = Online,
		NotFound = Offline,
		None = Online,
		Supported = Online,
	};
}
