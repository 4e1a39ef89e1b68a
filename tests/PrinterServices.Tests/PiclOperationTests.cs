using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ME.MonitoringEngineShared;
using PICLSharp;
using PICLSharp.PropertyStructs.Picl;
using PiclNetworkPrinter;
using Xunit;

namespace PrinterServices.Tests
{
    /// <summary>
    /// PICL printer operations through the monitoring engine, the way piclBidirectionalInfo.ExecutePiclPrinterPropertyOperation
    /// runs them (GetPrinterProperty, SetGetPrinterProperty, GetDirectoryContents). piclBidirectionalInfo carries WPF colours in
    /// its signatures and does not load under Mono, so the steps of its ExecutePiclPrinterPropertyRequest are taken here on the
    /// engine's own query connection: start monitoring the printer, send the request once connected, then ask for the reply
    /// with the file-transfer query, which the engine answers with what the printer returned.
    /// </summary>
    [Collection("Monitoring engine")]
    public class PiclOperationTests
    {
        /// <summary>
        /// A key as "Component|CompoundKey", split back at '|', so the component must not contain
        /// '|'.
        /// </summary>
        private static readonly string UpgradeInProgress = PropertyKeys.UpgradeInProgressPropertyKey.ComponentKey.Component + "|" + PropertyKeys.UpgradeInProgressPropertyKey.CompoundKey;

        /// <summary>
        /// Set by the notification callbacks; reset before each request so a signal left from the
        /// previous one is not taken for this one.
        /// </summary>
        private readonly ManualResetEvent _statusAvailable = new ManualResetEvent(false);
        private readonly ManualResetEvent _responseAvailable = new ManualResetEvent(false);

        /// <summary>Sends one request as ExecutePiclPrinterPropertyRequest does; the reply when one is awaited.</summary>
        private PiclObject Execute(PiclQueryNotificationManager notifications, byte[] guid, PiclObject request, bool awaitReply)
        {
            var client = MonitoringEngineServiceClientFactory.MonitoringEngineServiceRunPiclQueryConnection;
            _statusAvailable.Reset();
            _responseAvailable.Reset();
            using (notifications.Run())
            {
                // requestId marks this monitoring request; it is matched in status replies, sent
                // with the query and used to stop.
                Assert.True(client.StartMonitoringNetworkPrinter("127.0.0.1", null, out var requestId));
                try
                {
                    ConnectionIdentifier connectionId = null;
                    // Status events can concern other requests or come before the connection is
                    // up, so waiting goes on until one for this request reports connected. Each
                    // wait is bounded at 20 seconds.
                    while (connectionId == null)
                    {
                        Assert.True(_statusAvailable.WaitOne(TimeSpan.FromSeconds(20)), "not connected");
                        ConnectionStatusEvent statusEvent;
                        // The queue is drained until it gives null; then the outer loop waits for
                        // the next signal.
                        while (connectionId == null && (statusEvent = notifications.GetNextConnectionStatusEvent(_statusAvailable)) != null)
                        {
                            client.QueryConnectionStatus(statusEvent.ConnectionId, out var statuses);
                            if (statuses != null && statuses.Any(s => s.ConnectionRequestId == requestId && s.IsConnected))
                            {
                                connectionId = statusEvent.ConnectionId;
                            }
                        }
                    }

                    // The request is sent only once connected, framed with the caller's GUID so a
                    // file-transfer request gets the file-transfer header.
                    Assert.True(client.RunPiclQuery(connectionId, requestId, request.ToByteArray<PiclObject>(guid)));
                    // A set request is sent without waiting for a reply; the Get that follows
                    // confirms it.
                    if (!awaitReply)
                    {
                        return null;
                    }

                    // The reply is fetched with a get request to the engine's file-transfer query
                    // component, whose GUID field carries the request id as text.
                    var replyQuery = new PiclObject { PropertyGetRequests = new List<PropertyGetRequest> { new PropertyGetRequest { Component = "MonitoringEngine.FileTransferQuery", GUID = requestId.ToString() } } };
                    Assert.True(client.RunPiclQuery(connectionId, requestId, replyQuery.ToByteArray<PiclObject>(guid)));
                    Assert.True(_responseAvailable.WaitOne(TimeSpan.FromSeconds(20)), "no reply");
                    // The reply bytes are a PICL frame, parsed like any other.
                    return PiclObjectHelper.ToPiclObject<PiclObject>(notifications.GetNextRunPiclQueryResponseEvent(_responseAvailable).PiclResponseAsBytes);
                }
                finally
                {
                    // Stopped in finally so a failed assert does not leave the printer monitored
                    // for the next request.
                    client.StopMonitoringPrinter(requestId);
                }
            }
        }

        private PropertyGetResponse Get(PiclQueryNotificationManager notifications, string key)
        {
            var parts = key.Split('|');
            var request = new PiclObject { PropertyGetRequests = new List<PropertyGetRequest> { new PropertyGetRequest { Component = parts[0], GUID = parts[1] } } };
            // One key asked, so exactly one response is expected.
            return Execute(notifications, PiclGuidIdentifier.JSON_Picl_GUID, request, true).PropertyGetResponses.Single();
        }

        [Fact]
        public void PropertyIsSetAndReadBackAndADirectoryIsListedThroughTheEngine()
        {
            // This folder serves as the printer's file store: an Archived folder and a
            // Lifetime.json file under /Store/Analytics.
            var filesFolder = Path.Combine(Path.GetTempPath(), "PrinterServices.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(filesFolder, "Store", "Analytics", "Archived"));
            File.WriteAllText(Path.Combine(filesFolder, "Store", "Analytics", "Lifetime.json"), "{}");

            // The monitoring engine reaches network PICL printers on its default port.
            using (var printer = new PiclPrinter("127.0.0.1", 9102, new Dictionary<string, string> { [UpgradeInProgress] = "False" }, filesFolder))
            {
                printer.Start();
                try
                {
                    var notifications = new PiclQueryNotificationManager(() => _statusAvailable.Set(), () => _responseAvailable.Set());
                    Assert.True(MonitoringEngineServiceClientFactory.CreatePiclQueryMonitoringEngineServiceConnection("PrinterServices.Tests", "PiclQuery", notifications));

                    var before = Get(notifications, UpgradeInProgress);
                    Assert.Equal("False", before.Value);
                    Assert.Equal(PropertyGetResponse.Successful, before.Status);

                    var parts = UpgradeInProgress.Split('|');
                    Execute(notifications, PiclGuidIdentifier.JSON_Picl_GUID, new PiclObject { PropertySetRequests = new List<PropertySetRequest> { new PropertySetRequest(parts[0], parts[1], "True") } }, false);
                    // Reading it back shows the printer kept the value.
                    Assert.Equal("True", Get(notifications, UpgradeInProgress).Value);

                    // The browse reply comes back as a single property value.
                    var listing = Execute(notifications, PiclGuidIdentifier.JSON_PiclFileTransfer_GUID, new PiclObject { DirectoryBrowseRequest = new DirectoryBrowseRequestStructure("/Store/Analytics") }, true).PropertyGetResponses.Single();
                    // Entries are full paths joined by '*': here the Archived folder and
                    // Lifetime.json.
                    Assert.Equal("/Store/Analytics/Archived*/Store/Analytics/Lifetime.json", listing.Value);
                    Assert.Equal(PropertyGetResponse.Successful, listing.Status);
                }
                finally
                {
                    // The folder is removed even when an assert fails; the printer is disposed
                    // afterwards by its using.
                    Directory.Delete(filesFolder, true);
                }
            }
        }
    }
}
