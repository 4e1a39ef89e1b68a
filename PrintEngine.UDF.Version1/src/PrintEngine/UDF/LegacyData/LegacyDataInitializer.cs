using PrintEngine.UDF.LinkedData;
using PrintEngine.UDF.Obsolete;
using PrintEngine.UDF.Obsolete.DataStore;
using PrintEngine.UDF.Obsolete.LinkedData;

namespace PrintEngine.UDF.LegacyData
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
