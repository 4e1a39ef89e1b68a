/*
 * Enumerates five region-combining modes, And through Copy, numbered 1 to 5.
 */
namespace EmfToXaml.Version1
{
	public enum RegionSelectionMode
	{
		And = 1,
		Copy = 5,
		Diff = 4,
		Or = 2,
		Xor = 3
	}
}
