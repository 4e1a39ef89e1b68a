/*
 * Turns an event record into a snapshot of channel states. It reads the record's second property
 * as a binary blob through a nested packager, which unwraps it and parses the JSON inside with
 * Newtonsoft. The first property is kept as display text, and the caller's session guid is
 * attached after parsing, since neither is part of the JSON. Serializing goes back through the
 * same packager with compression turned on.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;

namespace DaEventViewerRuntime.SharedState
{
    /// <summary>
    /// A snapshot of the channels' states, read from the binary payload of an event record.
    /// </summary>
    public class DaServiceSharedState : ISessionGuid
    {
        private static readonly Guid DaServiceSharedStateGuid = new Guid("e07e566d-74f3-43f8-bbb4-a95271fa54ec");
        private const int DaServiceSharedStateVersion = 1;

        public static EventViewerResult<DaServiceSharedState> CreateEventViewerRecordFromEventRecord(Guid sessionGuid, EventRecord eventRecord)
        {
            // Reports success whatever Create returns, so the wrapped value is null when the
            // payload is missing or cannot be read.
            return EventViewerResult<DaServiceSharedState>.Success(Create(sessionGuid, eventRecord));
        }

        /// <summary>
        /// Unlike a log record, this returns null when the binary payload is missing or cannot be
        /// read, so callers get either a full state or nothing.
        /// </summary>
        public static DaServiceSharedState Create(Guid sessionGuid, EventRecord eventRecord)
        {
            System.Collections.Generic.IList<EventProperty> localProperties = eventRecord.Properties;
            if (localProperties == null || localProperties.Count < 1)
            {
                return null;
            }

            DaServiceSharedState daServiceSharedState = null;

            // Property 0 holds the formatted description and property 1 holds the blob, so a
            // record with a single property yields null.
            if (localProperties.Count > 1)
            {
                byte[] binaryData = localProperties[1].Value as byte[];
                if (binaryData != null)
                {
                    daServiceSharedState = DeserializeFromDaServiceBinaryData(binaryData);
                }
            }

            if (daServiceSharedState == null)
            {
                return null;
            }

            // These are set here because they are marked JsonIgnore and so never come back from
            // the JSON.
            daServiceSharedState.SessionGuid = sessionGuid;
            // The as cast leaves the details null when property 0 is not a string.
            string formattedEventDescription = localProperties[0].Value as string;
            daServiceSharedState.EventViewerDetails = formattedEventDescription;

            return daServiceSharedState;
        }

        public static DaServiceSharedState DeserializeFromDaServiceBinaryData(byte[] binaryDataBlob)
        {
            DaServiceSharedStateBinaryDataPackager<DaServiceSharedState> binaryDataPackager =
                new DaServiceSharedStateBinaryDataPackager<DaServiceSharedState>();
            return binaryDataPackager.DaServiceDeserializeFromEventRecord(binaryDataBlob);
        }

        public byte[] SerializeToDaServiceBinaryData()
        {
            DaServiceSharedStateBinaryDataPackager<DaServiceSharedState> binaryDataPackager =
                new DaServiceSharedStateBinaryDataPackager<DaServiceSharedState>();
            // Compression is asked for only here; the deserializing call passes no such flag to
            // the packager.
            return binaryDataPackager.DaServiceSerializeToBinaryEventRecordData(this, useCompression: true);
        }

        /// <summary>
        /// Newtonsoft builds instances through this constructor, and the JsonProperty attributes on
        /// the private setters also let it fill those properties.
        /// </summary>
        [JsonConstructor]
        public DaServiceSharedState(List<DaServiceChannelState> daChannelStateList, int version = DaServiceSharedStateVersion)
        {
            Version = version;
            ChannelStateList = daChannelStateList;
        }

        [JsonProperty]
        public int Version { get; private set; }

        /// <summary>
        /// This list is private but still serialized; callers see it only through ChannelStates.
        /// </summary>
        [JsonProperty]
        private List<DaServiceChannelState> ChannelStateList { get; set; }

        [JsonIgnore]
        public IEnumerable<DaServiceChannelState> ChannelStates
        {
            get
            {
                // Because this is an iterator, a null ChannelStateList throws only once
                // enumeration starts, not when the property is read.
                foreach (DaServiceChannelState item in ChannelStateList)
                {
                    yield return item;
                }
            }
        }

        [JsonIgnore]
        public string EventViewerDetails { get; private set; } // reconstructed for display & possible reprint to Windows Event Viewer

        [JsonIgnore]
        public Guid SessionGuid { get; private set; }

        private class DaServiceSharedStateBinaryDataPackager<T> : DaServiceBinaryDataPackager<T> where T : class
        {
            protected override Guid SerializationGuid => DaServiceSharedStateGuid;

            protected override T DeserializeObjectFromJSON(string jsonToDeserialize)
            {
                // Uses the default Newtonsoft settings, so Version and the private
                // ChannelStateList round-trip through their JsonProperty attributes.
                return JsonConvert.DeserializeObject<T>(jsonToDeserialize);
            }

            protected override string SerializeObjectToJSON(T objectToSerialize)
            {
                return JsonConvert.SerializeObject(objectToSerialize);
            }
        }

    }
}
