using System;
using PrintEngine.UDF;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Delimited File Data connection properties. Used the the Db connection infrastructure, so class name is inaccurate. Used for serialization, so work with version developers.
    /// </summary>
    [Serializable]
    public class DelimitedFileConnectionInfo : ICloneable
    {
        /// <summary>
        /// Path to the delimited file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the delimiters.
        /// </summary>
        public Char[] Delimiters { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is first row header].
        /// </summary>
        public bool IsFirstRowHeader { get; set; }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // FilePath and Delimiters are copied so the clone does not share the delimiter array;
            // ConnectionName is assigned directly.
            var info = new DelimitedFileConnectionInfo();

            // A null FilePath or Delimiters stays null in the clone.
            if (FilePath != null) info.FilePath = FilePath.Clone() as string;
            info.ConnectionName = ConnectionName;
            if (Delimiters != null) info.Delimiters = Delimiters.Clone() as char[];
            info.IsFirstRowHeader = IsFirstRowHeader;

            return info;
        }
    }
}
