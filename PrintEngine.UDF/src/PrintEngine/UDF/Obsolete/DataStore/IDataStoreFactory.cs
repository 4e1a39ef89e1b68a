/*
 * Factory whose single call creates an obsolete StoreBase.
 */
namespace PrintEngine.UDF.Obsolete.DataStore
{
	public interface IDataStoreFactory
	{
		StoreBase Create();
	}
}
