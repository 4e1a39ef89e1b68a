/*
 * Packs an object of type T into a byte blob and unpacks it again. The object becomes JSON and is
 * prefixed with a format version and a type GUID. The result can be deflate-compressed behind a
 * one-byte flag, and an MD5 hash of the flagged payload is placed in front. Subclasses supply the
 * JSON conversion and the GUID. The reader undoes each layer in reverse order and returns null
 * whenever the blob is too short, fails the hash check or carries another GUID.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace DaEventViewerRuntime
{
    public abstract class DaServiceBinaryDataPackager<T> where T : class
    {
        /// <summary>
        /// Written as a four-byte integer at the very start of the inner message, ahead of the
        /// GUID.
        /// </summary>
        private static readonly int DaServiceBinaryDataPackagerVersion = 1;

        protected abstract string SerializeObjectToJSON(T objectToSerialize);
        protected abstract T DeserializeObjectFromJSON(string jsonToDeserialize);
        protected abstract Guid SerializationGuid { get; }


        /// <summary>
        /// Builds three layers: the inner message is version, GUID and JSON; the payload is a flag
        /// byte plus the inner message, compressed or raw; the blob is hash plus payload. For
        /// example, uncompressed JSON "{}" gives an inner message of 4 + 16 + 1 + 2 = 23 bytes, a
        /// payload of 24 bytes and, with a 16-byte hash, a 40-byte blob.
        /// </summary>
        public byte[] DaServiceSerializeToBinaryEventRecordData(T objectToSerialize, bool useCompression = true)
        {
            var json = SerializeObjectToJSON(objectToSerialize);
            var memoryStreamMessage = new MemoryStream();
            byte[] inputData;
            // BinaryWriter.Write(string) puts a 7-bit encoded length before the UTF-8 bytes, and
            // ReadString in the reader depends on that prefix.
            using (var bw = new BinaryWriter(memoryStreamMessage, Encoding.UTF8, false))
            {
                bw.Write(DaServiceBinaryDataPackagerVersion);
                bw.Write(SerializationGuid.ToByteArray());
                bw.Write(json);
            }

            // The writer has already closed the stream here, but MemoryStream.ToArray still
            // returns its contents after closing.
            inputData = memoryStreamMessage.ToArray();


            var memoryStreamPayload = new MemoryStream();
            using (var bw = new BinaryWriter(memoryStreamPayload, Encoding.UTF8, false))
            {
                // The flag goes first and is never compressed, so the reader can decide whether to
                // inflate before it touches the body.
                if (useCompression)
                    bw.Write((byte)0x01);
                else
                {
                    bw.Write((byte)0x00);
                }

                if (useCompression)
                {
                    using (var msCompressed = new MemoryStream())
                    {
                        // The DeflateStream must be disposed before msCompressed is read, because
                        // disposal flushes the final compressed block; reading earlier would yield
                        // truncated data.
                        using (var compressionStream = new DeflateStream(msCompressed, CompressionMode.Compress))
                            compressionStream.Write(inputData, 0, inputData.Length);

                        var compressedMessagePayload = msCompressed.ToArray();
                        // Write(byte[]) emits the raw bytes with no length prefix, so the reader
                        // treats everything after the flag as the body.
                        bw.Write(compressedMessagePayload);
                    }
                }
                else
                    bw.Write(inputData);
            }

            var messagePayload = memoryStreamPayload.ToArray();
            // The hash covers both the flag byte and the body, so a change to either makes the
            // reader's comparison fail.
            var md5MessagePayloadHash = MD5HashHelper.ComputeHash(new MemoryStream(messagePayload));


            var memoryStreamMessageBlob = new MemoryStream();
            using (var bw = new BinaryWriter(memoryStreamMessageBlob, Encoding.UTF8, false))
            {
                // The hash comes first because the reader takes the first 16 bytes as the hash and
                // everything after them as the payload.
                bw.Write(md5MessagePayloadHash);
                bw.Write(messagePayload);
            }

            return memoryStreamMessageBlob.ToArray();
        }

        /// <summary>
        /// Returns null for a null blob, fewer than 16 bytes, a hash mismatch, an empty payload, a
        /// payload too short for version and GUID, or a foreign GUID. Corrupt deflate data or a
        /// truncated string throws instead of returning null.
        /// </summary>
        public T DaServiceDeserializeFromEventRecord(byte[] binaryDataBlob)
        {
            if (binaryDataBlob == null)
                return default(T);

            using (var br = new BinaryReader(new MemoryStream(binaryDataBlob), Encoding.UTF8, false))
            {
                var bytesRemaining = binaryDataBlob.Length;

                if (bytesRemaining < 16)
                    return default(T);

                var md5HashFromBlob = br.ReadBytes(16);
                bytesRemaining -= 16;

                // Everything after the hash is the payload whose hash is checked next.
                var binaryDataBlobPayload = br.ReadBytes(bytesRemaining);

                var md5HashOfMessagePayload = MD5HashHelper.ComputeHash(new MemoryStream(binaryDataBlobPayload));

                if (!md5HashOfMessagePayload.SequenceEqual(md5HashFromBlob))
                    return default(T);

                using (var msMessagePayload = new MemoryStream(binaryDataBlobPayload))
                using (var brMessagePayload = new BinaryReader(msMessagePayload, Encoding.UTF8, false))
                {
                    // Catches a blob of exactly 16 bytes, which holds a hash but no flag byte.
                    if (bytesRemaining < 1)
                        return default(T);
                    var useCompression = brMessagePayload.ReadByte() == 0 ? false : true;
                    bytesRemaining -= 1;

                    if (useCompression)
                    {
                        // Inflation starts at offset 1 to skip the flag. The decompressed bytes
                        // replace the payload array, so the inner message then starts at offset 0.
                        using (var gzMessagePayload =
                            new DeflateStream(new MemoryStream(binaryDataBlobPayload, 1, bytesRemaining),
                                CompressionMode.Decompress))
                        using (var msMessagePayloadDecompressed = new MemoryStream())
                        {
                            gzMessagePayload.CopyTo(msMessagePayloadDecompressed);
                            binaryDataBlobPayload = msMessagePayloadDecompressed.ToArray();
                            bytesRemaining = binaryDataBlobPayload.Length;
                        }
                    }


                    // The offset is 0 after decompression and 1 for raw data, where the flag is
                    // still at the front. For example, a 24-byte raw payload is read from offset 1
                    // with 23 bytes remaining.
                    using (var msMessagePayload2 =
                        new MemoryStream(binaryDataBlobPayload, useCompression ? 0 : 1, bytesRemaining))
                    using (var brMessagePayload2 = new BinaryReader(msMessagePayload2))
                    {
                        if (bytesRemaining < 4)
                            return default(T);
                        // Reading the version only moves past it; the GUID is the only header
                        // value compared below.
                        var daServiceBinarySerializationPayloadVersion = brMessagePayload2.ReadInt32();
                        bytesRemaining -= 4;

                        if (bytesRemaining < 16)
                            return default(T);
                        var serializationGuid = new Guid(brMessagePayload2.ReadBytes(16));

                        // A blob written by a packager with another SerializationGuid yields null
                        // instead of a wrongly typed object.
                        if (serializationGuid != SerializationGuid)
                            return default(T);

                        bytesRemaining -= 16;
                        // ReadString reads the length prefix written by Write(string), then that
                        // many UTF-8 bytes.
                        var json = brMessagePayload2.ReadString();

                        return DeserializeObjectFromJSON(json);
                    }
                }
            }
        }
    }
}
