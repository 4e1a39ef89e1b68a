using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TORVOVO.Core
{
    /// <summary>
    /// The exception that is thrown if Label Mark Feature is not installed on the printer
    /// </summary>
    [Serializable()]
    public class LabelMarkNotInstalledException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelMarkNotInstalledException"/> class.
        /// </summary>
        public LabelMarkNotInstalledException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelMarkNotInstalledException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public LabelMarkNotInstalledException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelMarkNotInstalledException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public LabelMarkNotInstalledException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelMarkNotInstalledException" /> class.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private LabelMarkNotInstalledException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with information about the exception.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The class adds no fields, so only the base exception data is serialized.
            base.GetObjectData(info, context);
        }
    }
}
