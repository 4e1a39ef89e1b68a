/*
 * Holds the viewer's user settings and stores them as indented JSON at a file path that is kept
 * out of the serialized data. Load reads the file, or falls back to the defaults set by the
 * parameterless constructor, and in every case hands back an object tied to the path. Clone makes
 * a deep copy through a JSON round trip. Save writes the current values back to that same path
 * through a temporary file. Each call returns an EventViewerResult, so callers can tell a fallback
 * or a failure from success while still getting a usable value where one exists.
 */
using System;
using System.IO;
using System.Diagnostics.Eventing.Reader;
using DaEventViewerRuntime.Logging;

using Newtonsoft.Json;

namespace DaEventViewerRuntime.UI
{
    public class DaEventViewerSettings
    {
        /// <summary>
        /// Never written to JSON. Load and Clone assign it after deserializing so that Save knows
        /// where to write.
        /// </summary>
        [JsonIgnore]
        private String _path;

        [JsonProperty]
        public ChannelFilterInformation ChannelFilterInformation { get; set; }
        
        [JsonProperty]
        public String ServerHostNameOrIpAddress { get; set; }
        
        [JsonProperty]
        public Boolean ShowInformationalEvents { get; set; }
        
        [JsonProperty]
        public Boolean ShowWarningEvents { get; set; }
        
        [JsonProperty]
        public Boolean ShowErrorEvents { get; set; }

        [JsonProperty]
        public ApplicationStartupBehavior DesiredApplicationStartupBehavior { get; set; }
        
        [JsonProperty]
        public CloseWindowBehavior DesiredCloseWindowBehavior { get; set; }
        
        [JsonProperty]
        public MinimizeWindowBehavior DesiredMinimizeWindowBehavior { get; set; }

        [JsonProperty]
        public NotificationBehavior DesiredNotificationBehavior { get; set; }
        
        [JsonProperty]
        public NotificationTrigger DesiredNotificationTriggers { get; set; }
        
        [JsonProperty]
        public NotificationTrigger DesiredDataSourceTriggers { get; set; }

        [JsonProperty] 
        public Boolean StartDaEventViewerAtStartup { get; set; }
        
        [JsonProperty]
        public String EventLogName { get; set; }
        
        [JsonProperty]
        public String EventLogSourceName { get; set; }
        
		[JsonProperty]
        public String SharedStateEventLogName { get; set; }

        [JsonProperty]
        public String SharedStateEventLogSourceName { get; set; }
        
        [JsonProperty]
        public Int32 EventLogReaderTimeout { get; set; }

        [JsonProperty]
        public Int32 NumberOfHistoricEventRecordsToRead { get; set; }
        
        [JsonProperty]
        public Int32 NumberOfHistoricEventRecordsToShow { get; set; }

        [JsonProperty]
        public String StartupShortcutName { get; set; }

        /************************************************************
         * Defaults
         ************************************************************/
        private DaEventViewerSettings(String path) : this()
        {
            _path = path;
        }

        private DaEventViewerSettings()
        {
            // Starts with an empty channel filter (MaxChannels 0, no channel ids), so a fresh
            // settings object always carries a non-null filter.
            ChannelFilterInformation = new ChannelFilterInformation {MaxChannels = 0, ChannelsToShow = new UInt32[] { }};
            ServerHostNameOrIpAddress = string.Empty;
            ShowInformationalEvents = true;
            ShowWarningEvents = true;
            ShowErrorEvents = true;
            DesiredApplicationStartupBehavior = ApplicationStartupBehavior.ManualStart;
            DesiredCloseWindowBehavior = CloseWindowBehavior.Exit;
            DesiredMinimizeWindowBehavior = MinimizeWindowBehavior.MinimizeToTray;
            DesiredNotificationBehavior = NotificationBehavior.DisplayedNotificationsConfirm;
            // Notifications fire for errors and warnings only, while the data-source triggers
            // below also include status events. The flags are combined with a bitwise OR.
            DesiredNotificationTriggers = NotificationTrigger.PrintJobError | NotificationTrigger.PrintJobWarning;
            DesiredDataSourceTriggers = NotificationTrigger.PrintJobError | NotificationTrigger.PrintJobWarning | NotificationTrigger.PrintJobStatus;
            StartDaEventViewerAtStartup = false;
            EventLogName = "Syranex JS Data Automation";
            EventLogSourceName = "Syranex.JobStatus.DataAutomation";
            SharedStateEventLogName = "Syranex SS Data Automation";
            SharedStateEventLogSourceName = "Syranex.SharedState.DataAutomation";
            StartupShortcutName = "DaEventViewer.url";
            EventLogReaderTimeout = 5;
            NumberOfHistoricEventRecordsToRead = 250;
            NumberOfHistoricEventRecordsToShow = 250;
        }

