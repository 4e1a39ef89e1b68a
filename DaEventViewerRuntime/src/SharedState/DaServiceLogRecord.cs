/*
 * Builds service log records from Windows EventRecord entries. Property 0 of the entry supplies
 * display text. Property 1, when it holds a byte array, is unpacked by the nested packager into a
 * record that was serialized as JSON. After that, the session guid, creation time and level taken
 * from the EventRecord are written over the result. SerializeToDaServiceBinaryData produces the
 * compressed blob that the reading path accepts, with this type's fixed guid given to the
 * packager.
 */
using DaEventViewerRuntime.UI;
using Newtonsoft.Json;
using System;
using System.Diagnostics.Eventing.Reader;

namespace DaEventViewerRuntime.SharedState
{
    public class DaServiceLogRecord : ISessionGuid
    {
        /// <summary>
        /// Supplied to the packager base as SerializationGuid whenever a record is serialized or
        /// deserialized.
        /// </summary>
        private static readonly Guid DaServiceLogRecordGuid = new Guid("8bcb218e-13e5-4bba-9565-376c62610bf2");
        private const int DaServiceLogRecordVersion = 1;

        public DaServiceLogRecord(string description, DateTime timestamp,
                                  NotificationTrigger notificationTrigger, uint channelNumber, string channelName, Guid channelGuid, string printerName, string reprintCode,
                                  DaServiceReprintRequestInfo reprintInfo = null, string exceptionDetails = null)
        {
            Description = description;
            TimeStamp = timestamp;
            NotificationTrigger = notificationTrigger;
            ChannelGuid = channelGuid;
            ChannelNumber = channelNumber;
            ChannelName = channelName;
            PrinterName = printerName;
            ReprintCode = reprintCode;
            ReprintInfo = reprintInfo;
            ExceptionDetails = exceptionDetails;
        }

        // Only needed to create default empty item
        private DaServiceLogRecord()
        {
        }

        /// <summary>
        /// Always reports Success. Because Create returns null for an entry with no properties, the
        /// success result can carry a null record.
        /// </summary>
        public static EventViewerResult<DaServiceLogRecord> CreateEventViewerRecordFromEventRecord(Guid sessionGuid, EventRecord eventRecord)
        {
            return EventViewerResult<DaServiceLogRecord>.Success(Create(sessionGuid, eventRecord));
        }


        public static DaServiceLogRecord Create(Guid sessionGuid, EventRecord eventRecord)
        {
            System.Collections.Generic.IList<EventProperty> localProperties = eventRecord.Properties;
            // Returns null when the entry has no properties, so callers of Create must handle a
            // null record.
            if (localProperties == null || localProperties.Count < 1)
            {
                return null;
            }

            DaServiceLogRecord daServiceLogRecord = null;

            string description;
            // The blob is only read when a second property exists and is a byte array. In any
            // other case, or when deserialization returns null, an empty record is used and its
            // JSON-backed fields keep their defaults.
            if (localProperties.Count > 1)
            {
                byte[] binaryData = localProperties[1].Value as byte[];
                if (binaryData != null)
                {
                    daServiceLogRecord = DeserializeFromDaServiceBinaryData(binaryData);
                }
            }

            if (daServiceLogRecord == null)
            {
                daServiceLogRecord = new DaServiceLogRecord(); // special for watchdog
            }

            // These values are set after deserialization, so they override anything in the blob.
            // SessionGuid and EventViewerDetails are JsonIgnore, so they only ever come from here.
            daServiceLogRecord.SessionGuid = sessionGuid;
            daServiceLogRecord._timeStampEventRecordCreated = eventRecord.TimeCreated;
            daServiceLogRecord.ErrorLevel = eventRecord.Level;
            daServiceLogRecord.ErrorLevelDisplayName = eventRecord.LevelDisplayName;
            // Yields null when property 0 is not a string.
            description = localProperties[0].Value as string;
            daServiceLogRecord.EventViewerDetails = description;

            return daServiceLogRecord;
        }

        /// <summary>
        /// Null until Create copies TimeCreated, which can itself be null.
        /// </summary>
        private DateTime? _timeStampEventRecordCreated = null;

        [JsonProperty]
        public string Description { get; private set; }

        [JsonProperty]
        public Guid ChannelGuid { get; private set; }

        [JsonProperty]
        public uint ChannelNumber { get; private set; }

        [JsonProperty]
        public string ChannelName { get; private set; }

        [JsonProperty]
        public string PrinterName { get; private set; }

        [JsonProperty]
        public string ErrorLevelDisplayName { get; private set; }
        
        [JsonProperty]
        public int? ErrorLevel { get; private set; }
        
        [JsonProperty]
        public DateTime TimeStamp { get; private set; }

        [JsonIgnore]
        public string TimeStampEventRecordCreated
        {
            get
            {
                // Formats with DateTime.ToString using the current culture, and returns "?" when
                // no creation time was recorded.
                if (_timeStampEventRecordCreated.HasValue)
                {
                    return _timeStampEventRecordCreated.Value.ToString();
                }
                return "?";
            }
        }

        [JsonProperty]
        public NotificationTrigger NotificationTrigger { get; private set; }

        /// <summary>
        /// No constructor sets this, so it only gets a value from JSON.
        /// </summary>
        [JsonProperty]
        public Guid CorrelationGuid { get; private set; }

        [JsonIgnore]
        public Guid SessionGuid { get; private set; }

        [JsonProperty]
        public string ReprintCode { get; private set; }

        [JsonProperty]
        public DaServiceReprintRequestInfo ReprintInfo { get; private set; }

        [JsonProperty]
        public string ExceptionDetails { get; private set; }

        //  following not in json

        [JsonIgnore]
        public string EventViewerDetails { get; private set; } // reconstructed for display & possible reprint to Windows Event Viewer

        /// <summary>
        /// A new packager is created for each call, and it returns whatever the base decoding
        /// produces.
        /// </summary>
        public static DaServiceLogRecord DeserializeFromDaServiceBinaryData(byte[] binaryDataBlob)
        {
            DaServiceLogRecordBinaryDataPackager<DaServiceLogRecord> binaryDataPackager =
                new DaServiceLogRecordBinaryDataPackager<DaServiceLogRecord>();
            return binaryDataPackager.DaServiceDeserializeFromEventRecord(binaryDataBlob);
        }

        public byte[] SerializeToDaServiceBinaryData()
        {
            DaServiceLogRecordBinaryDataPackager<DaServiceLogRecord> binaryDataPackager =
                new DaServiceLogRecordBinaryDataPackager<DaServiceLogRecord>();
            // Always requests compression.
            return binaryDataPackager.DaServiceSerializeToBinaryEventRecordData(this, useCompression: true);
        }

        /// <summary>
        /// Connects the shared packager base to this type's fixed guid and to default Json.NET
        /// serialization of T.
        /// </summary>
        private class DaServiceLogRecordBinaryDataPackager<T> : DaServiceBinaryDataPackager<T> where T : class
        {
            protected override Guid SerializationGuid => DaServiceLogRecordGuid;

            protected override T DeserializeObjectFromJSON(string jsonToDeserialize)
            {
                return JsonConvert.DeserializeObject<T>(jsonToDeserialize);
            }

            protected override string SerializeObjectToJSON(T objectToSerialize)
            {
                return JsonConvert.SerializeObject(objectToSerialize);
            }
        }
    }
}
