using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using TORVOVO.Core.Application;

namespace TORVOVO.Common.Analytics
{
    /// <summary>
    /// Sends the workstation's usage events to Google Analytics (Measurement Protocol, one JSON post
    /// per event). The client id is kept in a file in the settings folder, so every application of
    /// the workstation that shares the folder reports as the same client. Nothing is sent while
    /// analytics is disabled; a failed post is dropped, as analytics must never stop the caller.
    /// </summary>
    public class WorkstationGoogleAnalyticsService : IAnalyticsService
    {
        private const string CollectUrl = "https://www.google-analytics.com/mp/collect";
        private const string ClientIdFileName = "AnalyticsClientId.txt";

        /// <summary>
        /// A single client is shared by all instances, so connections are reused rather than opened
        /// per event.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _measurementId;
        private readonly string _applicationName;
        private readonly string _applicationVersion;
        private readonly string _eventCategory;
        private readonly string _settingsFolder;
        private string _clientId;
        private string _ipAddress;
        private string _superEvent;

        public WorkstationGoogleAnalyticsService(string measurementId, string applicationName, string applicationVersion,
            string eventCategory, bool isAnalyticsEnabled, string settingsFolder)
        {
            _measurementId = measurementId;
            _applicationName = applicationName;
            _applicationVersion = applicationVersion;
            _eventCategory = eventCategory;
            _settingsFolder = settingsFolder;
            IsAnalyticsEnabled = isAnalyticsEnabled;
        }

        public bool IsAnalyticsEnabled { get; set; }

        /// <summary>
        /// Sends the client's public IP with later events. Only a valid address is taken.
        /// </summary>
        public bool SetIPAddressInfo(string ipAddress)
        {
            IPAddress parsed;
            // Invalid text leaves any earlier address in place. A valid one is stored in its
            // normalized form.
            if (!IPAddress.TryParse(ipAddress, out parsed))
                return false;

            _ipAddress = parsed.ToString();
            return true;
        }

        public void TrackEvent(string action, string value, Dictionary<string, string> parameters = null)
        {
            // A null value sends no event_label. Entries in parameters overwrite keys of the same
            // name, including event_category and event_action.
            var eventParameters = new Dictionary<string, object> { ["event_category"] = _eventCategory, ["event_action"] = action };
            if (value != null)
                eventParameters["event_label"] = value;
            if (parameters != null)
                foreach (var pair in parameters)
                    eventParameters[pair.Key] = pair.Value;

            Send("app_event", eventParameters);
        }

        public void TrackException(string description, bool fatal)
        {
            Send("exception", new Dictionary<string, object> { ["description"] = description, ["fatal"] = fatal });
        }

        public void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string, string> parameters = null, bool fatal = false)
        {
            var eventParameters = new Dictionary<string, object> { ["description"] = description, ["fatal"] = fatal };
            if (ex != null)
                eventParameters["exception"] = $"{ex.GetType().Name}: {ex.Message}";
            if (parameters != null)
                foreach (var pair in parameters)
                    eventParameters[pair.Key] = pair.Value;

            Send("exception", eventParameters);
        }

        /// <summary>
        /// The client id from the settings folder; a new one is made and kept there on first use.
        /// </summary>
        public string GetClientId()
        {
            if (_clientId != null)
                return _clientId;

            // With no settings folder, the id is never stored, so each new instance uses a fresh
            // id.
            var path = string.IsNullOrEmpty(_settingsFolder) ? null : Path.Combine(_settingsFolder, ClientIdFileName);
            try
            {
                // A file that is blank after trimming counts as having no id, so a new id is
                // written over it.
                if (path != null && File.Exists(path))
                    _clientId = File.ReadAllText(path).Trim();

                if (string.IsNullOrEmpty(_clientId))
                {
                    _clientId = Guid.NewGuid().ToString();
                    if (path != null)
                    {
                        Directory.CreateDirectory(_settingsFolder);
                        File.WriteAllText(path, _clientId);
                    }
                }
            }
            catch (IOException)
            {
                // If the file cannot be read or written, an in-memory id is used so events still
                // carry one. It is not kept for the next run.
                _clientId = _clientId ?? Guid.NewGuid().ToString();
            }
            catch (UnauthorizedAccessException)
            {
                _clientId = _clientId ?? Guid.NewGuid().ToString();
            }

            return _clientId;
        }

        /// <summary>
        /// Events sent until the returned object is disposed carry the super event's name.
        /// </summary>
        public IDisposable StartSuperEvent(string superEventName)
        {
            // Only one super event is active at a time; starting another replaces the current
            // name.
            _superEvent = superEventName;
            return new SuperEvent(this, superEventName);
        }

        private void Send(string eventName, Dictionary<string, object> parameters)
        {
            // When disabled, nothing is sent and the client id is not read or created.
            if (!IsAnalyticsEnabled)
                return;

            // These are written into the caller's dictionary and overwrite any keys of the same
            // name it supplied.
            parameters["app_name"] = _applicationName;
            parameters["app_version"] = _applicationVersion;
            if (_superEvent != null)
                parameters["super_event"] = _superEvent;
            if (_ipAddress != null)
                parameters["ip_address"] = _ipAddress;

            var payload = new Dictionary<string, object>
            {
                ["client_id"] = GetClientId(),
                ["events"] = new[] { new Dictionary<string, object> { ["name"] = eventName, ["params"] = parameters } }
            };
            var content = new StringContent(new JavaScriptSerializer().Serialize(payload), Encoding.UTF8, "application/json");

            try
            {
                // The post is not awaited, so events may arrive out of order. Reading
                // task.Exception marks a failed post as observed, and the catch covers errors
                // thrown before the task starts.
                Client.PostAsync($"{CollectUrl}?measurement_id={Uri.EscapeDataString(_measurementId ?? string.Empty)}", content)
                    .ContinueWith(task => task.Exception);
            }
            catch (Exception)
            {
            }
        }

        private sealed class SuperEvent : IDisposable
        {
            private readonly WorkstationGoogleAnalyticsService _service;
            private readonly string _name;

            public SuperEvent(WorkstationGoogleAnalyticsService service, string name)
            {
                _service = service;
                _name = name;
            }

            public void Dispose()
            {
                // The name is cleared only if this scope's name is still current. Disposing an
                // older scope after a newer one started leaves the newer name alone, and disposing
                // twice does nothing more.
                if (_service._superEvent == _name)
                    _service._superEvent = null;
            }
        }
    }
}
