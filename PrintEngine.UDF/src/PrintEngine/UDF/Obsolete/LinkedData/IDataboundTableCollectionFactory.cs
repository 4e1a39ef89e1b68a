/*
 * Factory whose single call creates a DataboundTableCollectionBase.
 */
namespace PrintEngine.UDF.Obsolete.LinkedData
{
	public interface IDataboundTableCollectionFactory
	{
		DataboundTableCollectionBase Create();
	}
}
