using CymeNia.UDF.LinkedData;
using CymeNia.UDF.Obsolete;
using CymeNia.UDF.Obsolete.DataStore;
using CymeNia.UDF.Obsolete.LinkedData;

namespace CymeNia.UDF.LegacyData
{
	/// <summary>
	/// This construct has been replaced by the new Data scheme.
	///																			Class is saved for the deserialization of older design files.
	/// </summary>
	[System.Obsolete("This construct has been replaced by the new Data scheme.\r\n                Class is saved for the deserialization of older design files.")]
	public static class LegacyDataInitializer
	{
		/// <summary>
		/// Registers the factories and converter that let older design files with data stores
		/// deserialize; it must run before such files are loaded.
		/// </summary>
		public static void InitializeLegacyDataSupport()
		{
			UdfSerializer.ObsoleteSubWizardStoreFactory = new SubWizardStoreFactory();
			UdfSerializer.ObsoleteDataStoreFactory = new DataStoreFactory();
			UdfSerializer.DataStoreLegacyConverter = new DataStoreLegacyConverter();
			Region.DataboundTableCollectionFactory = new DataboundTableCollectionFactory();
		}
	}
}
