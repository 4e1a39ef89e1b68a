/*
 * Enumerates palette entry flags. Each flag has a single-bit value of 1, 2 or 4.
 */
namespace EmfToXaml.Version1
{
	public enum PaletteEntryFlags
	{
		Explicit = 2,
		NoCollapse = 4,
		Reserved = 1
	}
}
