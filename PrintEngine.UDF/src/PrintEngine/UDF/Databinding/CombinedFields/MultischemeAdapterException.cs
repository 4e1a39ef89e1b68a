using System;

namespace PrintEngine.UDF.Databinding.CombinedFields
{
    /// <summary>
    /// Represents errors that occured in <see cref="MultiSchemeAdapter"/>
    /// </summary>
    [Serializable]
    public class MultiSchemeAdapterException : Exception
    {
        /// <summary>
        ///     Exception related to the configured data adapter.
        /// </summary>
        public MultiSchemeAdapterException(string message, IUdfDataAdapter adapter, Exception innerException)
            : base(message, innerException)
        {
            // Keeps the failing adapter so handlers can find which combined field broke.
            Adapter = adapter;
        }

        /// <summary>
        ///     The data adapter that raised the error.
        /// </summary>
        public IUdfDataAdapter Adapter { get; private set; }
    }
}
