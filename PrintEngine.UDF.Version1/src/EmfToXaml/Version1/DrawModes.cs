/*
 * Enumerates sixteen drawing modes. Their distinct values run from 1 through 16 but are declared
 * out of numeric order.
 */
namespace EmfToXaml.Version1
{
	public enum DrawModes
	{
		Black = 1,
		CopyPen = 13,
		MaskNotPen = 3,
		MaskPen = 9,
		MaskPenNot = 5,
		MergeNotPen = 12,
		MergePen = 15,
		MergePenNot = 14,
		NOP = 11,
		Not = 6,
		NotCopyPen = 4,
		NotMaskPen = 8,
		NotMergePen = 2,
		NotXOrPen = 10,
		White = 16,
		XOrPen = 7
	}
}
