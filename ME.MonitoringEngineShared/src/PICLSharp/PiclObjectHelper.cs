/*
 * Frames a message object into bytes and parses such bytes back, and has a few serialization
 * utilities. The framed layout is the identifier bytes, then a 4-byte length, then UTF-8 JSON
 * starting at PiclPacket.Offset.PiclResponsePayload. ToByteArray writes that layout. ToPiclObject
 * reads the length at PiclPacket.Offset.Size and deserializes exactly that many JSON bytes.
 * CopyToPiclObject first trims a buffer to a known size and then parses it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace PICLSharp
{
    [DataContract]
    public class PiclObjectHelper
    {
        /// <summary>
        /// Checks whether valueComparedTo appears in withEmbeddedValue starting at
        /// embeddedValueOffset. An empty valueComparedTo always matches. The caller must make sure
        /// offset plus length fits in the buffer, or an index exception is thrown.
        /// </summary>
        public static bool CompareByteArrays(byte[] withEmbeddedValue, int embeddedValueOffset, byte[] valueComparedTo)
        {
            for(int i=0; i < valueComparedTo.Length; i++ ) 
            {
                if (withEmbeddedValue[i + embeddedValueOffset] != valueComparedTo[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Frames this envelope as its own type (PiclObject or PiclLiteObject).
        /// </summary>
        public byte[] ToByteArray(byte[] identifierGuid)
        {
            return this is PiclLiteObject ? ToByteArray<PiclLiteObject>(identifierGuid) : ToByteArray<PiclObject>(identifierGuid);
        }
        /// <summary>
        /// T must be the object's own contract type. The JSON is written first, at the payload
        /// offset, so its length is known. The stream is then rewound to fill in the header. For
        /// example, 120 bytes of JSON give a length field of 120 and a total array of payload
        /// offset plus 120. The layout assumes that the identifier length plus 4 equals the payload
        /// offset.
        /// </summary>
        public byte[] ToByteArray<T>(byte[] identifierGuid)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            using (MemoryStream stream = new MemoryStream())
            {
                // reserve space for the guid and the length
                stream.Position = (int)PiclPacket.Offset.PiclResponsePayload;

                // Write the json data after the guid and message length location
                serializer.WriteObject(stream, this);

                // calc the size of json data
                int piclMessageByteSize = (int)(stream.Position - (int)PiclPacket.Offset.PiclResponsePayload);

                // Go back to the start to add the guid and msg length
                stream.Position = 0;

                // write the guid
                stream.Write(identifierGuid, 0 , identifierGuid.Length);

                // write the message length
                byte[] fileSize32 = BitConverter.GetBytes(piclMessageByteSize);
                // BitConverter writes the length in the machine's byte order. ToPiclObject reads
                // it back with the same converter.
                stream.Write(fileSize32, 0, fileSize32.Length);

                // return the byte array
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Returns default(T) when the stored length is negative or larger than the bytes that
        /// follow the payload offset. For example, a 100-byte buffer whose length field says 200 is
        /// rejected without being deserialized. Malformed JSON within a valid length still throws
        /// from ReadObject.
        /// </summary>
        public static T ToPiclObject<T>(byte[] buffer)
        {
            // Check message length
            byte[] messageLengthBuff = new byte[4];
            Buffer.BlockCopy(buffer, (int)PiclPacket.Offset.Size, messageLengthBuff, 0, 4);
            int jsonMessageLength = BitConverter.ToInt32(messageLengthBuff, 0);
            if(jsonMessageLength < 0 || jsonMessageLength > buffer.Length - (int)PiclPacket.Offset.PiclResponsePayload)
            {
                return default;
            }

            // Deserialize
            MemoryStream jsonStream = new MemoryStream(buffer, (int)PiclPacket.Offset.PiclResponsePayload, jsonMessageLength);
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            // Writes the JSON text to the debug output as ASCII before it is parsed.
            System.Diagnostics.Debug.WriteLine(Encoding.ASCII.GetString(jsonStream.ToArray()));
            return (T)ser.ReadObject(jsonStream);
        }
        /// <summary>
        /// Parses only the first piclRequestByteSize bytes, so any trailing bytes in a larger
        /// receive buffer cannot affect the length check. A size larger than the buffer makes
        /// BlockCopy throw.
        /// </summary>
        public static T CopyToPiclObject<T>(byte[] buffer, int piclRequestByteSize)
        {
            // make a copy of the data to remove any trailing bytes

            byte[] copyPiclRequest = new byte[piclRequestByteSize];
            Buffer.BlockCopy(buffer, 0, copyPiclRequest, 0, piclRequestByteSize);

            return ToPiclObject<T>(copyPiclRequest);
        }

        /// <summary>
        /// Produces XML text using the object's runtime type, not T. A null argument throws when
        /// GetType is called.
        /// </summary>
        public static string SerializeObject<T>(T toSerialize)
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(toSerialize.GetType());

            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, toSerialize);
                return textWriter.ToString();
            }
        }
        /// <summary>
        /// A null argument gives the literal text "null". Otherwise the JSON contract is built from
        /// T, not the runtime type, and the output is decoded as UTF-8.
        /// </summary>
        public static string SerializeObjectToJson<T>(T toSerialize)
        {
            if (toSerialize == null)
            {
                return "null";
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, toSerialize);
                return Encoding.UTF8.GetString(stream.ToArray());
            }

        }
    }
}
