using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SimpleChannels;

namespace SolriVia
{
    /// <summary>
    /// A channel step that is an inlet step that watches a folder for incoming files and helps get them sent off to other
    /// authorized directories when their operations are done with them.
    /// </summary>
    public class FolderWatcherStep : InletStepBase
    {
        /// <summary>
        /// Root of Data Automation ProgramData settings.
        /// </summary>
        private static readonly string _programDataFolderForDataAutomation =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Syranex Corp\Data Automation");

        /// <summary>
        /// Get the internal reprint data folder for the ZALVIREL channel to use with the channel number.
        /// @param channelNumber The number of the channel.
        /// E.g., if the program data root DataAutomation folder is D:\ProgramData\Syranex Corp\Data Automation,
        /// then ChannelReprintDataFolderPath(0) == D:\ProgramData\Syranex Corp\Data Automation\Channel-0\ReprintData
        /// </summary>
        public static string ChannelReprintDataFolderPath(uint channelNumber)
        {
            return Path.Combine(_programDataFolderForDataAutomation, "Channel-" + channelNumber, "ReprintData");
        }

        /// <summary>
        /// Channel name.
        /// </summary>
        private string _channelName;
        /// <summary>
        /// The watcher used for looking for file drops.
        /// </summary>
        protected FileSystemWatcher Watcher;
        /// <summary>
        /// The folder the watcher is watching for file drops in.
        /// </summary>
        protected string WatchFolder;
        /// <summary>
        /// The folder to move the picked up files to for ZALVIREL's internal use.
        /// </summary>
        protected string WorkFolder;
        /// <summary>
        /// The internal folder to store the reprint data zip in.
        /// </summary>
        protected string ReprintDataFolder;
        /// <summary>
        /// The filter for what types to watch for in the WatchFolder file drop.
        /// </summary>
        protected string FileFilter;
        /// <summary>
        /// The folder to move 'error' files to.
        /// </summary>
        protected string ErrorFolder;
        /// <summary>
        /// A list of files pending handling/that are queued up to be handled by the main application.
        /// </summary>
        protected ConcurrentDictionary<string, Handler> Pending;
        /// <summary>
        /// A list of files in the middle of being handled by the main program (in a "working" state).
        /// </summary>
        protected ConcurrentDictionary<string, Handler> Working;
        /// <summary>
        /// The number of labels to create automatically, as specified by the ZALVIREL channel setup.
        /// </summary>
        protected int DefaultLabelCount;

        /// <summary>
        /// Helps reconnect a disconnected watcher.
        /// </summary>
        protected Timer retryConnectionTimer;

        /// <summary>
        /// The number of milliseconds between attempts to reconnect the watcher to the watch folder.
        /// </summary>
        protected int retryTimerClock = 10000;

        /// <summary>
        /// Initialize the folder watcher step of an ZALVIREL channel.
        /// </summary>
        /// <param name="name">The name of this channel step.</param>
        /// <param name="outlet">The outlet queue to put finished work items into.</param>
        public FolderWatcherStep(string name, IWorkQueue outlet)
                : base(name, Properties.Resources.FolderWatchStepReportName, outlet)
        {
            Watcher = null;
            Pending = null;
            Working = null;
        }

