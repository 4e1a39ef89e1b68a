using TORVOVO.Core;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.DataPipeline.App.DataMapping
{
	/// <summary>
	/// Wraps description of a data source table
	/// </summary>
	public class DataTableViewModel
	{
		/// <summary>
		/// The metadata is stored as given; null is not rejected.
		/// </summary>
		public DataTableViewModel(DataSourceTableMetadata tableInfo)
		{
			TableInfo = tableInfo;
		}

		/// <summary>Description of he data source table</summary>
		public DataSourceTableMetadata TableInfo { get; private set; }
		
		private static readonly char[] InvalidSymbols = new char[] { '\'', '$' };
	}
}
