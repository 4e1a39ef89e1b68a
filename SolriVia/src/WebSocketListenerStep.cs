using SimpleChannels;
using SimpleChannels.Exceptions;
using SolriVia.DataMapping;
using SolriVia.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net.WebSockets;
using System.Net;
using System.IO;

namespace SolriVia
{ 
    public class WebSocketListenerStep : InletStepBase
    {
        /// <summary>
        /// Created in Init, started in PrepareBeforeRun and closed in CleanupAfterRun.
        /// </summary>
        private HttpListener _listener;
        private string _urlPrefix;
        /// <summary>
        /// A fresh source each run, shared by the accept loop and every receive loop started during
        /// that run.
        /// </summary>
        private CancellationTokenSource _cts;
        private string _ipAddress;
        string _portNumber;
        EPlanSampleCategory _eplanCategory;
        /// <summary>
        /// True when the field map has a source named exactly "Source Id/Target Id"; together with
        /// the Connections category it selects the two-item path.
        /// </summary>
        bool _shouldPrintTwoLabels;
        /// <summary>
        /// Display names stored on each work item as EplanCategory and written to the log; a
        /// configured category missing from this map makes CreateWorkItem throw
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<EPlanSampleCategory, string> _eplanCategories = new Dictionary<EPlanSampleCategory, string> {
            { EPlanSampleCategory.RailsDucts, "Rails & Ducts" },
            { EPlanSampleCategory.Components, "Components" },
            { EPlanSampleCategory.Other, "Other" },
            { EPlanSampleCategory.Connections, "Connections" },
            { EPlanSampleCategory.Cables, "Cables" }
        };

        // Ctor aligned with other steps
        public WebSocketListenerStep(string name, IWorkQueue outlet)
            : base(name, Resources.WebSocketListenerStepReportName, outlet)
        { }

        public override void Init(ChannelConfigBase configBase)
        {
            var config = (ChannelConfig)configBase;

            _ipAddress = config.IPAddress;
            _portNumber = config.PortNumber;
            _eplanCategory = config.EPlanSampleCategory;
            _shouldPrintTwoLabels = config.FieldMap.Sources.Any((source) => { return source.Name == "Source Id/Target Id"; });            
            if (string.Equals(_ipAddress, "127.0.0.1"))
            {
                _urlPrefix = "http://" + _ipAddress + ":" + _portNumber + "/";
            }
            else
            { 
                _urlPrefix = "https://" + _ipAddress + ":" + _portNumber + "/";
            }
            // Close in CleanupAfterRun disposes this listener, so starting another run requires
            // Init to create a new one.
            _listener = new HttpListener();
            _listener.Prefixes.Add(_urlPrefix);
        }
        // Start the HttpListener
        public override void PrepareBeforeRun()
        {
            base.PrepareBeforeRun();

            _cts = new CancellationTokenSource();
            _listener.Start();
            Registrar.GetInstance().Log.Info(0, "WebSocket listener started successfully");

            // fire-and-forget loop (exceptions are handled *inside* AcceptLoop)
            Task.Run(() => AcceptLoop(_cts.Token));
        }

        // Stop listening and cancel background work
        public override void CleanupAfterRun()
        {
            base.CleanupAfterRun();

            // Cancel comes first; Stop and Close then make the pending GetContextAsync fail, which
            // AcceptLoop treats as the signal to exit.
            _cts.Cancel();
            _listener.Stop();
            _listener.Close();            
            Registrar.GetInstance().Log.Info(0, "WebSocket listener shutdown complete");
        }

        // ------------------------------------------------------------------
        // Helper: async text write with cancellation support
        // ------------------------------------------------------------------
        public static async Task WriteAllTextAsync(string filePath
          , string text
          , CancellationToken token = default)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // FileMode.Create overwrites any existing file, and FileShare.None blocks other access
            // while writing.
            using (var stream = new FileStream(filePath,
                                               FileMode.Create,
                                               FileAccess.Write,
                                               FileShare.None,
                                               bufferSize: 4096,
                                               useAsync: true))
            {
                await stream.WriteAsync(bytes, 0, bytes.Length, token);
            }
        }

