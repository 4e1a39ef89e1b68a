using System;
using System.Runtime.Serialization;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Thrown when a stream is not a UDF document or its content does not match the UDF layout.
    /// </summary>
    [Serializable]
    public class InvalidFileFormatException : Exception
    {
        public InvalidFileFormatException()
            : base("The file is not a valid UDF document.")
        {
        }

        public InvalidFileFormatException(string message)
            : base(message)
        {
        }

        public InvalidFileFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected InvalidFileFormatException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
