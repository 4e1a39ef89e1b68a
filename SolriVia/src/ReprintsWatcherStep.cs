/*
 * Watches a per-channel folder of reprint request JSON files and turns each one into a reprint
 * work item on the outlet queue, while periodically deleting old zip files from the per-channel
 * reprint data folder. Init creates the work, error, request and data folders if missing and
 * configures a FileSystemWatcher but leaves it disabled. PrepareBeforeRun deletes stray
 * "*.csv.dar" files from the work folder, queues request files already present in creation-time
 * order, and only then enables watcher events. CleanupAfterRun turns events off, and
 * CleanupBeforeShutDown also disposes the watcher and clears the field so Init can run again.
 */
using DaEventViewerRuntime;
using DaEventViewerRuntime.UI;
using SolriVia.Properties;
using SimpleChannels;
using SimpleChannels.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace SolriVia
{
    public class ReprintsWatcherStep : InletStepBase
    {
        /// <summary>
        /// Used only to name the channel in the folder-creation log messages.
        /// </summary>
        string _channelName;
        protected FileSystemWatcher ReprintsWatcher;
        protected string ReprintRequestsFolder;
        protected string ReprintDataFolder;
        protected string WorkFolder;
        protected string ErrorFolder;
        protected string FileFilter;
        protected IWorkQueue _outlet;
        /// <summary>
        /// Null until the first cleanup pass, so the first call to ProcessInternalWorkItems always
        /// scans the data folder.
        /// </summary>
        DateTime? _lastFileCleanupCheck;
        /// <summary>
        /// One hour is the minimum gap between two cleanup scans.
        /// </summary>
        readonly TimeSpan _maxTimeBetweenChecks = new TimeSpan(1, 0, 0);
        /// <summary>
        /// Seven days; zip files whose creation time is older than this are deleted by the cleanup
        /// scan.
        /// </summary>
        readonly TimeSpan _maxAgeOfReprintData = new TimeSpan(7, 0, 0, 0, 0);

        /// <summary>
        /// Root shared by every channel: the common application data folder plus a fixed vendor
        /// subfolder, under which each channel gets its own subfolders.
        /// </summary>
        static readonly string _programDataFolderForDataAutomation =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         "Syranex Corp\\Data Automation");


        public ReprintsWatcherStep(string name, IWorkQueue outlet)
            : base(name, Resources.ReprintsWatchStepReportName, outlet)
        {
            ReprintsWatcher = null;
            _outlet = outlet;

        }
        #region Statics
        /// <summary>
        /// Needs only the channel number, e.g. channel 3 gives
        /// &lt;root&gt;\Channel-3\ReprintRequests; Init uses it to choose the watched folder.
        /// </summary>
        public static string ChannelReprintRequestsFolderPath(UInt32 channelNumber)
        {
            return Path.Combine(_programDataFolderForDataAutomation,
                              string.Format("Channel-{0}", channelNumber.ToString()),
                              "ReprintRequests");
        }
        
        /// <summary>
        /// Same layout as the request folder, e.g. channel 3 gives
        /// &lt;root&gt;\Channel-3\ReprintData.
        /// </summary>
        public static string ChannelReprintDataFolderPath(UInt32 channelNumber)
        {
            return Path.Combine(_programDataFolderForDataAutomation,
                              string.Format("Channel-{0}", channelNumber.ToString()),
                              "ReprintData");
        }

        #endregion
        public override void Init(ChannelConfigBase configBase)
        {
            var config = (ChannelConfig)configBase;


            // A second Init on the same instance throws, unless CleanupBeforeShutDown has set the
            // watcher back to null.
            if (ReprintsWatcher != null)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.WatcherInitErrorFormat, DisplayName));
            }

            _channelName = config.ChannelName;
            FileFilter = "*.json";

            // The path is trimmed before the existence check; a missing folder is logged and then
            // created.
            WorkFolder = config.InternalWorkFolderPath.Trim();
            if (!Directory.Exists(WorkFolder))
            {
                Registrar.GetInstance()
                      .Log.InfoFormat(0, Resources.CreatedWorkFolderFormat, WorkFolder, _channelName);               
                Directory.CreateDirectory(WorkFolder);
            }
            
            ErrorFolder = config.ErrorFolderPath.Trim();
            if (!Directory.Exists(ErrorFolder))
            {
                Registrar.GetInstance()
                        .Log.InfoFormat(0, Resources.CreatedErrorFolderFormat, ErrorFolder, _channelName);              
                Directory.CreateDirectory(ErrorFolder);
            }


            ReprintRequestsFolder = ReprintsWatcherStep.ChannelReprintRequestsFolderPath(config.ChannelId);
            if (!Directory.Exists(ReprintRequestsFolder))
            {
                Registrar.GetInstance()
                      .Log.InfoFormat(0, Resources.CreatedReprintRequestsFolderFormat, ReprintRequestsFolder, _channelName);                

                Directory.CreateDirectory(ReprintRequestsFolder);
            }

            ReprintDataFolder = ReprintsWatcherStep.ChannelReprintDataFolderPath(config.ChannelId);
            if (!Directory.Exists(ReprintDataFolder))
            {
                Registrar.GetInstance()
                        .Log.InfoFormat(0, Resources.CreatedReprintDataFolderFormat, ReprintDataFolder, _channelName);               

                Directory.CreateDirectory(ReprintDataFolder);
            }

            // The watcher is configured but not enabled; PrepareBeforeRun switches events on after
            // queueing the files already in the folder.
            ReprintsWatcher = new FileSystemWatcher();
            ReprintsWatcher.Path = ReprintRequestsFolder;
            ReprintsWatcher.Filter = "*.json";
            // Only creation-time changes raise Changed, which reprintWatcher_Changed forwards into
            // a new work item.
            ReprintsWatcher.NotifyFilter = NotifyFilters.CreationTime;
            ReprintsWatcher.Changed
                += new FileSystemEventHandler(reprintWatcher_Changed);

            // A 32 KB internal buffer lets a burst of file notifications be held before the
            // watcher overflows.
            ReprintsWatcher.InternalBufferSize = 32768;
         }

        protected override WorkItem ProcessInternalWorkItems()
        {
            //we don't have a work queue of workitems specific to this inlet.
            //so all the time that is spent running, we need to look for files
            //on a regular basis. This is how we will do it.
            if (_lastFileCleanupCheck.HasValue == true)
            {
                var now = DateTime.Now;
                var timeSince = now.Subtract(_lastFileCleanupCheck.Value);
                // CompareTo <= 0 means no more than an hour has passed, e.g. 40 minutes after the
                // last scan this returns null without touching the disk.
                if (timeSince.CompareTo(_maxTimeBetweenChecks) <= 0)
                {
                  return null;//don't bother spinning if we haven't waited enough time.
                }
            }
            // The timestamp is set before scanning, so even a scan that throws is not retried
            // until another hour has passed.
            _lastFileCleanupCheck= DateTime.Now;
            //get all the zip files in the reprint data folder
            //get the creation time
            //if its older than a specific age -delete the file
            var filepaths = Directory.GetFiles(ReprintDataFolder, "*.zip");
            foreach (var filepath in filepaths)
            {
              var dateCreated = File.GetCreationTime(filepath);
                // Example: a zip created eight days ago exceeds seven days and is deleted; one
                // created six days ago stays.
                if (DateTime.Now.Subtract(dateCreated).CompareTo(_maxAgeOfReprintData) > 0)
                {//delete the file
                    // A failed delete, such as a locked file, is ignored; the file is tried again
                    // on the next hourly scan.
                    try
                    {
                        File.Delete(filepath);
                    }
                    catch{}
                }
            }

            // Always null: this inlet produces its work items from the watcher and startup scan,
            // not from here.
            return null;         
        }
        protected override int? NumberOfWorkQueueChecks
        {
            //This is used to control the frequency at which the ProcessInternalWorkItems method
            //spins. If its not called or not assigned, the ProcessInternalWorkItems method will spin
            //with every cycle of the thread.
            get
            {
                return 30;
            }
        }

        //Prepare Run starts the file system watcher for new jobs coming into the folder
        public override void PrepareBeforeRun()
        {
            base.PrepareBeforeRun();

            // Each failed delete is ignored, so a locked leftover never stops the run from
            // starting.
            foreach (string removeDar in Directory.EnumerateFiles(WorkFolder, "*.csv.dar"))
            {//remove random dar files laying around
                try
                {
                    File.Delete(removeDar);
                }
                catch { }
            }

            // Sorting by creation time queues older requests first.
            List<FileInfo> files = (from startupFileName in Directory.EnumerateFiles(ReprintRequestsFolder, FileFilter)
                                    select new FileInfo(startupFileName)).OrderBy(x => x.CreationTime).ToList();

            //now add my files in the watch folder
            if (files.Count > 0)
            {//look for the startup files, we would have put some json in the startupfiles
                //on startup of the application, and this is where we process it
                foreach (FileInfo fileInfo in files)
                {
                    CreateWorkItemForReprintRequest(fileInfo.FullName); 
                }
            }
            ReprintsWatcher.EnableRaisingEvents = true;
            
            


        }
        public override void CleanupAfterRun()
        {
            base.CleanupAfterRun();

            // Events stop, but the watcher is kept so the next PrepareBeforeRun can enable it
            // again.
            ReprintsWatcher.EnableRaisingEvents = false;
         
        }
        public override void CleanupBeforeShutDown()
        {
            base.CleanupBeforeShutDown();

            // Events are disabled before disposal; nulling the field lets a later Init pass its
            // guard.
            this.CleanupAfterRun();
            ReprintsWatcher.Dispose();
            ReprintsWatcher=null;;
            
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, so work items may be queued
        /// concurrently with the startup scan.
        /// </summary>
        protected void reprintWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            var fileName = e.FullPath;
            CreateWorkItemForReprintRequest(fileName);
        }
        private void CreateWorkItemForReprintRequest(string inputFilePath)
        {
            // The "{0}" placeholder is left unformatted; the work item carries it as a format
            // string for the reprint data zip path.
            var outputDataPath = Path.Combine(ReprintDataFolder, "{0}.zip");
            var formattedmsg = string.Format(Resources.ReprintRequestProcessedFormat, inputFilePath);
            Registrar.GetInstance()
                                    .Log.Info(0, formattedmsg); 
         
            var workItem = new WorkItem();
            workItem.SetField(WorkItemFieldNames.WorkItemType, WorkItemType.Regular);
            // The request file path stands in for the input data path; PrintResultsStep deletes
            // this file once a reprint item succeeds.
            workItem.SetField(WorkItemFieldNames.InputDataFilePath, inputFilePath);//set the CSV equivalent..fake it
            workItem.SetField(WorkItemFieldNames.CreateDateTime, DateTime.Now);
            // PrintResultsStep tests only that this field exists, not its value.
            workItem.SetField(WorkItemFieldNames.IsReprint, true);//explicitly

            workItem.SetField(WorkItemFieldNames.InputReprintDataPathFormat, outputDataPath);
            workItem.SetField(WorkItemFieldNames.ReprintWorkFolder, WorkFolder);
        
            _outlet.Put(workItem);
            
            
         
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
