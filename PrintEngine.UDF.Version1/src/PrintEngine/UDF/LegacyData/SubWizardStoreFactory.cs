/*
 * Creates a fresh SubWizardStore, typed as StoreBase, on every Create call.
 */
using PrintEngine.UDF.Obsolete;
using PrintEngine.UDF.Obsolete.DataStore;

namespace PrintEngine.UDF.LegacyData
{
	public class SubWizardStoreFactory : ISubWizardStoreFactory
	{
		public StoreBase Create()
		{
			return new SubWizardStore();
		}
	}
}
