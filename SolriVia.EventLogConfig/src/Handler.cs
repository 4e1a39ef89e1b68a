using System;
using System.Diagnostics;
using System.Security.Principal;

namespace SolriVia.EventLogConfig
{
    /// <summary>
    /// Sets up and removes the event logs and event sources used by the service.
    /// </summary>
    public class Handler
    {

        public const string ServiceEventSourceName = "Syranex.DataAutomation";
        public const string ServiceEventLogName = "Syranex Data Automation";
        public const string SharedStateEventSourceName = "Syranex.SharedState.DataAutomation";
        public const string SharedStateEventLogName = "Syranex SS Data Automation";
        public const string JobStatusEventSourceName = "Syranex.JobStatus.DataAutomation";
        public const string JobStatusEventLogName = "Syranex JS Data Automation";

        /// <summary>
        /// Sets up the event log for the Service
        /// </summary>
        public static void ServiceEventLogInstall()
        {
            EventLogInstall(ServiceEventSourceName, ServiceEventLogName);
        }

        /// <summary>
        /// Sets up the event log for the SharedState
        /// </summary>
        public static void SharedStateEventLogInstall()
        {
            EventLogInstall(SharedStateEventSourceName, SharedStateEventLogName);
        }

        /// <summary>
        /// Sets up the event log for the JobStatus
        /// </summary>
        public static void JobStatusEventLogInstall()
        {
            EventLogInstall(JobStatusEventSourceName, JobStatusEventLogName);
        }

        /// <summary>
        /// Sets up the event log
        /// </summary>
        public static void EventLogInstall(string sourceName, string logName)
        {
            // Creating sources, resizing logs and changing channel access all need administrator
            // rights, so the check comes before any change.
            if (!UserRunningAsAdmin())
                throw new InvalidOperationException(Properties.Resources.AdminRightsRestart);
            if (!EventLog.SourceExists(sourceName))
            {
                // Creating the source also creates the log if it does not exist yet; the first
                // entry written below makes the new log show up under that name.
                EventLog.CreateEventSource(sourceName, logName);
                var log = new EventLog { Log = logName, Source = sourceName };
                log.WriteEntry(string.Format(Properties.Resources.EventSourceAssignedFmt, sourceName, logName));
            }
            else
                Console.WriteLine(string.Format(Properties.Resources.EventSourceExistsFmt, sourceName));

            // Runs whether or not the source was just created, so reinstalling still raises the
            // size and sets permissions on an existing log; 25600 KB is 25 MB.
            SetEventLogMaxSize(logName, sourceName, 25600 /*25MB*/);
            // Reads the current SDDL first so the permission step can keep existing entries and
            // skip when read access is already present.
            var currentSecurityString = GetSDDLSecurityString(logName);
            SetEveryoneReadPermissionsOnSDDLSecurityString(logName, currentSecurityString);
        }

        /// <summary>
        /// Removes the event log for the Service and SharedState
        /// </summary>
        public static void EventLogDelete()
        {
            // Only the Service and SharedState logs are removed here; the JobStatus log is left in
            // place.
            EventLogDelete(ServiceEventSourceName, ServiceEventLogName);
            EventLogDelete(SharedStateEventSourceName, SharedStateEventLogName);
        }

        /// <summary>
        /// Removes the event log
        /// </summary>
        /// <param name="sourceName"></param>
        public static void EventLogDelete(string sourceName, string logName)
        {
            if (!UserRunningAsAdmin())
                throw new InvalidOperationException(Properties.Resources.AdminRightsRestart);
            //Delete the Event Source
            var message = string.Format(Properties.Resources.EventSourceNotFoundFmt, sourceName);
            // Each removal is checked first, so running delete twice reports "not found" rather
            // than failing.
            if (EventLog.SourceExists(sourceName))
            {
                // The source is removed before the log, and the messages are printed only after
                // both steps have finished.
                EventLog.DeleteEventSource(sourceName);
                message = string.Format(Properties.Resources.EventSourceDeletedFmt, sourceName);
            }

            //Delete the even log
            var messageEventLog = string.Format(Properties.Resources.EventLogNotFoundFmt, logName);
            if (EventLog.Exists(logName))
            {
                EventLog.Delete(logName);
                messageEventLog = string.Format(Properties.Resources.EventLogDeletedFmt, logName);
            }

            Console.WriteLine(message);
            Console.WriteLine(messageEventLog);
        }

        /// <summary>
        /// Determines if the userRunning this process has admin rights
        /// </summary>
        /// <returns>True if the user is an admin</returns>
        private static bool UserRunningAsAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            // With no identity available, the caller is treated as not being an administrator.
            if (user == null)
                return false;

