/*
 * Builds an OLE DB connection string for an Access database file and hands it to an
 * OleDbDriverAdapter, which the base class uses for all its querying. The provider is chosen on
 * each call by checking the registry for installed COM classes, so the same adapter can fail on a
 * machine without either engine.
 */
using PrintEngine.UDF.Databinding;
using System;
using System.Data.OleDb;
using System.IO;
using PrintEngine.UDF.Properties;

namespace PrintEngine.UDF.DataAdapters
{
    [Serializable]
    public class AccessAdapter : DatabaseAdapterBase
    {
        public AccessAdapter()
            : base(DataBindingConstants.AccessAdapterTypeId, DatabaseType.Access)
        {

        }

        public override DriverAdapter CreateDriverAdapter()
        {
            return new OleDbDriverAdapter(GetOleDbConnectionString());
        }

        public override DatabaseAdapterBase Clone()
        {
            var clone = new AccessAdapter();
            clone.DatabaseFile = DatabaseFile;
            clone.Query = Query.Clone();
            return clone;
        }

        public override string ToString()
        {
            return DatabaseFile;
        }
     

        #region Privates
        private string GetOleDbConnectionString()
        {
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            // A .mdb file prefers Jet 4.0. Any other extension, or a .mdb file when Jet is absent,
            // falls back to ACE 12.0. If neither provider is registered, the call throws.
            if ((Path.GetExtension(DatabaseFile).Equals(".mdb", StringComparison.OrdinalIgnoreCase))
                && IsComClassRegistered("Microsoft.Jet.OleDB.4.0"))
            {
                builder.Provider = "Microsoft.Jet.OleDB.4.0";
            }
            else if (IsComClassRegistered("Microsoft.ACE.OLEDB.12.0"))
            {
                builder.Provider = "Microsoft.ACE.OLEDB.12.0";
                builder.OleDbServices = -1;
            }
            else
            {
                throw new AccessDataBaseEngineNotInstalledException(Resources.MicrosoftACE_NotInstalled);
            }
            builder.DataSource = DatabaseFile;
            return builder.ToString();
        }
        #endregion

      
    }
}
