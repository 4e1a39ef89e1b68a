/*
 * Builds, checks and persists the channel configuration for the service, and reports on its
 * activity. Configuration XML is read through ZalvirelConfigSerializer against an XSD schema,
 * which comes from a file beside the assembly or from an embedded resource. It is written back the
 * same way. Before channels are registered, each config gets fallback work and error folders, and
 * the base registrar creates each channel through CreateZALVIRELChannel. Conflict checks compare
 * configs pairwise, disable offending ones and record a deduplicated message on each.
 * Notifications go out by email under one lock and to the Windows event log under another, and
 * event log queries count recent job and error records.
 */
namespace SolriVia
{
    #region Using Directives
    
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Collections.Generic;

    using SolriVia.Configuration;
    using SimpleChannels;
    using SimpleChannels.Exceptions;
    using SimpleChannels.Utilities;
    using System.Linq;
    using System.Xml.Linq;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Net;
    
    #endregion

    /// <summary>
    /// Registrar specialized for print and convert channels; the base ChannelRegistrar holds the
    /// singleton, the ChannelIdMap and the channel count settings used here.
    /// </summary>
    public class Registrar : ChannelRegistrar
    {
        #region Constants

        public const int MaxAllowedDefault = 30;
        public const int OldMaxAllowedDefault = 5;

        #endregion

        #region Data
        /// <summary>
        /// Two separate locks let email sending and event log writing serialize independently, so a
        /// slow email does not hold up event log writes from other threads beyond the current call.
        /// </summary>
        private readonly object _emailSendLock = new object();
        private readonly object _eventLogLock = new object();
        /// <summary>
        /// Created lazily inside SendNotification under _eventLogLock and then reused for every
        /// later entry.
        /// </summary>
        EventLog _printJobStatusEventLog;

        public const string _printJobStatusSourceName = "Syranex.JobStatus.DataAutomation";
        /// <summary>
        /// Static, so the EmailSettings property reads and writes one value shared by every
        /// Registrar instance.
        /// </summary>
        private static EmailSettings _emailSettings;
        #endregion

        #region Accessors

        /// <summary>
        /// Setting RegistrarType before calling the base accessor is what lets the base create a
        /// Registrar, so the cast on the result succeeds.
        /// </summary>
        public static Registrar GetInstance()
        {
            // Needed to register the derived Type
            RegistrarType = typeof(Registrar);
            return (Registrar)ChannelRegistrar.GetInstance();
        }

        public EmailSettings EmailSettings
        {
            get { return _emailSettings; }
            set { _emailSettings = value; }
        }
        #endregion Public Accessors



        /// <summary>
        /// Every channel the base registrar builds from a config goes through this delegate, so
        /// only PrintChannel and ConvertChannel tags produce channels.
        /// </summary>
        public Registrar()
        {
            // Channel creation in the base registrar is routed to CreateZALVIRELChannel.
            CreateChannelHandler = new CreateChannelDelegate(CreateZALVIRELChannel);
        }

        /// <summary>
        /// Narrows the base lookup to this program's ChannelConfig type; the cast throws if the
        /// stored config is of another type.
        /// </summary>
        public ChannelConfig GetConfigById(uint id)
        {
            return (ChannelConfig)base.GetConfigById(id);
        }

        /// <summary>
        /// The new transformation version.
        /// </summary>
        public bool UseSeparatePathAndFileName { get; set; }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the previous configuration is fully
        /// replaced; the file is closed when the using block ends.
        /// </summary>
        public void WriteConfigListAsMarkup(string configPathName, List<ChannelConfig> channelConfigs)
        {
            using (var fs = new FileStream(configPathName, FileMode.Create))
            {
                WriteConfigListAsMarkup(fs, channelConfigs);
            }
        }

        /// <summary>
        /// The stream is written but not closed here; the caller owns it.
        /// </summary>
        public void WriteConfigListAsMarkup(Stream stream, List<ChannelConfig> channelConfigs)
        {
            // The current MaxAllowedChannelCount and EnableTemplateOverrideByRow are saved with
            // the channel list, so a later CreateConfigList restores the same limit.
            var zalvirel = new ZalvirelConfig()
            {
                MaxChannelCount = MaxAllowedChannelCount,
                EnableTemplateOverrideByRow = EnableTemplateOverrideByRow,
            };

            zalvirel.AddRange(channelConfigs);
            // UseSeparatePathAndFileName must match between writing and reading, since both
            // directions build the serializer from it.
            var zalvirelSerializer = new ZalvirelConfigSerializer(this.UseSeparatePathAndFileName);
            var xdoc = zalvirelSerializer.Serialize(zalvirel);
            xdoc.Save(stream);
        }

