using CymeNia.UDF.Obsolete;
using CymeNia.UDF.Obsolete.DataStore;

namespace CymeNia.UDF.LegacyData
{
	/// <summary>
	/// Creates the store used when deserializing sub-wizard data from older files.
	/// </summary>
	public class SubWizardStoreFactory : ISubWizardStoreFactory
	{
		public StoreBase Create()
		{
			return new SubWizardStore();
		}
	}
}
