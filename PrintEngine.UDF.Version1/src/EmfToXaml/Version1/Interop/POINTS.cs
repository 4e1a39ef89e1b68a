/*
 * Holds a point as two 16-bit short coordinates and is marked serializable.
 */
using System;

namespace EmfToXaml.Version1.Interop
{
	[Serializable]
	public struct POINTS
	{
		public short x;
		public short y;
	}
}