        /// <summary>
        /// A missing file is reported as an ArgumentException with a formatted message rather than
        /// as a FileNotFoundException from the stream.
        /// </summary>
        public List<ChannelConfig> CreateConfigList(string configPathName, bool enforceRequiredTags = true, bool validateFilePaths = true, bool upgradedCustomer = false)
        {
            if (File.Exists(configPathName) == false)
            {
                throw new ArgumentException(String.Format(Properties.Resources.ConfigFileErrorFormat, configPathName));
            }

            using (var fs = new FileStream(configPathName, FileMode.Open, FileAccess.Read))
            {
                return CreateConfigList(fs, enforceRequiredTags, validateFilePaths, upgradedCustomer);
            }
        }

        public List<ChannelConfig> CreateConfigList(Stream configStream, bool enforceRequiredTags = true, bool validateFilePaths = true, bool upgradedCustomer = false)
        {
            // Load failures from malformed XML propagate to the caller; schema validation then
            // happens inside Deserialize using the XSD returned by GetSchema.
            var zalvirelXDocument = XDocument.Load(configStream);
            var zalvirelSerializer = new ZalvirelConfigSerializer(this.UseSeparatePathAndFileName);
            var zalvirel = zalvirelSerializer.Deserialize(zalvirelXDocument, GetSchema("ChannelConfigSchema.xsd"), upgradedCustomer);

            // Reading a file resets the registrar-wide channel limit to the value stored in that
            // file.
            MaxAllowedChannelCount = zalvirel.MaxChannelCount;
            // Template override by row is forced on after every load, whatever was saved.
            EnableTemplateOverrideByRow = true;

            return zalvirel;
        }