        // ------------------------------------------------------------------
        // Accept loop – await GetContextAsync()
        // ------------------------------------------------------------------
        private async Task AcceptLoop(CancellationToken token)
        {
            // The token is checked only between accepts; a pending GetContextAsync ends when the
            // listener stops, not when the token is cancelled.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var context = await _listener.GetContextAsync();

                    if (context.Request.IsWebSocketRequest)
                    {
                        Registrar.GetInstance().Log.Info(0, "WebSocket connection established from client");
                        var socket = await context.AcceptWebSocketAsync(null);
                        // fire-and-forget
                        _ = ReceiveLoop(socket.WebSocket, token);
                    }
                    else
                    {
                        // Plain HTTP requests are refused with 400 and never reach a receive loop.
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is logged and the loop goes on to the next accept.
                    Registrar.GetInstance().Log
                             .ErrorFormat(0, Resources.WebSocketListenerErrorFormat, ex, _ipAddress, _portNumber);
                }
            }
        }


        /// <summary>
        /// Returns true if memory string is valid JSON.
        /// </summary>
        /// <param name="json">stringified JSON</param>
        /// <returns>bool</returns>        
        private bool IsValidJson(string json)
        {
            try
            {
                // Only parsing is checked; a failure is logged and the message is dropped without
                // any reply to the client.
                JToken.Parse(json);
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                Registrar.GetInstance().Log.ErrorFormat(0, "Invalid JSON data passed in: {0}", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                Registrar.GetInstance().Log.ErrorFormat(0, "Unexpected error validating JSON: {0}", ex.Message);
                return false;
            }
        }

        // ------------------------------------------------------------------
        // Receive loop – handles one WebSocket client
        // ------------------------------------------------------------------
        private async Task ReceiveLoop(WebSocket socket, CancellationToken token)
        {
            //Each time a client attempts to connect through the socket, this code is executed.
            var buffer = new byte[8192];
            // The 8192-byte buffer is reused; longer messages arrive in several frames that are
            // appended to a new per-message stream.
            while (socket.State == WebSocketState.Open && !token.IsCancellationRequested)
            {
                WebSocketReceiveResult result;
                var messageStream = new MemoryStream();
                do
                {
                    // Cancelling the token makes ReceiveAsync throw, which ends this loop; nothing
                    // here catches that exception.
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                    messageStream.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                // After CloseAsync the socket is no longer Open, so continue leads to the loop
                // exiting.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    Registrar.GetInstance().Log.Info(0, "WebSocket client disconnected");
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", token);
                    continue;
                }

                // The whole message is decoded as UTF-8 whatever its message type.
                string message = Encoding.UTF8.GetString(messageStream.ToArray());
                Registrar.GetInstance().Log.InfoFormat(0, "Received message: {0} bytes", messageStream.Length);
                if (IsValidJson(message))
                {
                    if (this._eplanCategory == EPlanSampleCategory.Connections && this._shouldPrintTwoLabels)
                    {
                        CreateSourceAndTargetWorkItems(message);
                    } else
                    {
                        CreateWorkItem(message);
                    }
                }                                              
            } //while connection is open.
        }//ReceiveLoop()
        private void CreateSourceAndTargetWorkItems(string json)
        {
            try
            {                                
                // Expects an object whose "data" member holds sourceId and targetId.
                var sourceAndTargetData = JObject.Parse(json);

                //validate the source and target values exist
                string sourceId = sourceAndTargetData["data"]?["sourceId"]?.ToString();
                string targetId = sourceAndTargetData["data"]?["targetId"]?.ToString();

                // Example: {"data":{"sourceId":"A1","targetId":"B2"}} queues two items whose
                // "sourceId/targetId" is "A1" and then "B2"; if either id is missing or empty,
                // nothing is queued.
                if (string.IsNullOrEmpty(sourceId) || string.IsNullOrEmpty(targetId))
                {
                    Registrar.GetInstance().Log.ErrorFormat(0, "Invalid connection data received - missing required sourceId or targetId properties");                    
                    return;
                }

                // Each end gets its own deep copy, so writing the id into one does not change the
                // other.
                var sourceData = (JObject)sourceAndTargetData.DeepClone();
                sourceData["data"]["sourceId/targetId"] = sourceId;                
                CreateWorkItem(sourceData.ToString());

                //take the same input data structure and replace the Id values with the targetId. 
                var targetData = (JObject)sourceAndTargetData.DeepClone();
                targetData["data"]["sourceId/targetId"] = targetId;
                CreateWorkItem(targetData.ToString());

            }
            catch (Exception ex)
            {
                // Errors are logged only; if the first item was already queued it stays queued.
                Registrar.GetInstance().Log.ErrorFormat(0,"Failed to create wire-end labels. Error: {0}",ex.Message);
            }
        }
        private void CreateWorkItem(string jsonData)
        {
            // Throws if the configured category has no entry in the display-name map.
            Registrar.GetInstance().Log.InfoFormat(0, "Creating work item for category: {0}", _eplanCategories[_eplanCategory]);
            var item = new WorkItem();

            item.SetField(WorkItemFieldNames.WorkItemType, WorkItemType.Regular);
            item.SetField(WorkItemFieldNames.CreateDateTime, DateTime.Now);
            item.SetField(WorkItemFieldNames.EplanJsonData, jsonData);
            item.SetField(WorkItemFieldNames.EplanCategory, _eplanCategories[_eplanCategory]);

            // The raw JSON goes out unparsed; later steps read it from EplanJsonData.
            this.OutletPut(item); // hand off        
        }
        /// <summary>
        /// Items pass through unchanged.
        /// </summary>
        protected override WorkItem ProcessWorkItem(WorkItem w)
        {
            return w;
        }
    }
}
