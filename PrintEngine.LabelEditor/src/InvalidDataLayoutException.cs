/*
 * Exception carrying only a message and an optional inner exception, adding no state beyond
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor
{
    [Serializable]
    public class InvalidDataLayoutException : Exception
    {
        #region Constructor
        public InvalidDataLayoutException()
            : base()
        {
        }

        public InvalidDataLayoutException(string message)
            : base(message)
        {
        }

        public InvalidDataLayoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by binary serialization to rebuild the exception when it is deserialized, matching
        /// the Serializable attribute.
        /// </summary>
        protected InvalidDataLayoutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
