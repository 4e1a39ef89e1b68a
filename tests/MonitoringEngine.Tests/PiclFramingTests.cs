using System;
using System.Collections.Generic;
using System.Linq;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using Xunit;

namespace MonitoringEngine.Tests
{
    public class PiclFramingTests
    {
        [Fact]
        public void PropertyGetRequestsSurviveFramingAndParsing()
        {
            var request = new PiclObject
            {
                PropertyGetRequests = new List<PropertyGetRequest>
                {
                    new PropertyGetRequest("Component-A", "Group:One"),
                    new PropertyGetRequest("Component-B", "Group:Two")
                }
            };

            var frame = request.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID);

            // The header is the 16-byte format GUID followed by a 4-byte length in machine byte
            // order.
            Assert.Equal(PiclGuidIdentifier.JSON_Picl_GUID, frame.Take(16).ToArray());
            // The length counts only the payload after the 20-byte header, so it is the frame size
            // less 20.
            Assert.Equal(frame.Length - 20, BitConverter.ToInt32(frame, 16));
            var parsed = PiclObjectHelper.ToPiclObject<PiclObject>(frame);
            Assert.Equal(new[] { "Component-A|Group:One", "Component-B|Group:Two" }, parsed.PropertyGetRequests.Select(r => r.Component + "|" + r.GUID));
            // A request list left unset comes back null, not empty.
            Assert.Null(parsed.PropertySetRequests);
        }

        [Fact]
        public void FrameInALargerReceiveBufferIsReadToItsLengthAndAnOverlongLengthGivesNull()
        {
            var frame = new PiclObject { GetAllProperties = true }.ToByteArray<PiclObject>(PiclGuidIdentifier.JSON_Picl_GUID);
            var receiveBuffer = new byte[frame.Length + 50];
            Buffer.BlockCopy(frame, 0, receiveBuffer, 0, frame.Length);

            // Only the first frame.Length bytes are read, so the 50 trailing bytes of the buffer
            // do not matter.
            Assert.True(PiclObjectHelper.CopyToPiclObject<PiclObject>(receiveBuffer, frame.Length).GetAllProperties);
            // One byte short of what the length field promises gives null, not an exception.
            Assert.Null(PiclObjectHelper.ToPiclObject<PiclObject>(frame.Take(frame.Length - 1).ToArray()));
        }
    }
}
