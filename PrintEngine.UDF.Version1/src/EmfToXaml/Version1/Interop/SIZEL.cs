/*
 * Holds a size as two 32-bit integer extents, cx and cy.
 */
using System;


namespace EmfToXaml.Version1.Interop
{
	[Serializable]
	public struct SIZEL
	{
		public int cx;
		public int cy;
	}
}