        /// <summary>
        /// Initialize this step and the channel this step belongs to.
        /// </summary>
        /// <param name="configBase">The configuration of this channel.</param>
        public override void Init(ChannelConfigBase configBase)
        {
            var config = (ChannelConfig)configBase;
            if (Watcher != null)
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.WatcherInitErrorFormat, DisplayName));
            }
            _channelName = config.ChannelName;
            DefaultLabelCount = config.DefaultLabelCount;

            // An IOException here, for example from an unreachable network share, falls back to a
            // watcher without a path plus a retry timer.
            try
            {
                // Create any folders that don't exist
                WatchFolder = config.WatchFolderPath.Trim();
                // A missing watch folder is created rather than treated as an error.
                if (!Directory.Exists(WatchFolder))
                {
                    Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.CreatedWatchFolderFormat, WatchFolder, _channelName);
                    Directory.CreateDirectory(WatchFolder);
                }
                FileFilter = config.WatchFileFilter.Trim();
                // Use all files in the folder if no filter is specified
                if (string.IsNullOrEmpty(config.WatchFileFilter) || string.IsNullOrWhiteSpace(config.WatchFileFilter))
                {
                    FileFilter = "*.*";
                }
                WorkFolder = config.InternalWorkFolderPath.Trim();
                if (!Directory.Exists(WorkFolder))
                {
                    Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.CreatedWorkFolderFormat, WorkFolder, _channelName);
                    Directory.CreateDirectory(WorkFolder);
                }
                ErrorFolder = config.ErrorFolderPath.Trim();
                if (!Directory.Exists(ErrorFolder))
                {
                    Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.CreatedErrorFolderFormat, ErrorFolder, _channelName);
                    Directory.CreateDirectory(ErrorFolder);
                }
                ReprintDataFolder = ChannelReprintDataFolderPath(config.ChannelId);
                if (!Directory.Exists(ReprintDataFolder))
                {
                    Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.CreatedReprintDataFolderFormat, ReprintDataFolder, _channelName);
                    Directory.CreateDirectory(ReprintDataFolder);
                }

                // Set up the folder watcher
                WatchFolderAndFilterSetup(config);
                InitWatcher(true);
            }
            catch (IOException) // Watch folder doesn't exist
            {
                WatchFolderAndFilterSetup(config);
                // When the folder is missing, the watcher is built without a Path and stays idle
                // until ReinitializeWatcher finds the folder.
                InitWatcher(Directory.Exists(WatchFolder));
                // Create a timer that periodically tries to reconnect the watcher to the watch folder
                retryConnectionTimer = new Timer(ReinitializeWatcher, null, 0, retryTimerClock);
            }
        }

        /// <summary>
        /// Set up the internal state for folder watching.
        /// </summary>
        /// <param name="config">The configuration of this channel.</param>
        private void WatchFolderAndFilterSetup(ChannelConfig config)
        {
            WatchFolder = config.WatchFolderPath.Trim();
            FileFilter = config.WatchFileFilter.Trim();
            // Use all files in the folder if no filter is specified
            if (string.IsNullOrEmpty(config.WatchFileFilter) || string.IsNullOrWhiteSpace(config.WatchFileFilter))
            {
                FileFilter = "*.*";
            }
            WorkFolder = config.InternalWorkFolderPath.Trim();
            ErrorFolder = config.ErrorFolderPath.Trim();
            ReprintDataFolder = ChannelReprintDataFolderPath(config.ChannelId);
        }

        /// <summary>
        /// Initializes the watcher before the channel can run.
        /// </summary>
        public void InitWatcher(bool watchFolderExists=true)
        {
            // Replaces both tracking dictionaries, so files tracked by an earlier watcher are
            // forgotten.
            Watcher = new FileSystemWatcher();
            Pending = new ConcurrentDictionary<string, Handler>();
            Working = new ConcurrentDictionary<string, Handler>();

            // Only set the watch path if the folder exists
            if (watchFolderExists)
            {
                Watcher.Path = WatchFolder;
            }
            Watcher.Filter = FileFilter;
            // LastAccess and Size changes also raise Changed, which is why Changed creates a
            // handler for files it has not seen.
            Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
                | NotifyFilters.LastAccess;
            Watcher.Changed += watcher_Changed;
            Watcher.Created += watcher_Created;
            Watcher.Renamed += watcher_Renamed;
            Watcher.Error += watcher_Error;
            // The buffer is set to 32768 bytes; overflows past it come through watcher_Error.
            Watcher.InternalBufferSize = 32768; // 32 KB
        }

        public override void PrepareBeforeRun()
        {
            base.PrepareBeforeRun();

            // A watcher built without a path (the watch folder was unreachable at Init) stays idle:
            // ReinitializeWatcher checks the folder and enables a watcher once the folder is back.
            if (string.IsNullOrEmpty(Watcher.Path))
            {
                return;
            }

            // Look in the watcher folder for any files that might've been dropped there before starting the channel.
            CheckForFilesOnStartup();

            Watcher.EnableRaisingEvents = true;
        }

        public override void CleanupAfterRun()
        {
            base.CleanupAfterRun();
            // Stopping events first keeps new handlers from being added while the dictionaries are
            // cleared; handler tasks already running still finish.
            Watcher.EnableRaisingEvents = false;
            Pending.Clear();
            Working.Clear();
        }

        public override void CleanupBeforeShutDown()
        {
            base.CleanupBeforeShutDown();
            // The reconnect timer stops with the channel, so it builds no watcher after shutdown.
            retryConnectionTimer?.Dispose();
            CleanupAfterRun();
            Watcher.Dispose();
            Watcher = null;

            // Move any remaining files from the work folder to the error folder; the work folder is
            // missing when the watch folder was unreachable at Init and no file has come in since.
            foreach (string file in Directory.Exists(WorkFolder) ? Directory.EnumerateFiles(WorkFolder, FileFilter) : Enumerable.Empty<string>())
            {
                string fileName = string.Empty;
                try
                {
                    fileName = Path.GetFileName(file);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    var errorFile = Path.Combine(ErrorFolder, fileName);
                    if (File.Exists(errorFile))
                    {
                        File.Delete(errorFile);
                    }
                    File.Move(file, errorFile);
                }
                catch (IOException ex)
                {
                    Registrar.GetInstance().Log.ErrorFormat(0, Properties.Resources.FileCleanupFormat, ex, fileName, ErrorFolder);
                }
            }
        }
        /// <summary>
        /// FileSystemWatcher Created event handler; for files that are newly created in the watch folder.
        /// </summary>
        /// <param name="sender">The sender of the file.</param>
        /// <param name="e">Arguments for a file system event.</param>
        protected void watcher_Created(object sender, FileSystemEventArgs e)
        {
            Handler handler;
            string fileName = e.Name;
            string fileProperPath = e.FullPath;
            // A path already pending is skipped, so a second Created event for the same path does
            // not start a second move.
            if (Pending.TryGetValue(fileProperPath, out handler)) // If we have already presented a file to the handler
            {
                // We can't handle this very well, so just return to be safe
                return;
            }

            handler = CreateMoveHelper(fileProperPath, Path.Combine(WorkFolder, fileName));
            Pending.TryAdd(fileProperPath, handler);
            handler.HandleFileOperation();
        }

        /// <summary>
        /// FileSystemWatcher Changed event handler; mainly for the events where files are written to
        /// from within the Watched directory
        /// </summary>
        /// <param name="sender">The sender of the file.</param>
        /// <param name="e">Arguments for a file system event.</param>
        protected void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            string filePath = e.FullPath;
            Handler handler;
            // The first Changed event after Created promotes the entry to Working and hands the
            // same handler on again; a handler moves its file once, so the second start does nothing.
            if (Pending.TryGetValue(filePath, out handler)) // Check pending
            {
                // It is in pending so move away from pending
                Pending.TryRemove(filePath, out handler);
                // Add to working regardless of whether or not it is already there
                Working.TryAdd(filePath, handler);
                handler.HandleFileOperation(); // Start handling the incoming work item
                return;
            }
            // A path already in Working is skipped, so repeated change events for a file being
            // moved do nothing.
            if (Working.TryGetValue(filePath, out handler)) // Check working if not pending
            {
                return; // Don't handle stuff again
            }
            handler = CreateMoveHelper(filePath, Path.Combine(WorkFolder, e.Name));
            Working.TryAdd(filePath, handler);
            handler.HandleFileOperation();
        }

        /// <summary>
        /// FileSystemWatcher Error event handler to handle failures in the notification system (internal buffer overflow, etc.).
        /// Starts reconnecting if the watched folder has gone away.
        /// </summary>
        /// <param name="sender">The watcher</param>
        /// <param name="e">The error file as an argument.</param>
        protected void watcher_Error(object sender, ErrorEventArgs e)
        {
            // A folder that still exists, such as after a buffer overflow, is not reconnected;
            // only a vanished folder starts the retry timer.
            if (!Directory.Exists(Watcher.Path))
            {
                retryConnectionTimer = new Timer(ReinitializeWatcher, null, 0, retryTimerClock);
            }
        }

        /// <summary>
        /// Helper method to process files already present in the watch folder.
        /// Exceptions encountered while enumerating the folder (e.g., access denied) are passed on to the caller.
        /// </summary>
        private void CheckForFilesOnStartup()
        {
            // Files are handled oldest first by creation time; each gets a move helper targeting
            // the same file name in the work folder.
            var startupFiles = Directory.EnumerateFiles(WatchFolder, FileFilter)
                                        .Select(startupFileName => new FileInfo(startupFileName)).ToList();
            if (startupFiles.Count > 0)
            {
                // Start handling files present before the channel was first started (if any).
                var helpers = from f in startupFiles.OrderBy(f => f.CreationTime)
                              let inputFilePath = f.FullName
                              let inputDataFilePath = Path.Combine(WorkFolder, Path.GetFileName(f.Name))
                              select CreateMoveHelper(inputFilePath, inputDataFilePath);
                foreach (Handler helper in helpers)
                {
                    Working.TryAdd(helper.SourcePathName, helper);
                    helper.HandleFileOperation();
                }
            }
        }

        /// <summary>
        /// Method is called by a timer of a specified length that takes the current information used by the watcher to
        /// instate event handlers for the file watcher and takes initial action if a file is present.
        /// </summary>
        /// <param name="state">(Required by the timer method to be present as an argument.)</param>
        private void ReinitializeWatcher(Object state)
        {
            // Does nothing until the watch folder exists; the timer keeps firing every
            // retryTimerClock ms until then.
            if (Directory.Exists(WatchFolder))
            {
                // Some action needed when the network drive is in reconnect and not simply destructing the watcher
                if (Watcher != null)
                {
                    // Handlers are detached so the old watcher no longer raises events into this
                    // step; it is not disposed here.
                    Watcher.Changed -= watcher_Changed;
                    Watcher.Created -= watcher_Created;
                    Watcher.Renamed -= watcher_Renamed;
                    Watcher.Error -= watcher_Error;
                }
                // Very simple implementation passes the global folder watch path and some earlier filter
                Watcher = new FileSystemWatcher();
                Watcher.Path = WatchFolder;
                Watcher.Filter = FileFilter;
                Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite
                    | NotifyFilters.LastAccess;
                Watcher.Changed += watcher_Changed;
                Watcher.Created += watcher_Created;
                Watcher.Renamed += watcher_Renamed;
                Watcher.Error += watcher_Error;
                Watcher.InternalBufferSize = 32768; // 32 KB

                // Exit the checking timer
                retryConnectionTimer.Dispose();

                // Keep in invocation same as at time of startup of channel
                CheckForFilesOnStartup();
                Watcher.EnableRaisingEvents = true;
            }
        }

        /// <summary>
        /// FileSystemWatcher Renamed event handler; mainly for the events where file names themselves are changed within
        /// the Watched directory
        /// </summary>
        /// <param name="sender">The sender of the file.</param>
        /// <param name="e">Arguments for a file system event.</param>
        protected void watcher_Renamed(object sender, FileSystemEventArgs e)
        {
            // Renamed files are always handed to a new handler without checking Pending or
            // Working, so a duplicate move attempt just finds the source gone.
            Handler handler = CreateMoveHelper(e.FullPath, Path.Combine(WorkFolder, e.Name));
            Working.TryAdd(handler.SourcePathName, handler);
            handler.HandleFileOperation();
        }

        /// <summary>
        /// Creates a new helper to move a file from a source to a destination.
        /// </summary>
        /// <param name="source">The source path name.</param>
        /// <param name="dest">The destination path name.</param>
        /// <returns>The move helper.</returns>
        private Handler CreateMoveHelper(string source, string dest)
        {
            var handler = new Handler(_channelName);
            // Folder drops always use Move mode, so the source file leaves the watch folder.
            handler.Init(Handler.Mode.Move, source, dest, DefaultLabelCount, this);
            return handler;
        }

        /// <summary>
        /// Passes the incoming work item through unchanged.
        /// </summary>
        /// <param name="w">The work item.</param>
        /// <returns>The same work item.</returns>
        protected override WorkItem ProcessWorkItem(WorkItem w)
        {
            return w;
        }

        /// <summary>
        /// Helper class that helps to replace copy and rename operations with actions that move the file when it is free
        /// to move. This is just a helper for the step because it takes a bit of time for a file transfer to complete and for
        /// a file handle to release on multiple platforms.
        /// </summary>
        protected class Handler
        {
            /// <summary>
            /// The name of the channel.
            /// </summary>
            private readonly string _channelName;

            /// <summary>
            /// The source path name.
            /// </summary>
            public string SourcePathName { get; private set; }
            /// <summary>
            /// The destination path name.
            /// </summary>
            private string _destPathName;
            /// <summary>
            /// When handled, what the method does with the file arguments
            /// </summary>
            public enum Mode
            {
                /// <summary>
                /// NeedInit marks a handler whose Init has not run; Init refuses to set it and may
                /// be called only once.
                /// </summary>
                NeedInit = 0,
                Move,
                Copy,
                Rename
            }
            /// <summary>
            /// The watcher step that the file handler helper wants to use when it is ready to move on.
            /// </summary>
            private FolderWatcherStep _step;

            /// <summary>
            /// Mode of the file handler.
            /// </summary>
            private Mode _mode;

            /// <summary>
            /// Count of copies to create by default for the work item.
            /// </summary>
            private int _copyCount;

            public Handler(string channelName)
            {
                _channelName = channelName;
                SourcePathName = null;
                _destPathName = null;
                _step = null;
                _mode = Mode.NeedInit;
                _copyCount = 1; // Init overwrites this
            }

            public void Init(Mode callerMode, string source, string destination, int copyCount, FolderWatcherStep callerStep)
            {
                if (callerMode == Mode.NeedInit)
                {
                    throw new ArgumentException(Properties.Resources.CannotChangeHandlerModeToInit);
                }
                if (_mode != Mode.NeedInit)
                {
                    throw new InvalidOperationException(Properties.Resources.CannotInitHandlerTwice);
                }
                _mode = callerMode;
                SourcePathName = source;
                _destPathName = destination;
                _step = callerStep;
                _copyCount = copyCount;
            }

            /// <summary>
            /// Handle the file operation, if possible.
            /// </summary>
            public void HandleFileOperation()
            {
                // A handler started twice (Created, then Changed) runs once: a second run would
                // delete the file the first one had just moved to the work folder.
                if (Interlocked.Exchange(ref _started, 1) == 1)
                {
                    return;
                }

                // The operation runs on a thread-pool task that is not awaited; its result and any
                // rethrown exception are not observed by the caller.
                new Task<bool>(Operate).Start();
            }

            private int _started;

            /// <summary>
            /// Called by 'thread' to actually operate on the file.
            /// </summary>
            /// <returns>Did the 'thread' work out?</returns>
            protected bool Operate()
            {
                try
                {
                    // False means the file vanished or stayed locked for the whole wait, so no
                    // work item is produced; the entry is dropped so a later event for the path
                    // starts a new attempt.
                    if (!FileIsFree(SourcePathName))
                    {
                        Untrack();
                        return false; // Couldn't do anything with the file
                    }

                    // Move the file to the work location
                    if (File.Exists(_destPathName))
                    {
                        File.Delete(_destPathName);
                    }
                    else // Make sure the destination folder exists
                    {
                        string folderpath = Path.GetDirectoryName(_destPathName);
                        if (!string.IsNullOrEmpty(folderpath) && !Directory.Exists(folderpath))
                        {
                            Directory.CreateDirectory(folderpath);
                        }
                    }
                    switch (_mode)
                    {
                        case Mode.Copy: File.Copy(SourcePathName, _destPathName, true); break;
                        case Mode.Move: File.Move(SourcePathName, _destPathName); break;
                        case Mode.Rename: File.Copy(SourcePathName, _destPathName, true); File.Delete(SourcePathName); break;
                        default: throw new InvalidOperationException(string.Format(Properties.Resources.UnknownFileHandlerOperationFormat, SourcePathName));
                    }

                    // Now remove the metadata from the step's internal cache because we handled the file
                    Untrack();

                    // Output path for the reprint data command
                    string reprintDataPathFormat = Path.Combine(_step.ReprintDataFolder, "{0}.zip");

                    // Prepare for output to the channel
                    var w = new WorkItem();
                    w.SetField("WorkItemType", WorkItemType.Regular, true);
                    w.SetField("InputDataFilePath", _destPathName, true);
                    // DateTime.Now records local time, not UTC.
                    w.SetField("CreateDateTime", DateTime.Now, true);
                    w.SetField("CopyCount", _copyCount, true);
                    w.SetField("OutputReprintDataPathFormat", reprintDataPathFormat, true);

                    // Hand-off to the next step
                    _step.OutletPut(w);

                    Registrar.GetInstance().Log.InfoFormat(0, Properties.Resources.FileWatchStep_IncomingFileFormat,
                            _channelName, Path.GetFileName(_destPathName));
                }
                catch (Exception ex)
                {
                    Registrar.GetInstance().Log.ErrorFormat(0, Properties.Resources.WatcherFileErrorFormat, ex,
                        SourcePathName, _destPathName);
                    // Logged and rethrown, so the failure ends the task; the entry leaves
                    // Pending and Working, so a later event for that path starts a new attempt.
                    Untrack();
                    throw;
                }
                return true; // Handled the file
            }

            /// <summary>
            /// Removes the file from the step's internal cache, from both dictionaries because the
            /// file may be tracked in either one, depending on which event queued it.
            /// </summary>
            private void Untrack()
            {
                Handler handler;
                _step.Working.TryRemove(SourcePathName, out handler);
                _step.Pending.TryRemove(SourcePathName, out handler);
            }

            /// <summary>
            /// Checks if a file (the source path name) is free (not locked).
            /// </summary>
            /// <param name="target">The path to check the lock status of.</param>
            /// <returns>Whether or not the file is now free.</returns>
            protected bool FileIsFree(string target)
            {
                // Retries every 500 ms until the budget runs out: 50000 / 500 = 100 attempts,
                // about 50 seconds.
                int asyncTimerMills = 50000; // Total milliseconds to keep trying to open the file
                bool isHandleAvailable = false; // Whether the file is free or not
                while (asyncTimerMills > 0 && !isHandleAvailable)
                {
                    try
                    {
                        if (!File.Exists(target))
                        {
                            return false; // Failed, nothing to handle
                        }
                        // FileShare.None succeeds only while no other process holds the file open,
                        // which shows the writer has finished.
                        FileStream stream = File.Open(target, FileMode.Open,
                                                FileAccess.Read, FileShare.None);
                        isHandleAvailable = (stream != null); //false result not really reachable
                        stream.Close();
                    }
                    catch (IOException) // File still locked
                    {
                        Thread.Sleep(500); // File was not decoupled from file lock; continue in the while loop
                        asyncTimerMills -= 500;
                    }
                    catch (Exception e)
                    {
                        // Errors other than IOException, such as access denied, are not retried.
                        throw new InvalidOperationException(string.Format(Properties.Resources.CannotObtainExclusiveLockFormat, e.GetType(), target), e);
                    }
                }

                return isHandleAvailable;
            }
        } // end of nested type Handler: FolderWatcherStep
    } // End of type FolderWatcherStep
} // end of namespace
