using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.PrinterCommunications;
using TELRALOR.Common.Objects.Constants;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.PrinterCommunications.SerializationObjects;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;


namespace TELRALOR.Common.PrinterCommunications
{
    /// <summary>
    /// The Base PiclClient class provides all of the methods
    /// to communicate to the printer via any Picl supported method.
    /// </summary>
    public abstract class PiclClient : IPiclClient
    {
        // GUID which identifies the start of a Json request/response over the STREAM
        private static readonly byte[] JSON_Identifier_GUID = new byte[] { 0xb3, 0xec, 0x9, 0x9a, 0x22, 0x92, 0x48, 0xfa, 0x83, 0xd0, 0x6, 0x84, 0xb, 0xc9, 0x91, 0x2 };        
        /// <summary>
        /// Marks a file-transfer request instead of a JSON request; only UploadFileAsync passes it
        /// to Export, and the 16-byte length fills the same frame slot as JSON_Identifier_GUID.
        /// </summary>
        public static readonly byte[] JSON_FileTransfer_GUID = new byte[] { 0xCD, 0xB4, 0x69, 0x80, 0x7F, 0xD5, 0x4C, 0xEB, 0x86, 0x32, 0x59, 0x13, 0x62, 0x61, 0x8B, 0x90 };

        /// <summary>
        /// Read timeout in milliseconds for the normal client; the upload client gets the longer
        /// UPLOAD_CLIENT_READ_TIMEOUT.
        /// </summary>
        protected const int DEFAULT_READ_TIMEOUT = 2000;
        protected const int UPLOAD_CLIENT_READ_TIMEOUT = 6000;
        /// <summary>
        /// The keep-alive loop waits this many seconds between serial-number requests.
        /// </summary>
        private const int HEALTH_CHECK_DELAY_IN_SECONDS = 4;
        // For delaying subscriber thread re-sub attempt if there's a failure
        private static Random RandomMilliseconds = new Random();

        /// <summary>
        /// Gets or sets the <see cref="PrinterInfo"/> of the selected printer.
        /// </summary>
        public PrinterInfo PrinterInfo { get; set; }

        /// <summary>
        /// The TCPClient used to connect/read/write to the printer.
        /// </summary>
        protected TcpClient Client { get; set; }

        /// <summary>
        /// The default port to connect to on the printer.
        /// </summary>
        protected int DefaultPort { get; set; }

        /// <summary>
        /// The stream to read and write bidi messages on the printer.
        /// </summary>
        protected Stream Stream { get; set; }

        /// <summary>
        /// Indicates if the upload client is currently connected to the printer.
        /// </summary>
        protected bool IsUploadConnected { get; set; }

        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Closes the client before disposing the stream and nulls both, so a second call does
        /// nothing and ShouldConnect sees a null Stream and reconnects.
        /// </summary>
        public void Dispose()
        {
            Client?.Close();
            Client = null;

            Stream?.Dispose();
            Stream = null;
        }

        /// <summary>
        /// Subscribes to all printer fields via PICL to be notified of Property Changed responses from the printer.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> to cancel the subscription.</param>
        /// <returns>An awaitable Task</returns>
        public async Task Subscribe(CancellationToken token)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Connect and subscribe happen once per call; after that the loop only reads,
                    // so a broken stream keeps failing inside the loop until the token is
                    // cancelled.
                    await ConnectAsync().ConfigureAwait(false);

                    SendSubscibeRequest();

                    // Only the first pass reads the initial snapshot sent in reply to the
                    // subscribe request; later passes read plain updates.
                    var isInitialCall = true;

