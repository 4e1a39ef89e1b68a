/*
 * Enumerates stock object identifiers. HollowBrush equals NullBrush, StockLast2 equals
 * DefaultGuiFont, StockLast3 equals DcPen, and None is -1.
 */
namespace EmfToXaml.Version1
{
	public enum StockObjectType
	{
		AnsiFixedFont = 11,
		AnsiVarFont = 12,
		BlackBrush = 4,
		BlackPen = 7,
		DarkGrayBrush = 3,
		DcBrush = 18,
		DcPen = 19,
		DefaultGuiFont = 17,
		DefaultPalette = 15,
		DeviceDefaultFont = 14,
		GrayBrush = 2,
		HollowBrush = 5,
		LightGrayBrush = 1,
		None = -1,
		NullBrush = 5,
		NullPen = 8,
		OemFixedFont = 10,
		StockLast2 = 17,
		StockLast3 = 19,
		SystemFixedFont = 16,
		SystemFont = 13,
		WhiteBrush = 0,
		WhitePen = 6
	}
}
