namespace TORVOVO.Presentation
{
	/// <summary>
	/// Enum representing the items categories of the printer combo-box
	/// as defined in the GlobalMenu.xml resource dictionary
	/// </summary>
	public enum PrinterComboBoxGroup
	{
		/// <summary>
		/// The printers listed here are those we persist in the DB.
		/// </summary>
		MyPrinters,
		/// <summary>
		/// System printers installed on the user's PC that are not in the first list. 
		/// </summary>
		MySystemPrinters,
		/// <summary>
		/// Syranex printers that we have but we don't have the user's in the database.
		/// </summary>
		OtherSyranexPrinters,
		/// <summary>
		/// Text signaling the user that they don't have any printer.
		/// </summary>
		NoPrinter,
		/// <summary>
		/// Print-management entries; no printer of this list is put in this group.
		/// </summary>
		PMA,
		/// <summary>
		/// Names the print page and the batch print app read the groups under: the Syranex printers
		/// that are there (online), and the other printers installed on the PC.
		/// </summary>
		Physical = MyPrinters,
		InstalledPrinters = MyPrinters,
		Printers = MyPrinters,
		OnlineNonSyranex = MySystemPrinters,
	};
}