            var principal = new WindowsPrincipal(user);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Sets the max size of the syranex event logs from its 2MB default.
        /// </summary>
        /// <param name="logName"></param>
        /// <param name="sourceName"></param>
        /// <param name="sizeInKB"></param>
        private static void SetEventLogMaxSize(string logName, string sourceName, int sizeInKB)
        {
            var el = new EventLog { Log = logName, Source = sourceName };
            // Only grows the limit, so a log already configured larger than the requested size is
            // left as it is.
            if (el.MaximumKilobytes < sizeInKB)
                el.MaximumKilobytes = sizeInKB;
        }

        /// <summary>
        /// Escapes double quotes so the log name stays a single command line argument.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // A null name becomes empty, and quotes are escaped so that the log name cannot end
            // the quoted argument early.
            return (value ?? string.Empty).Replace("\"", "\\\"");
        }

        /// <summary>
        /// Gets the security string configured for the Syranex event logs so we can
        /// determine if the everyone permission read has been permitted.
        /// </summary>
        /// <param name="eventLogName"></param>
        /// <returns></returns>
        private static string GetSDDLSecurityString(string eventLogName)
        {
            // Facilitate output retrieval
            Process proc = new Process();
            proc.StartInfo.FileName = "wevtutil.exe";
            proc.StartInfo.Arguments = "gl \"" + EscapeArgument(eventLogName);
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;

            //Start and Wait for exit of the wevtutil process
            proc.Start();
            const int timeOut = 30000;
            // Waits at most 30 seconds for wevtutil, then throws rather than blocking the
            // installer.
            if (!proc.WaitForExit(timeOut))
                throw new TimeoutException();

            //Write the output of process to console.
            var exit_code = proc.ExitCode;
            Console.WriteLine("wevtutil.exe exit code: " + proc.ExitCode);
            var output = proc.StandardOutput.ReadToEnd();

            //Regex for the channelAccess string
            var chanRegex = new System.Text.RegularExpressions.Regex(@"^channelAccess:(.*)", System.Text.RegularExpressions.RegexOptions.Multiline);
            var channelAccessMatch = chanRegex.Match(output);
            if (!channelAccessMatch.Success)
                throw new InvalidOperationException(Properties.Resources.ChannelAccessMissing);
            // wevtutil prints "channelAccess: " with a space after the colon, so the split takes
            // the text after it; removing "\r" strips the carriage return that Windows line
            // endings leave, which Multiline "$"-less matching keeps in the captured line.
            return channelAccessMatch.Value.Split(new[] { "channelAccess: " }, StringSplitOptions.None)[1].Replace("\r", "");
        }

        /// <summary>
        /// Modifies teh current even log SDDL to facilitate the addition of read permissions to everyone.
        /// It does so via an appended (A;;0x1;;;WD)
        /// </summary>
        /// <param name="eventLogName"></param>
        /// <param name="currentSecurityString"></param>
        private static bool SetEveryoneReadPermissionsOnSDDLSecurityString(string eventLogName, string currentSecurityString)
        {
            var everyoneReadPermissions = "(A;;0x1;;;WD)";

            // Finding the exact ACE text means read for Everyone is already granted, so running
            // install again does not append a duplicate entry.
            if (currentSecurityString.Contains(everyoneReadPermissions))
            {
                Console.WriteLine(string.Format(Properties.Resources.EventLogReadPermissionSet, eventLogName));
                return true;
            }

            //The Everyone & Read permission is missing. Provide current ChannelAccess appended with (A;;0x1;;;WD)
            var newChannelAccess = currentSecurityString + everyoneReadPermissions;

            // Facilitate output redirection
            var proc = new Process();
            proc.StartInfo.FileName = "wevtutil.exe";
            proc.StartInfo.Arguments = "sl \"" + EscapeArgument(eventLogName) + "\" /ca:" + newChannelAccess;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;

            //Start and Wait for exit of the wevtutil process
            proc.Start();
            // Standard output is read before waiting, so wevtutil is not blocked by a full output
            // buffer.
            var output = proc.StandardOutput.ReadToEnd();
            const int timeOut = 30000;
            if (!proc.WaitForExit(timeOut))
                throw new TimeoutException();

            //Write the output of process to console.
            var exit_code = proc.ExitCode;
            Console.WriteLine("wevtutil.exe exit code: " + proc.ExitCode);
            if (!string.IsNullOrEmpty(output))
                Console.WriteLine(output);

            return true;
        }
    }
}
