/*
 * Signals that neither the Jet nor the ACE OLE DB provider is registered, so an Access file cannot
 * be opened. GetDataTable rethrows it unwrapped so callers can tell it apart from other data
 * failures.
 */
using System;
using System.Runtime.Serialization;

namespace PrintEngine.UDF.DataAdapters
{
    public class AccessDataBaseEngineNotInstalledException : Exception
    {
        public AccessDataBaseEngineNotInstalledException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AccessDataBaseEngineNotInstalledException(string message) : this(message, null)
        {
        }

        protected AccessDataBaseEngineNotInstalledException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
