using System;

namespace SolriVia.Config
{
    /// <summary>
    /// Options for reading a spreadsheet file; DatabaseFile must be set before it can open
    /// anything.
    /// </summary>
    public class ExcelDataReaderAdapterDto : ICloneable
    {
        /// <summary>
        /// The default constructor will give us a database/adapter 
        /// that is unsupported/will be unable to open a file...ie it's hopelessly broken.
        /// Client Code will need to set the database file under a new config.
        /// </summary>
        public ExcelDataReaderAdapterDto()
        {
            IsFirstRowHeader = true;
            DatabaseFile = null;
        }

        public String DatabaseFile { get; set; }

        public bool IsFirstRowHeader { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public ExcelDataReaderAdapterDto Clone()
        {
            // Only a string and a bool, so the shallow copy is independent.
            return (ExcelDataReaderAdapterDto)this.MemberwiseClone();
        }
    }
}