                    while (!token.IsCancellationRequested)
                    {
                        try
                        {
                            // Blocks in Import until the printer sends data, so cancellation is
                            // seen only after the next message or read failure.
                            foreach (var response in EnumeratePiclResponses(token, isInitialCall))
                            {
                                // Each reply is mapped to DeviceRecords with an empty third field
                                // and published as one event per reply.
                                var deviceRecords = response.PropertyGetResponses.Select(pgr => new DeviceRecord(
                                    pgr.Component,
                                    pgr.GUID,
                                    string.Empty,
                                    pgr.Value,
                                    pgr.Status
                                )).ToArray();

                                EventAggregator.GetEvent<BidiUpdatedEvent>().Publish(new BidiUpdatedEventArgs
                                {
                                    PrinterId = PrinterInfo.PrinterName,
                                    DeviceRecords = deviceRecords
                                });
                            }
                        }
                        catch
                        {
                            // It's okay to fail once in a while...
                        }
                        finally
                        {
                            // Set in finally so a failure while reading the snapshot does not make
                            // the next pass expect a snapshot again.
                            isInitialCall = false;
                        }
                        // Random wait of 0 to 999 ms before reading again after a failure or the
                        // end of an enumeration.
                        int delay = RandomMilliseconds.Next(1000);
                        await Task.Delay(TimeSpan.FromMilliseconds(delay)).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // The health check sets this flag after each good round trip and clears it
                    // after logging, so one outage is logged once.
                    if (PrinterInfo.ShouldLogConnectionError)
                    {
                        this.GetLogger().Error($"Error subscribing to {PrinterInfo.PrinterName}.", ex);
                    }
                }
            }, token).ConfigureAwait(false); 
        }

        /// <summary>
        /// Unsubscribes the printer from sending Bidi notifications.
        /// </summary>
        public void Unsubscribe()
        {
            if (Stream != null)
            {
                try
                {
                    // Send the Disconnect packet.
                    var request = new JsonPiclObject
                    {
                        Disconnect = true
                    };
                    Export(request);
                }
                catch
                {
                    // Failure to send the disconnect packet is ignored.
                }

                // The stream is disposed even when the Disconnect packet fails to send; the Stream
                // property is left set, unlike in Dispose.
                Stream.Dispose();
            }
        }

        /// <summary>
        /// Continuously sends DeviceIDRequests to the printer to check if it's still connected.
        /// </summary>
        /// <param name="token"><see cref="CancellationToken"/> to cancel waiting for responses.</param>
        /// <returns>An awaitable Task</returns>
        public async Task BeginHealthCheck(CancellationToken token)
        {
            try
            {
                this.GetLogger().Info($"Starting Health Check thread for {PrinterInfo.PrinterName}.");

                // Ensure client is connected and ready to use.
                await ConnectAsync().ConfigureAwait(false);

                // do/while sends at least one request even when the token is already cancelled.
                do
                {
                    // Send the keep-alive request.
                    var request = new JsonPiclObject
                    {
                        PropertyGetRequests = new List<PropertyGetRequest> { PropertyKeys.SerialNumberPropertyKey.ToPropertyGetRequest() }
                    };
                    Export(request);

                    // Get the response and discard. We only need to keep receiving data
                    //  so the printer doesn't close the socket.
                    Import();

                    // A successful round trip re-arms error logging for the next failure.
                    PrinterInfo.ShouldLogConnectionError = true;

                    // Cancellation is checked only after this delay, so stopping can take up to
                    // four seconds.
                    await Task.Delay(TimeSpan.FromSeconds(HEALTH_CHECK_DELAY_IN_SECONDS)).ConfigureAwait(false);
                }
                while (!token.IsCancellationRequested);
            }
            catch (Exception ex)
            {
                if (PrinterInfo.ShouldLogConnectionError)
                {
                    this.GetLogger().Error($"Error receiving Bidi from {PrinterInfo.PrinterName}.", ex);
                    PrinterInfo.ShouldLogConnectionError = false;
                }

                // Publishes PrinterDisconnectEvent only on the change to false, so repeated
                // failures raise it once.
                if (PrinterInfo.IsConnected != false)
                {
                    PrinterInfo.IsConnected = false;
                    EventAggregator.GetEvent<PrinterDisconnectEvent>().Publish(PrinterInfo);
                }
            }
        }

        /// <summary>
        /// Asynchronously sends the Auto-Align command to the printer.
        /// </summary>
        /// <returns>An awaitable Task.</returns>
        public async Task SendAlignPrintheadCommandAsync()
        {
            // Errors are logged and not rethrown, so the caller cannot tell whether the command
            // reached the printer.
            await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Auto Align Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.AutoAlignPrintheadsPropertyKey.SetToTrueSetRequest() }
                    };
                    Export(request);

                    this.GetLogger().Info($"Auto Align Command sent to {PrinterInfo.PrinterName}.");
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error auto aligning printheads for {PrinterInfo.PrinterName}.", ex);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously sends the Clean Printhead command to the printer.
        /// </summary>
        /// <returns>An awaitable Task.</returns>
        public async Task SendCleanPrintheadCommandAsync()
        {
            await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Clean Printhead Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.CleanPrintheadPropertyKey.SetToTrueSetRequest() }
                    };
                    Export(request);

                    this.GetLogger().Info($"Clean Printhead Command sent to {PrinterInfo.PrinterName}.");
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error cleaning printheads for {PrinterInfo.PrinterName}.", ex);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously sends the Pause Command to the printer, to stop it from printing.
        /// </summary>
        /// <returns>An awaitable Task containing the outcome (true for success, false for failure).</returns>
        public async Task<bool> SendPauseCommandAsync()
        {
            // Returns true once the request is written; the printer's reply is never read, so true
            // does not mean the printer paused.
            return await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Pause Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.PausePrintingPropertyKey.SetToTrueSetRequest() }
                    };
                    Export(request);

                    this.GetLogger().Info($"Pause Command sent to {PrinterInfo.PrinterName}.");

                    return true;
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error pausing print job for {PrinterInfo.PrinterName}.", ex);
                }

                return false;
            }).ConfigureAwait(false);
        }


    
        /// <summary>
        /// Asynchronously sends the Resume Command to the printer, which resumes the current paused print job.
        /// </summary>
        /// <returns>An awaitable Task containing the outcome (true for success, false for failure).</returns>
        public async Task<bool> SendResumeCommandAsync(int pageNumber)
        {
            // The page number is sent before the resume flag in the same request, so the resume
            // takes the page from that request.
            return await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Resume Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.ResumePrintingFromPagePropertyKey.SetIntegerProperty(pageNumber), PropertyKeys.ResumePrintingPropertyKey.SetToTrueSetRequest() }
                    };
                    Export(request);

                    this.GetLogger().Info($"Resume Command sent to {PrinterInfo.PrinterName}.");

                    return true;
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error resuming print job for {PrinterInfo.PrinterName}.", ex);
                }

                return false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously sends the Cancel Command to the printer, which cancels the current print job.
        /// </summary>
        /// <returns>An awaitable Task containing the outcome (true for success, false for failure).</returns>
        public async Task<bool> SendCancelCommandAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Cancel Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.CancelPrintingPropertyKey.SetToTrueSetRequest() }
                    };
                    Export(request);

                    this.GetLogger().Info($"Cancel Command sent to {PrinterInfo.PrinterName}.");
                    return true;
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error cancelling print job for {PrinterInfo.PrinterName}.", ex);
                }

                return false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously sends the AddPageToPrint command to the printer, which adds a currently-paused or newly-resumed page to the print job.
        /// </summary>
        /// <returns>An awaitable Task containing the outcome (true for success, false for failure).</returns>
        public async Task<bool> SendAddPageToPrintCommandAsync(int pageNumber)
        {
            // Sends the page number alone, without a resume or pause flag.
            return await Task.Run(() =>
            {
                try
                {
                    this.GetLogger().Info($"Sending Add Page Command to {PrinterInfo.PrinterName}...");

                    var request = new JsonPiclObject
                    {
                        PropertySetRequests = new List<PropertySetRequest> { PropertyKeys.AddPageToPrintPropertyKey.SetIntegerProperty(pageNumber) }
                    };
                    Export(request);

                    this.GetLogger().Info($"Add Page Command sent to {PrinterInfo.PrinterName}.");
                    return true;
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error adding page to print job for {PrinterInfo.PrinterName}.", ex);
                }

                return false;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously sends a directory browse request to the printer to list the files in a folder.
        /// </summary>
        /// <param name="folderName">The name of the folder to browse on the printer.</param>
        /// <returns>An awaitable Task containing the file names found in the folder.</returns>
        public async Task<List<string>> BrowseFolderAsync(string folderName)
        {
            var files = new List<string>();
            // Errors give an empty list instead of throwing.
            await Task.Run(async () =>
            {
                try
                {
                    // Ensure upload client is connected and ready to use.
                    if (!IsUploadConnected)
                    {
                        await ConnectAsync(isUploadClient: true);
                    }
                    var request = new JsonPiclObject()
                    {
                        DirectoryBrowseRequest = new DirectoryBrowseRequestStructure
                        {
                            Location = folderName
                        },
                    };
                    Export(request);
                    var response = Import();
                    // A null response gives an empty list; a response lacking
                    // DirectoryBrowseResponse throws and is caught below, also giving an empty
                    // list.
                    files = response?.DirectoryBrowseResponse.DirectoryFiles ?? new List<string>();

                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error browsing {folderName} on printer {PrinterInfo.PrinterName}", ex);

                    files = new List<string>();
                }
            }).ConfigureAwait(false);

            return files;
        }

        /// <summary>
        /// Asynchronously sends file upload request to the printer to copy a file from one spot to another.
        /// </summary>
        /// <param name="sourceFilePath">The source file on the printer whose contents will be copied.</param>
        /// <param name="destinationFilePath">The destination file where the contents will be written.</param>
        /// <returns>An awaitable Task.</returns>
        public async Task UploadFileAsync(string sourceFilePath, string destinationFilePath)
        {
            await Task.Run(async () =>
            {
                try
                {
                    // Ensure upload client is connected and ready to use.
                    if (!IsUploadConnected)
                    {
                        await ConnectAsync(isUploadClient: true);
                    }

                    var request = new JsonPiclObject()
                    {
                        FileUploadRequest = new FileUploadRequestStructure
                        {
                            FileName = sourceFilePath,
                            LockFile = false
                        },
                    };
                    // Uses the file-transfer marker so the printer replies with a header and then
                    // the raw file bytes on the same stream.
                    Export(request, JSON_FileTransfer_GUID);

                    // The raw file bytes follow this JSON header on the stream, so the header must
                    // be read first.
                    var response = Import().FileUploadResponse;
                    if (Constants.FILE_UPLOAD_OK_STATUSES.Contains(response.ServiceResult))
                    {
                        // Copies exactly FileSize bytes; the cast to int loses sizes above
                        // int.MaxValue. On a status not in the OK list nothing is copied and no
                        // error is logged.
                        Stream.CopyTo(destinationFilePath, (int)response.FileSize);
                    }
                }
                catch (Exception ex)
                {
                    this.GetLogger().Error($"Error uploading {sourceFilePath} to {destinationFilePath} from printer {PrinterInfo.PrinterName}", ex);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The derived classes' opportunity to return their best implementation of a connected, writable stream.
        /// </summary>
        /// <param name="isUploadClient">True to connect both the read and write clients (for file upload).</param>
        /// <returns>An awaitable Task.</returns>
        protected abstract Task ConnectAsync(bool isUploadClient = false);

        /// <summary>
        /// Exports a JsonPiclObject request to the Client.
        /// </summary>
        /// <param name="request">The request to export to the printer.</param>
        /// <param name="jsonIdGuid">GUID identifier to use in begining of the message.</param>
        private void Export(JsonPiclObject request, byte[] jsonIdGuid = null)
        {
            try
            {
                // A null GUID means a normal JSON request.
                if (jsonIdGuid is null) jsonIdGuid = JSON_Identifier_GUID;

                // Serialize the Json request via a MemoryStream.
                var serializer = new DataContractJsonSerializer(typeof(JsonPiclObject));
                var stream = new MemoryStream();
                serializer.WriteObject(stream, request);

                // Write the serialized request over the STREAM
                //  A guid followed by the length of the message followed by the message.
                //  (length is sent because we don't know the size of the incoming message and don't want to block forever.)
                var messageBytes = new byte[stream.Length + 20];
                // Frame: 16-byte GUID, 4-byte length in machine byte order (little-endian on
                // Windows), then the JSON. A 100-byte body gives a 120-byte frame with the length
                // at offset 16 and the body at offset 20.
                var messageByteLength = BitConverter.GetBytes(Convert.ToInt32(stream.Length));
                Buffer.BlockCopy(jsonIdGuid, 0, messageBytes, 0, jsonIdGuid.Length);
                Buffer.BlockCopy(messageByteLength, 0, messageBytes, 16, 4);

                // Rewinds after WriteObject so the body can be copied into the frame.
                stream.Position = 0;
                stream.Read(messageBytes, 20, Convert.ToInt32(stream.Length));

                // The whole frame goes out in one Write call.
                Stream.Write(messageBytes, 0, messageBytes.Length);
            }
            catch (Exception ex)
            {
                // Every send failure is raised as IOException, with the cause kept as the inner
                // exception.
                throw new IOException("Error sending request to printer.", ex);
            }
        }

        /// <summary>
        /// Imports a JsonPiclObject response from the Stream.
        /// </summary>
        /// <returns>The imported JsonPiclObject.</returns>
        private JsonPiclObject Import()
        {
            try
            {
                byte[] guidBytes = new byte[JSON_Identifier_GUID.Length];
                byte[] lengthBytes = new byte[4];
               
                // The marker is read and not checked, and these reads assume the full 16 and 4
                // bytes arrive in one call.
                Stream.Read(guidBytes, 0, guidBytes.Length);
                Stream.Read(lengthBytes, 0, lengthBytes.Length);
                var payloadLength = BitConverter.ToInt32(lengthBytes, 0);
                // A negative length is rejected; zero skips the read loop and passes an empty body
                // to the deserializer.
                if (payloadLength < 0)
                {
                    throw new InvalidDataException("Invalid response length received from printer.");
                }

                // Read the payload in chunks so memory grows only with the data actually received.
                using (var stream = new MemoryStream())
                {
                    // The buffer is at most 80 KB, so a large stated length does not allocate
                    // memory up front.
                    var buffer = new byte[Math.Min(payloadLength, 81920)];
                    int remaining = payloadLength;
                    while (remaining > 0)
                    {
                        var read = Stream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                        // A read of 0 means the connection closed; without this check the loop
                        // would never end.
                        if (read == 0)
                        {
                            throw new EndOfStreamException("Connection closed while reading response.");
                        }
                        stream.Write(buffer, 0, read);
                        remaining -= read;
                    }

                    // Deserialize the response
                    stream.Position = 0;
                    var serializer = new DataContractJsonSerializer(typeof(JsonPiclObject));
                    return (JsonPiclObject)serializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                // Every receive failure is raised as IOException, which Subscribe catches and
                // BeginHealthCheck turns into a disconnect.
                throw new IOException("Error receiving response from printer.", ex);
            }
        }

        /// <summary>
        /// Sends a subscribe request to the printer which will cause it to notify us of ALL property-change events.
        /// </summary>
        private void SendSubscibeRequest()
        {
            try
            {
                // Send the subscribe request.
                var request = new JsonPiclObject
                {
                    SubscribeAllCurrentAndNewProperties = true
                };
                Export(request);
            }
            catch (Exception ex)
            {
                throw new IOException("Error sending Subscription request to printer", ex);
            }
        }

        /// <summary>
        /// Blocks while waiting for the Bidi responses from the printer.
        /// </summary>
        /// <param name="token">The <see cref="CancellationToken"/> used to stop the enumeration.</param>
        /// <returns>Subscribe responses from the printer.</returns>
        private IEnumerable<JsonPiclObject> EnumeratePiclResponses(CancellationToken token, bool isInitialCall)
        {
            // The first reply after subscribing holds the current values of all properties and is
            // logged with its count.
            if (isInitialCall && Import() is JsonPiclObject initial)
            {
                this.GetLogger().Info($"Subscription to {PrinterInfo.PrinterName} successful. " + string.Format("Retrieved {0:N0} initial records.", initial.PropertyGetResponses.Count));

                yield return initial;
            }

            // Null replies are skipped; a read failure ends the enumeration by throwing to the
            // caller.
            while (!token.IsCancellationRequested)
            {
                var update = Import();
                if (update != null)
                {
                    yield return update;
                }
            }
        }

        /// <summary>
        /// Connect when the printer is not marked connected, when an upload connection is needed
        /// but missing, or whenever Stream is null.
        /// </summary>
        protected bool ShouldConnect(bool isUploadClient)
        {
            // Don't connect if we're already connected and have a non-null Stream property.
            return !(PrinterInfo.IsConnected == true && (!isUploadClient || IsUploadConnected)) || Stream == null;
        }
    }
}
