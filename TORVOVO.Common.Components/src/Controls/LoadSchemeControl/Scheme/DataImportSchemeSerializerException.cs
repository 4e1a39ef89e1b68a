/*
 * Exception type for data import scheme serialization failures, with the standard set of
 * constructors: empty, message-only, message with an inner exception, and serialization.
 */
namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Scheme
{
    using System;
    using System.Runtime.Serialization;

    public class
        DataImportSchemeSerializerException :
            Exception
    {
        public
            DataImportSchemeSerializerException()
            {
            }

        public
            DataImportSchemeSerializerException(string message) : base(message)
            {
            }

        public
            DataImportSchemeSerializerException(string message, Exception inner) : base(message, inner)
            {
            }

        /// <summary>
        /// Rebuilds the exception from serialized data by passing both arguments straight to the
        /// base constructor.
        /// </summary>
        protected
            DataImportSchemeSerializerException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
    }
}
