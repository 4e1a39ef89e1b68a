using System;
using System.Runtime.Serialization;

namespace PrintEngine.UDF.DataAdapters
{
    /// <summary>
    /// Thrown when a loaded table holds a column that the table's metadata does not list.
    /// </summary>
    [Serializable]
    public class DataSourceColumnMismatchException : Exception
    {
        public DataSourceColumnMismatchException(string message) : base(message)
        {
        }

        protected DataSourceColumnMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