        /// <summary>
        /// Returns true only when two different channels watch the same folder with the same filter
        /// and the existing one is both enabled and active; an empty path on either side counts as
        /// no conflict.
        /// </summary>
        private static bool DoConfigFoldersConflict(ChannelConfig existingConfig, ChannelConfig newConfig)
        {
            if (existingConfig.ChannelId == newConfig.ChannelId)
            {
                // Updated configuration 
                return false;
            }

            if (!existingConfig.IsEnabled || !existingConfig.IsActive)
            {
                return false;
            }

            if (string.IsNullOrEmpty(existingConfig.WatchFolderPath) || string.IsNullOrEmpty(newConfig.WatchFolderPath))
            {
                // We cant make a determination about this case yet, pass it through?
                return false;
            }

            // Both comparisons ignore case, so C:\In with *.xml and c:\in with *.XML conflict,
            // while the same folder with *.xml and *.csv does not.
            return (existingConfig.WatchFolderPath.Equals(newConfig.WatchFolderPath, StringComparison.InvariantCultureIgnoreCase)
                && existingConfig.WatchFileFilter.Equals(newConfig.WatchFileFilter, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Same gating as the folder check: a different channel id, an enabled and active existing
        /// channel, and both addresses present.
        /// </summary>
        private static bool DoIpAddressesConflict(ChannelConfig existingConfig, ChannelConfig newConfig)
        {
            if (existingConfig.ChannelId == newConfig.ChannelId)
            {
                // Updated configuration 
                return false;
            }

            if (!existingConfig.IsEnabled || !existingConfig.IsActive)
            {
                return false;
            }

            if (string.IsNullOrEmpty(existingConfig.IPAddress) || string.IsNullOrEmpty(newConfig.IPAddress))
            {
                // We cant make a determination about this case yet, pass it through?
                return false;
            }

            return (existingConfig.IPAddress.Equals(newConfig.IPAddress, StringComparison.InvariantCultureIgnoreCase)
                && existingConfig.PortNumber == newConfig.PortNumber);
        }

        /// <summary>
        /// Unlike the other checks, an existing channel must be enabled and active before its
        /// template is compared.
        /// </summary>
        private static bool DoTemplatePathsConflict(ChannelConfig existingConfig, ChannelConfig newConfig)
        {

            // The exemption depends only on the new config's tag, so a new ConvertChannel never
            // conflicts even with a print channel using the same template.
            if (string.Equals(newConfig.XmlTagName, "ConvertChannel", StringComparison.InvariantCultureIgnoreCase))
            {
                // Multiple channels can use the same template, no conflict
                return false;
            }

            if (existingConfig.ChannelId == newConfig.ChannelId)
            {
                // Updated configuration 
                return false;
            }

            if (!existingConfig.IsEnabled)
            {
                return false;
            }


            if (existingConfig.IsActive)
            {
                var newPath = Path.Combine(newConfig.TemplatePath, newConfig.TemplateFile);

                var existingPath = Path.Combine(existingConfig.TemplatePath, existingConfig.TemplateFile);

                // String.Equals here is ordinal and case-sensitive, so paths differing only in
                // letter case are not reported.
                return existingPath.Equals(newPath);
            }

            return false;
        }
        #region Protected Methods

        /// <summary>
        /// Unknown tags throw a ChannelConfigurationException, but an Init failure still returns
        /// the channel, disabled and carrying the error messages in its config.
        /// </summary>
        protected SimpleChannels.ChannelBase CreateZALVIRELChannel(ChannelConfigBase configBase)
        {
            ChannelConfig config = (ChannelConfig)configBase;
            SimpleChannels.ChannelBase chanOut = null;

            // Create channels
            if (string.Compare(config.XmlTagName, "PrintChannel", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                chanOut = new PrintChannel();
            }

            if (string.Compare(config.XmlTagName, "ConvertChannel", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                chanOut = new ConvertChannel();
            }

            // Reached when the tag matched neither PrintChannel nor ConvertChannel, since both tag
            // comparisons ignore case.
            if(chanOut == null)
            {
                throw new ChannelConfigurationException(string.Format(Properties.Resources.Registrar_CreateChannel_InvalidChannelTypeFormat, config.XmlTagName));
            }

            // IsEnabled is set true only after Init returns, so any exception from Init leaves the
            // channel disabled.
            try
            {
                // Initialize channel from config
                chanOut.Init(config);

                // Only if channel initialization doesnt throw will we say it is enabled
                chanOut.IsEnabled = true;
            }
            catch (AggregateException ex)
            {
                chanOut.IsEnabled = false;

                Log.Error(2010, ex.ToLogString());

                // Each inner exception contributes all messages from its chain via GetAllMessages,
                // so an AggregateException's own summary message is not added.
                foreach (var ex2 in ex.InnerExceptions)
                {
                    chanOut.ChannelConfig.ConfigMessages.AddRange(ex2.GetAllMessages());
                }
            }
            catch (Exception ex)
            {
                chanOut.IsEnabled = false;
                Log.Error(2010, ex.ToLogString());
                // Walks the InnerException chain from outermost to innermost, adding one message
                // per level.
                do
                {
                    chanOut.ChannelConfig.ConfigMessages.Add(ex.Message);

                    ex = ex.InnerException;
                } while (ex != null);
            }

            return chanOut;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Projects every registered channel in ChannelIdMap to its ChannelConfig.
        /// </summary>
        public List<ChannelConfig> GetChannelConfigs() => 
            ChannelIdMap.Values.ToList().Select(cfg => (ChannelConfig)cfg.ChannelConfig).ToList();

        /// <summary>
        /// Fills gaps before the base registrar assigns ids and creates channels; configs are
        /// mutated in place.
        /// </summary>
        public List<uint> CreateChannelIdList(IEnumerable<ChannelConfig> configs)
        {
            var configList = configs.ToList();
            // A zero-based position counter, used only as the fallback work-folder name when a
            // channel name scrubs to nothing.
            uint id = 0;

            foreach (var cfg in configList)
            {
                if (string.IsNullOrWhiteSpace(cfg.InternalWorkFolderPath))
                {
                    // For example, a third config named "///" scrubs to an empty name, so its
                    // folder becomes "2" under the temp work root.
                    cfg.InternalWorkFolderPath = ResolveTempWorkFolder(cfg.ChannelName, id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }

                if (string.IsNullOrWhiteSpace(cfg.ErrorFolderPath))
                {
                    cfg.ErrorFolderPath = Constants.DefaultErrorFolderName;
                }

                // Messages from an earlier load are cleared so that HandleChannelError's duplicate
                // check starts fresh.
                cfg.ConfigMessages.Clear();

                id++;
            }

            // The list is materialized once at the top, so the base receives the same config
            // objects that were just filled in.
            return base.CreateChannelIdList(configList);
        }

        /// <summary>
        /// Probes the network endpoint of cfg first, which may disable it; then runs the conflict
        /// checks over the registered channel configs, ordered by descending ChannelId.
        /// </summary>
        public void CheckForChannelErrors(ChannelConfig cfg)
        {
            var existingChannels = GetChannelConfigs().OrderByDescending(c => c.ChannelId).ToList();
            CheckChannelIPAddressPortNumberConnection(cfg);
            CheckChannelForConflicts(existingChannels);
        }

        public void CheckChannelForConflicts(List<ChannelConfig> newConfigsReverse)
        {
            // Compared against the registered configs in reverse map order; every pair is checked,
            // including a config against itself, which the channel id test in each check treats as
            // no conflict.
            var existingConfigs = ChannelIdMap.Values.Select(cc => (ChannelConfig)cc.ChannelConfig).Reverse().ToList();

            foreach (var newConfig in newConfigsReverse)
            {
                foreach (var existingConfigr in existingConfigs)
                {
                    if (DoConfigFoldersConflict(existingConfigr, newConfig))
                    {
                        string msg = string.Format(Properties.Resources.DuplicateChannelWatchFolderFormat, existingConfigr.ChannelName, newConfig.ChannelName, existingConfigr.WatchFolderPath, existingConfigr.WatchFileFilter);
                        HandleChannelError(newConfig, msg);
                    }else if (DoIpAddressesConflict(existingConfigr, newConfig))
                    {
                        string msg = string.Format(Properties.Resources.DuplicateChannelIpFormat, existingConfigr.ChannelName, newConfig.ChannelName, existingConfigr.IPAddress, existingConfigr.PortNumber);
                        HandleChannelError(newConfig, msg);
                    }
                    // Checked independently of the folder and IP checks, which are mutually
                    // exclusive through the else-if, so one pair can yield two messages.
                    if (DoTemplatePathsConflict(existingConfigr, newConfig))
                    {
                        string msg = string.Format(Properties.Resources.DuplicateTemplateFileFormat, existingConfigr.ChannelName, newConfig.ChannelName, existingConfigr.TemplateFullPath);
                        HandleChannelError(newConfig, msg);
                    }
                }
            }
        }

        /// <summary>
        /// Disabling and logging happen once per distinct message text, so repeating a check does
        /// not log the same problem again.
        /// </summary>
        private void HandleChannelError(ChannelConfig cfg, string msg)
        {
            if (!cfg.ConfigMessages.Contains(msg))
            {
                Log.Error(2010, msg);

                cfg.IsEnabled = false;
                cfg.ConfigMessages.Add(msg);
            }
        }

        /// <summary>
        /// Skipped for disabled configs and for those without both an address and a port, since
        /// there is nothing to probe.
        /// </summary>
        private void CheckChannelIPAddressPortNumberConnection(ChannelConfig cfg)
        {
            if (!cfg.IsEnabled || string.IsNullOrWhiteSpace(cfg.IPAddress) || string.IsNullOrWhiteSpace(cfg.PortNumber))
            {
                return;
            }

            if (!CanBindToEndpoint(cfg.IPAddress, cfg.PortNumber))
            {
                string msg = string.Format(Properties.Resources.UnreachableNetworkAddressFormat, cfg.IPAddress, cfg.PortNumber);
                HandleChannelError(cfg, msg);
            }
        }

        /// <summary>
        /// Treats a successful local bind as reachability: a non-numeric port, an unparsable
        /// address, a port outside the valid range, an address not on this machine or a port
        /// already in use all make this return false.
        /// </summary>
        private bool CanBindToEndpoint(string ipAddress, string portNumber)
        {
            if (!int.TryParse(portNumber, out int port))
            {
                return false;
            }

            try
            {
                var address = IPAddress.Parse(ipAddress);
                var ep = new IPEndPoint(address, port);
                var listener = new TcpListener(ep);
                // Start binds the socket and Stop releases it immediately, so the probe holds the
                // port only briefly.
                listener.Start();
                listener.Stop();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        const string _recorderName = "Syranex Data Automation";
        const int JobOutputEventId = 2020;
        /// <summary>
        /// Used inside XML, so the less-than sign is escaped; timediff gives the event age in
        /// milliseconds, and 604800000 ms is seven days, so only events from the last seven days
        /// match.
        /// </summary>
        const string _moreThanAWeekAgoSystemTime = "timediff(@SystemTime) &lt;= 604800000";
        const int PrintJobEventId = 1001;

        /// <summary>
        /// Counts level-2 (Error) records with the job output event id in the custom log, running
        /// the blocking query on a thread-pool task.
        /// </summary>
        public async Task<uint> RunErrorCountQuery()
        {        
            return  await Task.Factory.StartNew(() => ChannelRegistrar.CountEventLogRecords(_recorderName,
            $"<QueryList>\r\n" +
                $"\t\t\t\t<Query Id='0' Path='{_recorderName}'>\r\n" +
                    $"\t\t\t\t\t<Select Path='{_recorderName}'>*[System[(Level=2) and (EventID={JobOutputEventId}) and TimeCreated[{_moreThanAWeekAgoSystemTime}]]]</Select>\r\n" +
                $"\t\t\t\t</Query>\r\n" +
            $"\t\t\t</QueryList>"));
        }

        /// <summary>
        /// Counts Information (level 4) and LogAlways (level 0) records with the print job event id
        /// in the same seven-day window.
        /// </summary>
        public async Task<uint> RunJobCountQuery()
        {       
            return await Task.Factory.StartNew(()=> ChannelRegistrar.CountEventLogRecords(
                _recorderName, 
                $"<QueryList> \r\n" +
                $"                <Query Id='0' Path='{_recorderName}'> \r\n" +
                $"                    <Select Path='{_recorderName}'>*[System[(Level=4 or Level=0) and (EventID={PrintJobEventId}) and TimeCreated[{_moreThanAWeekAgoSystemTime}]]]</Select> \r\n" +
                $"                </Query> \r\n" +
                $"            </QueryList>")
                );
        }

        #region Helper Methods

        const string DefaultWorkFolderRoot = @"Syranex\Data Automation\Channels";

        /// <summary>
        /// Result is the user temp folder, then the fixed root, then the scrubbed channel name or
        /// the fallback name.
        /// </summary>
        string ResolveTempWorkFolder(string channelName, string alternateName)
        {
            string scrubbedName = ScrubPathName(channelName);
            string folderName = !string.IsNullOrWhiteSpace(scrubbedName) ? scrubbedName : alternateName;

            return Path.Combine(Path.GetTempPath(), DefaultWorkFolderRoot, folderName);
        }

        /// <summary>
        /// A schema file next to the assembly takes precedence over the embedded resource, so the
        /// XSD can be edited without rebuilding.
        /// </summary>
        protected static XmlSchema GetSchema(string baseNamespace, string sourceName)
        {
            Stream sourceData = null;

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings
                {
                    ValidationType = ValidationType.Schema,
                    ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings,
                };

                // Determine the current executing assembly
                Assembly executingAssembly = Assembly.GetExecutingAssembly();

                // See if we can grab the schema xml from a physical file in the bin folder
                // to enable runtime schema editing and flexibility
                string assemblyFolder = string.IsNullOrEmpty(executingAssembly.Location) ? string.Empty : Path.GetDirectoryName(executingAssembly.Location);
                // With no assembly location the path is just the file name, so File.Exists then
                // looks in the current directory.
                string schemaPhysPath = Path.Combine(assemblyFolder ?? string.Empty, sourceName);

                // For example, ChannelConfigSchema.xsd not found on disk is looked up as the
                // resource SolriVia.ChannelConfigSchema.xsd.
                if (File.Exists(schemaPhysPath))
                {
                    sourceData = new FileStream(schemaPhysPath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // Change the fileName to include the namespace, so we can load content
                    // from files that have the same name but are in different namespaces
                    sourceName = String.Format("{0}.{1}", baseNamespace, sourceName);

                    // Create a stream to the requested xsd content
                    sourceData = executingAssembly.GetManifestResourceStream(sourceName);
                }

                // GetManifestResourceStream returns null for an unknown resource name, which is
                // turned into a descriptive ArgumentException.
                if (sourceData == null)
                {
                    throw new ArgumentException(String.Format(Properties.Resources.XSDContentNotFoundFormat, sourceName, schemaPhysPath));
                }

                // Read the source data into an XmlSchema object using our event handler
                return XmlSchema.Read(XmlReader.Create(sourceData, settings), XSDLoadEventHandler);
            }
            finally
            {
                // The source stream is closed whether reading succeeded or threw.
                if (sourceData != null)
                    sourceData.Close();
            }
        }

        /// <summary>
        /// The XSD load event handler.
        /// </summary>
        protected static void XSDLoadEventHandler(object sender, ValidationEventArgs e)
        {
            var message = e.Message;

            // Although we aren't actually loading an xml document, we are loading it, so for logging purposes we
            // need to change the event message prefix
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    message = String.Format(Properties.Resources.XSDLoadErrorMessage + " {0}", e.Message);
                    break;
                case XmlSeverityType.Warning:
                    message = String.Format(Properties.Resources.XSDLoadWarningMessage + " {0}", e.Message);
                    break;
            }

            // Both errors and warnings end up here, so any schema warning aborts the read with an
            // OperationCanceledException carrying the prefixed message.
            throw new OperationCanceledException(message);
        }

        protected static XmlSchema GetSchema(string sourceName)
        {
            return GetSchema("SolriVia", sourceName);
        }

        internal static string ScrubPathName(string trial)
        {
            return ScrubPathName(trial, string.Empty);
        }

        /// <summary>
        /// Splits on every invalid file-name character and drops empty pieces; for example,
        /// "In/Out" with an empty separator becomes "InOut", and a name made only of invalid
        /// characters becomes empty.
        /// </summary>
        internal static string ScrubPathName(string trial, string separator)
        {
            char[] badChars = Path.GetInvalidFileNameChars();
            string[] okChars = trial.Trim().Split(badChars, StringSplitOptions.RemoveEmptyEntries);

            return string.Join(separator, okChars);
        }

        /// <summary>
        /// Gives a comparable form of a path: resolved through Uri, expanded to a full path,
        /// trailing separators removed and upper-cased, so C:\Data\ becomes C:\DATA.
        /// </summary>
        internal static string NormalizePath(string path)
        {
            // The Uri constructor throws on a relative path, so callers must pass an absolute path
            // or a file URI.
            return Path.GetFullPath(new Uri(path).LocalPath)
                       .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                       .ToUpperInvariant();
        }

        #endregion Private Methods

        #endregion

        /// <summary>
        /// Any exception, including from email sending or the event log, is caught and logged here,
        /// so callers never see a failure.
        /// </summary>
        public void SendNotification(string message, EventLogEntryType entryType, int eventId, byte[] binaryData)
        {
            try
            {
                // Reads the shared settings once inside the lock, so a concurrent change to
                // EmailSettings does not affect this send.
                lock (_emailSendLock)
                {
                    var emailSendSettings = EmailSettings;

                    if (emailSendSettings != null)
                    {
                        var sendEmail = false;
                        var formattedMessage = string.Empty;

                        if (emailSendSettings.EmailNotificationsAreEnabled)
                        {
                            switch (entryType)
                            {
                                case EventLogEntryType.Error:
                                    if (emailSendSettings.SendErrorNotifications == true)
                                    {
                                        sendEmail = true;
                                        formattedMessage = string.Format(Properties.Resources.EmailErrorFormat, message);
                                    }
                                    break;

                                case EventLogEntryType.Warning:
                                    if (emailSendSettings.SendWarningNotifications == true)
                                    {
                                        sendEmail = true;
                                        formattedMessage = string.Format(Properties.Resources.EmailWarningFormat, message);
                                    }
                                    break;

                                case EventLogEntryType.Information:
                                    if (emailSendSettings.SendInformationalNotifications == true)
                                    {
                                        sendEmail = true;
                                        formattedMessage = string.Format(Properties.Resources.EmailInformationalFormat, message);
                                    }
                                    break;

                                default:
                                    // Thrown only when notifications are enabled; the outer catch
                                    // then logs it and the event log entry is skipped.
                                    throw new Exception("Invalid Entry Type");
                            }
                        }

                        if (sendEmail == true)
                        {
                            // Only the returned exception is acted on; a failed send is logged,
                            // and the event log write still follows.
                            var (success, ex) = SolriVia.EmailSettings.SendEmail(emailSendSettings, formattedMessage);
                            if (ex != null)
                            {
                                Log.Error(0, ex.ToLogString());
                            }
                        }
                    }
                }

                // Send the event log message
                lock (_eventLogLock)
                {
                    // Setting Source once ties every later entry to the job status source name.
                    if (_printJobStatusEventLog == null)
                    {
                        _printJobStatusEventLog = new System.Diagnostics.EventLog();
                        _printJobStatusEventLog.Source = _printJobStatusSourceName;
                    }

                    // The category is always 0; binaryData is attached to the entry as given.
                    _printJobStatusEventLog.WriteEntry(message, entryType, eventId, 0, binaryData);
                }
            }
            catch (Exception ex)
            {
                // Logged with event id 0 through Log rather than the job status event log, so a
                // failing event log does not recurse into itself.
                Log.Error(0, ex.ToLogString());
            }
        }

    }
}
