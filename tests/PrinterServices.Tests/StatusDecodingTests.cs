using System;
using GardeTor;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.BeldeRix;
using PrintEngine.PrinterServices.SyranexJ4000;
using Status2000;
using Xunit;

namespace PrinterServices.Tests
{
    public class StatusDecodingTests
    {
        [Fact]
        public void J5000TagDataIsDecodedOnlyWhenTheTagIsValid()
        {
            var rfid = new byte[19];
            rfid[0] = 0x81;      // valid tag
            rfid[2] = 1;         // die cut
            BitConverter.GetBytes((ushort)4000).CopyTo(rfid, 4);
            BitConverter.GetBytes((ushort)2000).CopyTo(rfid, 6);
            BitConverter.GetBytes((ushort)125).CopyTo(rfid, 8);
            BitConverter.GetBytes((ushort)500).CopyTo(rfid, 11);
            BitConverter.GetBytes(1234567).CopyTo(rfid, 13);
            BitConverter.GetBytes((ushort)321).CopyTo(rfid, 17);
            var data = new BeldeRixData();

            data.Refresh(new TorlafenStatus { RfidData = rfid });

            Assert.True(data.IsDieCut);
            Assert.False(data.IsContinuous);
            Assert.Equal(4000, data.LabelWidth);
            Assert.Equal(2000, data.LabelHeight);
            Assert.Equal(125, data.XGap);
            Assert.Equal(500, data.TotalLabelQuantity);
            Assert.Equal(321, data.RemainingLabelQuantity);
            Assert.Equal("1234567", data.GetYNumberString());
            Assert.NotNull(data.TorlafenStatus);

            rfid[0] = 0x80;
            data.Refresh(new TorlafenStatus { RfidData = rfid });
            Assert.Equal(0, data.LabelWidth);
            Assert.Equal("0", data.GetYNumberString());
        }

        [Fact]
        public void J4000StatusGivesMediaSensorZonesAndCartridge()
        {
            var zones = new[] { new J4000ZoneInfo { width = 100, height = 50 }, new J4000ZoneInfo() };
            var status = new J4000Status
            {
                dataValid = 0x81, mediaType = 0x04, labelWidth = 2000, labelHeight = 1000, linerWidth = 2250,
                vgap = 125, labelsAcross = 2, yNumber = 7654321, totalQuantity = 900, remainingQuantity = 450,
                senseTypeBits = (byte)SensorType.Gap, CartridgeType = 0x20, zoneCount = 1, zoneInfo = zones
            };
            var data = new SyranexJ4000Data();

            data.Refresh(status);

            Assert.True(data.IsDieCut);
            Assert.False(data.IsContinuous);
            Assert.Equal(2000, data.LabelWidth);
            Assert.Equal(2250, data.LinerWidth);
            Assert.Equal(2, data.LabelsAcross);
            Assert.Equal("7654321", data.GetYNumberString());
            Assert.Equal(SensorType.Gap, data.SensorType);
            Assert.Equal(CartridgeType.StandardSyranex, data.GetCartridgeType());
            Assert.Equal(100, Assert.Single(data.Zones).width);

            status.mediaType = 0;
            status.CartridgeType = 0;
            data.Refresh(status);
            Assert.True(data.IsContinuous);
            Assert.Equal(CartridgeType.Unknown, data.GetCartridgeType());
        }
    }
}
