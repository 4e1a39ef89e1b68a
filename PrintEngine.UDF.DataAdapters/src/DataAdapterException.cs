/*
 * Wraps a failure inside a data adapter operation. It keeps the original exception as
 * InnerException and the failing adapter in DataAdapter, so a caller can report which source went
 * wrong. The two-argument form leaves InnerException null.
 */
using PrintEngine.UDF.Databinding;
using System;
using System.Runtime.Serialization;

namespace PrintEngine.UDF.DataAdapters
{
    [Serializable]
    public class DataAdapterException : Exception
    {
        public IUdfDataAdapter DataAdapter { get; private set; }

        public DataAdapterException(String message, IUdfDataAdapter dataAdapter, Exception innerException) : base(message, innerException)
        {
            this.DataAdapter = dataAdapter;
        }

        public DataAdapterException(String message, IUdfDataAdapter dataAdapter) : this(message, dataAdapter, null)
        {
        }

        protected DataAdapterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
