/*
 * Same shape as IDataStoreFactory: a single call that creates a StoreBase.
 */
namespace PrintEngine.UDF.Obsolete.DataStore
{
	public interface ISubWizardStoreFactory
	{
		StoreBase Create();
	}
}