        /************************************************************
         * Static Methods
         ************************************************************/
        public static EventViewerResult<DaEventViewerSettings> Load(String path)
        {
            try
            {
                // A missing file is not reported as success. The result is an Exception result
                // that still carries a default-valued object bound to the path, so a later Save
                // creates the file.
                if (!File.Exists(path))
                    return EventViewerResult<DaEventViewerSettings>.Exception(new DaEventViewerSettings(path),
                        new Exception("Default Settings Used"));
                
                // Reads the file as UTF-8 and deserializes it. Malformed JSON throws and lands in
                // the catch below, which logs the error and again returns defaults bound to the
                // path.
                var settings = JsonConvert.DeserializeObject<DaEventViewerSettings>(File.ReadAllText(path, System.Text.Encoding.UTF8));
                // Restores the path, which the JSON never contains. If deserializing produced
                // null, this line throws and takes the same default fallback.
                settings._path = path;
                return EventViewerResult<DaEventViewerSettings>.Success(settings);
            }
            catch (Exception e)
            {
                DaLogger.Instance.Error(e);
                return EventViewerResult<DaEventViewerSettings>.Exception(new DaEventViewerSettings(path), e);
            }
        }
            
        public static EventViewerResult<DaEventViewerSettings> Clone(DaEventViewerSettings settings) {

            try {
                var path = settings._path;
                // A serialize-then-deserialize round trip copies every JSON property, including
                // the channel filter, into a new object. The path is copied across by hand because
                // it is not serialized.
                var clone = JsonConvert.DeserializeObject<DaEventViewerSettings>(JsonConvert.SerializeObject(settings, Formatting.Indented));
                clone._path = path;
                return EventViewerResult<DaEventViewerSettings>.Success(clone);
            }
            catch (Exception e) {
                DaLogger.Instance.Error(e);
                // On failure the result value is null, unlike Load, so callers must check the
                // result before using the clone.
                return EventViewerResult<DaEventViewerSettings>.Exception(null, e);
            }
        }

        /************************************************************
         * Public Instance Methods
         ************************************************************/
         public EventViewerResult<Boolean> Save()
        {
            String tmpPath = null;
            
            try
            {
                var jsonData = JsonConvert.SerializeObject(this, Formatting.Indented);
                // The temporary file sits beside the target with a random GUID suffix, for example
                // settings.json.<guid>. A failure mid-write therefore leaves the existing settings
                // file as it was.
                tmpPath = _path + "." + Guid.NewGuid().ToString();
                File.WriteAllText(tmpPath, jsonData);
                
                // File.Replace swaps the finished temporary file over an existing file. File.Move
                // is used when there is none, because Replace requires the destination to exist.
                if (File.Exists(_path)) {
                    File.Replace(tmpPath, _path, null);
                }
                else {
                    File.Move(tmpPath, _path);
                }
            }
            catch (Exception e)
            {
                try {
                    File.Delete(tmpPath);
                }
                catch {
                    DaLogger.Instance.Error(e);
                }
                // Any failure yields a false result carrying the exception. An attempt to remove
                // the temporary file is made first.
                return EventViewerResult<Boolean>.Exception(false, e);
            }

            return EventViewerResult<Boolean>.Success(true);
        }
    }
}
