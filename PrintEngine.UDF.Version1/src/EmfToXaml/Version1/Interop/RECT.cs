/*
 * Holds a rectangle as four 32-bit integer edges: left, top, right and bottom.
 */
using System;


namespace EmfToXaml.Version1.Interop
{
	[Serializable()]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
