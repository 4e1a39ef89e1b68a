/*
 * Enumerates six hatch patterns for hatched brushes, numbered 0 through 5.
 */
namespace EmfToXaml.Version1
{
	public enum HatchStyles
	{
		Horizontal = 0,
		Vertical = 1,
		FDiagonal = 2,
		BDiagonal = 3,
		Cross = 4,
		DiagCross = 5
	}
}
