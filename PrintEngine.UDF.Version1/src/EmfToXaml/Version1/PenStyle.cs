/*
 * Enumerates pen line styles with values 0 through 6, plus Alternate at 8.
 */
namespace EmfToXaml.Version1
{
	public enum PenStyle
	{
		Alternate = 8,
		Dash = 1,
		DashDot = 3,
		DashDotDot = 4,
		Dot = 2,
		InsideFrame = 6,
		Null = 5,
		Solid = 0
	}
}
