/*
 * Holds a point as two 32-bit integer coordinates, the same field layout as POINT.
 */
using System;

namespace EmfToXaml.Version1.Interop
{
	[Serializable]
	public struct POINTL
	{
		public int x;
		public int y;
	}
}
