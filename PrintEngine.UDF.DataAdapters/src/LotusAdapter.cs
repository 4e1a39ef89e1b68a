using System.Data.OleDb;

using PrintEngine.UDF.Databinding;

namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Lotus 123 file adapter.
    /// </summary>
    public class LotusAdapter : DatabaseAdapterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LotusAdapter"/> class.
        /// </summary>
        public LotusAdapter()
            : base(DataBindingConstants.LotusAdapterTypeId, DatabaseType.Lotus)
        {
        }

        /// <summary>
        /// Creates the driver adapter.
        /// </summary>
        /// <returns></returns>
        public override DriverAdapter CreateDriverAdapter()
        {
            return new OleDbDriverAdapter(GetOleDbConnectionString());
        }

        /// <summary>
        /// Gets the OLE database connection string.
        /// </summary>
        /// <returns></returns>
        private string GetOleDbConnectionString()
        {
            OleDbConnectionStringBuilder oleDbConnectionString = new OleDbConnectionStringBuilder();
            // Lotus files always use the Jet provider; no fallback to ACE is tried.
            oleDbConnectionString.Provider = "Microsoft.Jet.OleDB.4.0";
            oleDbConnectionString.DataSource = DatabaseFile;
            oleDbConnectionString.Add("Extended Properties", "Lotus WK3");

            return oleDbConnectionString.ToString();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override DatabaseAdapterBase Clone()
        {
            LotusAdapter clone = new LotusAdapter();
            clone.DatabaseFile = DatabaseFile;
            clone.IsFirstRowHeader = IsFirstRowHeader;
            clone.Query = Query.Clone();

            return clone;
        }
    }
}
