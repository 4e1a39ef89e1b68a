using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DaEventViewerRuntime;
using DaEventViewerRuntime.SharedState;
using DaEventViewerRuntime.UI;
using Newtonsoft.Json;
using TORVOVO.DataPipeline.App.Channels;
using Xunit;

namespace DataAutomation.Tests.DaEventViewerRuntime
{
    public class BinaryDataPackagerTests
    {
        /// <summary>
        /// Two trigger flags are combined so the round trip checks a multi-flag value, and reprint
        /// info is nested inside the record.
        /// </summary>
        private static DaServiceLogRecord NewRecord()
        {
            var reprint = new DaServiceReprintRequestInfo(Guid.NewGuid(), 3, "R-17", 1002, Guid.NewGuid(), "Printer A",
                new DateTime(2024, 5, 6, 7, 8, 9));
            return new DaServiceLogRecord("Job printed", new DateTime(2024, 5, 6, 7, 8, 10),
                NotificationTrigger.DataAutomationLabelPrintSucceeded | NotificationTrigger.ReprintJobSucceeded,
                1002, "Channel 3", Guid.NewGuid(), "Printer A", "R-17", reprint, "trace");
        }

        [Fact]
        public void LogRecordRoundTripsThroughTheCompressedEventPayload()
        {
            var record = NewRecord();

            var blob = record.SerializeToDaServiceBinaryData();
            var back = DaServiceLogRecord.DeserializeFromDaServiceBinaryData(blob);

            // 16-byte MD5 of everything after it, then the compression flag.
            var payload = blob.Skip(16).ToArray();
            using (var md5 = MD5.Create())
                Assert.Equal(md5.ComputeHash(payload), blob.Take(16).ToArray());
            // A flag byte of 1 marks a compressed payload, which is what the default serialization
            // produces.
            Assert.Equal(1, payload[0]);

            Assert.Equal(record.Description, back.Description);
            Assert.Equal(record.TimeStamp, back.TimeStamp);
            Assert.Equal(record.NotificationTrigger, back.NotificationTrigger);
            Assert.Equal(record.ChannelNumber, back.ChannelNumber);
            Assert.Equal(record.ChannelGuid, back.ChannelGuid);
            Assert.Equal(record.ExceptionDetails, back.ExceptionDetails);
            Assert.Equal(record.ReprintInfo.ReprintGuid, back.ReprintInfo.ReprintGuid);
            Assert.Equal(record.ReprintInfo.DateTimeOfPrint, back.ReprintInfo.DateTimeOfPrint);
        }

        [Fact]
        public void SharedStateRoundTripsAndIsNotReadAsALogRecord()
        {
            var state = new DaServiceSharedState(new List<DaServiceChannelState>
            {
                new DaServiceChannelState("Channel 1", ChannelState.Running, 1000, Guid.NewGuid().ToString())
            });

            var blob = state.SerializeToDaServiceBinaryData();

            var back = DaServiceSharedState.DeserializeFromDaServiceBinaryData(blob);
            Assert.Equal(ChannelState.Running, back.ChannelStates.Single().ChannelState);
            // Another type's Guid is rejected.
            Assert.Null(DaServiceLogRecord.DeserializeFromDaServiceBinaryData(blob));
        }

        [Fact]
        public void CorruptOrShortBlobsGiveNull()
        {
            var blob = NewRecord().SerializeToDaServiceBinaryData();
            // Flipping the last byte breaks the MD5 check, so the result is null rather than an
            // exception.
            blob[blob.Length - 1] ^= 0xFF;

            Assert.Null(DaServiceLogRecord.DeserializeFromDaServiceBinaryData(blob));
            // Ten bytes cannot even hold the 16-byte hash. Null input also gives null.
            Assert.Null(DaServiceLogRecord.DeserializeFromDaServiceBinaryData(new byte[10]));
            Assert.Null(DaServiceLogRecord.DeserializeFromDaServiceBinaryData(null));
        }

        /// <summary>
        /// A minimal string packager that reaches the uncompressed path. Its Guid must differ from
        /// the other packagers' Guids, since a payload carrying another type's Guid is rejected.
        /// </summary>
        private class TextPackager : DaServiceBinaryDataPackager<string>
        {
            protected override Guid SerializationGuid => new Guid("0b1c2d3e-4f50-6172-8394-a5b6c7d8e9f0");
            protected override string SerializeObjectToJSON(string value) => JsonConvert.SerializeObject(value);
            protected override string DeserializeObjectFromJSON(string json) => JsonConvert.DeserializeObject<string>(json);
        }

        [Fact]
        public void UncompressedPayloadCarriesAZeroFlagAndReadsBack()
        {
            var packager = new TextPackager();

            // The non-ASCII character also checks that text encoding survives the round trip.
            var blob = packager.DaServiceSerializeToBinaryEventRecordData("äbc", useCompression: false);

            // Byte 16 is the first byte after the hash, the compression flag.
            Assert.Equal(0, blob[16]);
            Assert.Equal("äbc", packager.DaServiceDeserializeFromEventRecord(blob));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(55)]
        [InlineData(56)]
        [InlineData(64)]
        [InlineData(1000)]
        [InlineData(0x40000 + 130)]
        public void Md5HelperMatchesTheFrameworkMd5(int length)
        {
            var data = new byte[length];
            // Seeding Random with the length makes each case's data repeatable.
            new Random(length).NextBytes(data);

            using (var md5 = MD5.Create())
                Assert.Equal(md5.ComputeHash(data), MD5HashHelper.ComputeHash(new MemoryStream(data)));
        }
    }
}
