using System;
using System.Runtime.Serialization;

namespace ME.MonitoringEngine {
    /// <summary>
    /// Thrown by Read and Write operations on a connection when the connection is broken
    /// </summary>
    [Serializable]
    public class ConnectionClosedException : Exception {
        /// <summary>
        /// Standard exception constructors, including the serialization constructor needed for
        /// [Serializable] across AppDomain boundaries.
        /// </summary>
        public ConnectionClosedException() {
        }

        public ConnectionClosedException(string message) : base(message) {
        }

        public ConnectionClosedException(string message, Exception innerException) : base(message, innerException) {
        }

        protected ConnectionClosedException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
