/*
 * Lets an object report the image hashes it refers to.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PrintEngine.UDF.Entities
{
	public interface IImageStorageReferences
	{
		IEnumerable<string> GetHashes();
	}
}
