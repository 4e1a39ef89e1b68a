/*
 * Enumerates the two polygon fill rules: Alternate is 1 and Winding is 2.
 */
namespace EmfToXaml.Version1
{
	public enum PolyFillMode
	{
		Alternate = 1,
		Winding = 2
	}
}
