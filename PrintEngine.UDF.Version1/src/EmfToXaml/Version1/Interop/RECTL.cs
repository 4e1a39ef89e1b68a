/*
 * Holds a rectangle as four 32-bit integer edges, the same layout as RECT.
 */
using System;

namespace EmfToXaml.Version1.Interop
{
	[Serializable]
	public struct RECTL
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
}
