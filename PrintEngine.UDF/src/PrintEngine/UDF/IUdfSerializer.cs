/*
 * Reads a design from a stream; the header key/value data can also be read on its own.
 */
using System.Collections.Generic;
using System.IO;

namespace PrintEngine.UDF
{
	public interface IUdfSerializer
	{
		Dictionary<string, string> GetHeaderData(Stream serializationStream);
		Design Deserialize(Stream serializationStream, out Dictionary<string, string> headerData);
	}
}
