/*
 * Holds a size as two 16-bit short extents, unlike the 32-bit extents of SIZEL.
 */
using System;


namespace EmfToXaml.Version1.Interop
{
	[Serializable]
	public struct SIZE
	{
		public short cx;
		public short cy;
	}
}
