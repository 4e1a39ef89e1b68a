/*
 * Contract for a single in-place pass over a pixel byte list. The implementations here return the
 * list's byte count.
 */
using System.Collections.Generic;

namespace ImageProcessing.Interfaces
{
	internal interface IProcessImplementation
	{
		int Execute(IList<byte> imageData);
	}
}
