using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ME.MonitoringEngine;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using Xunit;

namespace MonitoringEngine.Tests
{
    public class DeliveryTests
    {
        const string PrintSpooler = "90AF7DE7-6DB1-45AF-A46F-C66605612E61";
        const string AllJobsGroup = "D3BDA7E5-BDC4-46E4-85F9-286A2602048D";

        static DeviceRecord Job(string name, string status)
        {
            return new DeviceRecord(PrintSpooler, AllJobsGroup + ":" + name, string.Empty, name, status);
        }

        [Fact]
        public void PrintJobsListKeepsReportedJobsAndDropsFailedOnes()
        {
            var list = new PrintJobsList();
            list.Update(new[] { Job("J1", "Successful"), Job("J2", "Successful"), new DeviceRecord("OtherComponent", AllJobsGroup + ":J3", string.Empty, "J3", "Successful") });
            Assert.Equal(new[] { "J1", "J2" }, list.PrintJobs.Keys);

            list.Update(new[] { Job("J1", "Property No Longer Available") });
            Assert.Null(list.Find("J1"));
            Assert.NotNull(list.Find("J2"));
        }

        [Fact]
        public void ApplicationNotificationManagerQueuesConnectionIdsAndWakesOnlyOnFirst()
        {
            var manager = new ApplicationNotificationManager();
            var wakeUps = 0;
            manager.DeviceRecordsAvailableHandler = () => wakeUps++;
            var client = new AppDomainClientIdentifier(Guid.NewGuid(), 1);
            var first = new ConnectionIdentifier(Guid.NewGuid(), 2, ConnectionBehavior.Once);
            var second = new ConnectionIdentifier(Guid.NewGuid(), 3, ConnectionBehavior.Once);

            manager.HandleEvent(DeviceRecordsAvailableEvent.EventIdentifier, DeviceRecordsAvailableEvent.EventIdentifierTypeId, new DeviceRecordsAvailableEvent(client, first).Serialize());
            manager.HandleEvent(DeviceRecordsAvailableEvent.EventIdentifier, DeviceRecordsAvailableEvent.EventIdentifierTypeId, new DeviceRecordsAvailableEvent(client, second).Serialize());
            manager.HandleEvent(DeviceRecordsAvailableEvent.EventIdentifier, "UnknownTypeId", new DeviceRecordsAvailableEvent(client, second).Serialize());

            Assert.Equal(1, wakeUps);
            using (var wake = new ManualResetEvent(true))
            {
                Assert.Equal(first, manager.GetNextDeviceRecordsAvailableConnectionId(wake));
                Assert.Equal(second, manager.GetNextDeviceRecordsAvailableConnectionId(wake));
                Assert.Null(manager.GetNextDeviceRecordsAvailableConnectionId(wake));
                Assert.False(wake.WaitOne(0));
            }
        }

        [Fact]
        public void PiclQueryNotificationManagerDropsEventsOutsideARun()
        {
            var responses = 0;
            var manager = new PiclQueryNotificationManager(() => { }, () => responses++);
            var requestId = new ConnectionIdentifier(Guid.NewGuid(), 7, ConnectionBehavior.DirectQuery);
            var json = new RunPiclQueryResponseEvent(requestId, new byte[] { 1, 2, 3 }).Serialize();

            manager.HandleEvent(RunPiclQueryResponseEvent.EventIdentifier, RunPiclQueryResponseEvent.EventIdentifierTypeId, json);
            using (manager.Run())
            using (var wake = new ManualResetEvent(true))
            {
                Assert.Null(manager.GetNextRunPiclQueryResponseEvent(wake));
                manager.HandleEvent(RunPiclQueryResponseEvent.EventIdentifier, RunPiclQueryResponseEvent.EventIdentifierTypeId, json);

                Assert.Equal(1, responses);
                var queued = manager.GetNextRunPiclQueryResponseEvent(wake);
                Assert.Equal(requestId, queued.ConnectionRequestId);
                Assert.Equal(new byte[] { 1, 2, 3 }, queued.PiclResponseAsBytes);
            }
        }

        // A polled upgrade status is spliced into the next single response of the printer that sent it, not of another.
        [Fact]
        public void PolledUpgradeStatusGoesIntoTheNextResponseOfItsOwnPrinterOnly()
        {
            var process = typeof(MonitoringEngineService).GetMethod("ProcessPiclPacketResponse", BindingFlags.NonPublic | BindingFlags.Static);
            var first = new DefaultConnectionContext(new ConnectionIdentifier(Guid.NewGuid(), 1, ConnectionBehavior.Standard));
            var second = new DefaultConnectionContext(new ConnectionIdentifier(Guid.NewGuid(), 2, ConnectionBehavior.Standard));
            Func<ConnectionContext, string, string, string, string> receive = (connection, component, guid, value) =>
            {
                var piclObject = new PiclObject { PropertyGetResponses = new List<PropertyGetResponse> { new PropertyGetResponse { Component = component, GUID = guid, Value = value, Status = "Successful" } } };
                var args = new object[] { connection, piclObject, piclObject.ToByteArray(PiclGuidIdentifier.JSON_Picl_GUID) };
                process.Invoke(null, args);
                return PiclObjectHelper.ToPiclObject<PiclObject>((byte[])args[2]).PropertyGetResponses[0].Value;
            };
            var upgradeInProgress = PropertyKeys.UpgradeInProgressPropertyKey;

            receive(first, upgradeInProgress.ComponentKey.Component, upgradeInProgress.CompoundKey, "upgrading");

            Assert.Equal("own", receive(second, PrintSpooler, AllJobsGroup + ":J1", "own"));
            Assert.Equal("upgrading", receive(first, PrintSpooler, AllJobsGroup + ":J1", "own"));
        }

        // A V8-bootloader upgrade file reaches the USB transport after its download request, even while the write task
        // has sent nothing yet.
        [Fact]
        public void UsbUpgradeFileGoesOutAfterItsDownloadRequest()
        {
            var file = Path.Combine(Path.GetTempPath(), "I4311_" + Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(file, new byte[] { 0xAA, 0xBB, 0xCC });
            try
            {
                var usb = new UsbConnectionContext(new ConnectionIdentifier(Guid.NewGuid(), 1, ConnectionBehavior.Standard), new object(), 1, 2, "S1", "1", false, true, false, false);
                var transport = new MemoryStream();
                typeof(UsbConnectionContext).GetProperty("BcsUsbStream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(usb, transport);
                var request = new PiclObject { FileDownloadRequest = new FileDownloadRequestStructure(file, "/upgrade", 3, "MD5", "0") };

                usb.SendPiclRequest(request.ToByteArray(PiclGuidIdentifier.JSON_Picl_GUID));

                var sent = transport.ToArray();
                Assert.True(PiclObjectHelper.CompareByteArrays(sent, 0, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID));
                Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, sent.Skip(sent.Length - 3));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
