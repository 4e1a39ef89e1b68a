using System;

namespace PrintEngine.UDF.LinkedData.SchemeObjects
{
    /// <summary>
    ///     Describes the connection to the datasource.
    /// </summary>
    [Serializable]
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class DataSourceInfo
    {
        /// <summary>
        ///     Gets or sets the data source type.
        /// </summary>
        /// <value>The type of the data source.</value>
        public string DataSourceType { get; set; }

        /// <summary>
        ///     Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; set; }

        /// <summary>
        ///     Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// Separates values in delimited text sources; it is stored and written like the other
        /// fields.
        /// </summary>
        public string Delimiter { get; set; }

        #region ICloneable Members

        /// <summary>
        /// A flat copy; all four fields are strings, so the copy shares no state that can change.
        /// </summary>
        public DataSourceInfo Clone()
        {
            var dsi = new DataSourceInfo();
            dsi.ConnectionString = ConnectionString;
            dsi.DataSourceType = DataSourceType;
            dsi.Delimiter = Delimiter;
            dsi.FileName = FileName;
            return dsi;
        }

        #endregion ICloneable Members

        /// <summary>
        /// The four strings are written in a fixed order that Deserialize must read back in the
        /// same order.
        /// </summary>
        public void Serialize( UdfBinaryWriter writer, UdfSerializationContext fileContext )
        {
            writer.Write( DataSourceType );
            writer.Write( ConnectionString );
            writer.Write( FileName );
            writer.Write( Delimiter );
        }

        public void Deserialize( UdfBinaryReader reader, UdfSerializationContext fileContext )
        {
            DataSourceType = reader.ReadString();
            ConnectionString = reader.ReadString();
            FileName = reader.ReadString();
            Delimiter = reader.ReadString();
        }
    }
}
