using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PrintEngine.Serialization
{
    /// <summary>
    /// Writes an object graph with optional string metadata to a stream, and reads it back
    /// (label objects on the clipboard).
    /// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// Data and metadata travel as one graph, so a single call restores both. Stored data is
        /// read back into this type, so its shape must stay stable.
        /// </summary>
        [Serializable]
        private sealed class Envelope
        {
            public Dictionary<string, string> Metadata;
            public object Data;
        }

        public static void Serialize(Stream stream, object data, Dictionary<string, string> metadata)
        {
            Serialize(stream, data, metadata, null);
        }

        /// <summary>
        /// The surrogate selector, when given, serializes types that are not serializable
        /// themselves.
        /// </summary>
        public static void Serialize(Stream stream, object data, Dictionary<string, string> metadata, ISurrogateSelector surrogateSelector)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            var formatter = new BinaryFormatter { SurrogateSelector = surrogateSelector };
            // Null metadata is written as an empty dictionary, so data written here always reads
            // back with non-null metadata.
            formatter.Serialize(stream, new Envelope { Metadata = metadata ?? new Dictionary<string, string>(), Data = data });
        }

        public static object Deserialize(Stream stream, out Dictionary<string, string> metadata)
        {
            return Deserialize(stream, out metadata, null);
        }

        public static object Deserialize(Stream stream, out Dictionary<string, string> metadata, ISurrogateSelector surrogateSelector)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            // Types written through a surrogate need the same selector when reading.
            var formatter = new BinaryFormatter { SurrogateSelector = surrogateSelector };
            // The cast throws InvalidCastException when the stream's root object is not an
            // Envelope.
            var envelope = (Envelope)formatter.Deserialize(stream);
            metadata = envelope.Metadata;
            return envelope.Data;
        }
    }
}
