/*
 * Enumerates brush styles. Hollow and Null share the value 1, so they compare equal.
 */
namespace EmfToXaml.Version1
{
	public enum BrushStyles
	{
		DibPattern = 5,
		DibPattern8X8 = 8,
		DibPatternPt = 6,
		Hatched = 2,
		Hollow = 1,
		Indexed = 4,
		MonoPattern = 9,
		Null = 1,
		Pattern = 3,
		Pattern8X8 = 7,
		Solid = 0
	}
}
