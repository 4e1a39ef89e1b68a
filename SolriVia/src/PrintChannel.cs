/*
 * Assembles and runs the label-printing pipeline, and handles any step that fails. When the type
 * is first used, a static constructor loads a shared parts database and a renamed-parts map, which
 * steps read through static properties. Init resolves the error folder, builds a chain of steps
 * linked by work queues, and initializes every step. It then registers the queues and steps and
 * keeps the settings the error handler needs. HandleStepError is installed as the channel's step
 * error handler. It detaches a failed child item from its group, moves or deletes input files, and
 * sends an error notification. It also shares the final print queue with the pipeline and
 * remembers which group files it has already moved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DaEventViewerRuntime;
using DaEventViewerRuntime.UI;
using SolriVia.DataMapping;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using SimpleChannels;
using SimpleChannels.Utilities;

namespace SolriVia
{
    /// <summary>
    /// This channel applies defaults to each data record.  Then, if data is present
    /// in the destination field, also overrides defaults
    /// </summary>
    public class PrintChannel : ChannelBase
    {
        /// <summary>
        /// Stays null if the parts database factory throws, because the static constructor only
        /// logs that error.
        /// </summary>
        private static PartsDatabase _partsDatabase; //Store for reference by steps
        public static Dictionary<string, List<string>> RenamedPartsMap => _renamedPartsMap;
        /// <summary>
        /// Keyed by the fourth CSV column, with each value listing the first-column entries for
        /// that key. It stays null if the parts database factory throws first, since both loads
        /// share one try block.
        /// </summary>
        static Dictionary<string, List<string>> _renamedPartsMap; //Store for reference by steps for External Parts Database Factory
        public static PartsDatabase PartsDatabaseInstance => _partsDatabase; //Public Property for app access

        /// <summary>
        /// Both database paths and the map path sit under the machine-wide common application data
        /// folder. Exceptions are logged instead of rethrown, so a failed load does not make the
        /// type unusable.
        /// </summary>
        static PrintChannel()
        {
            string bwPartsDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.None), "Syranex Corp\\Syranex Workstation\\Components\\PartsDatabase\\SyranexMWParts.xml");
            string daPartsDbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.None), "Syranex Corp\\Syranex Workstation\\AddinsData\\DataAutomation\\SyranexMWParts.xml");
            string renamedPartsMapPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.None), "Syranex Corp\\Syranex Workstation\\Components\\PartsDatabase\\RenamedPartsMap.csv");
            try
            {
                PartsDBFactory factory = new PartsDBFactory(bwPartsDbPath, daPartsDbPath, null);
                _partsDatabase = factory.PartsDB;
                LoadRenamedPartsMap(renamedPartsMapPath);
            }
            catch (Exception ex)
            {
                Registrar.GetInstance().Log.Error(0, Properties.Resources.CannotLoadPartsDatabase, ex);
            }
        }

        /// <summary>
        /// base.Init runs before the handler is set and the steps are created. A relative error
        /// folder is resolved against the watch folder: Errors with watch folder C:\Watch becomes
        /// C:\Watch\Errors. An empty value stays empty.
        /// </summary>
        public override void Init(ChannelConfigBase configBase)
        {
            base.Init(configBase);

            ChannelConfig config = (ChannelConfig)configBase;

            this.StepErrorHandler = HandleStepError;

            this._errorFolderPath = config.ErrorFolderPath;
            if (!String.IsNullOrEmpty(this._errorFolderPath))
            {
                // If the error folder path is not absolute, use the watch folder path
                if (!Path.IsPathRooted(this._errorFolderPath))
                {
                    this._errorFolderPath = Path.Combine(config.WatchFolderPath, this._errorFolderPath);
                }
            }

            // The last queue is kept in _printOutput so that HandleStepError can put a parent item
            // back into the print stage.
            CreateSteps(config,
                        out var steps,
                        out var queues,
                        out this._printOutput);

            // Steps are initialized before they are added. If any Init throws, the
            // AggregateException leaves Init here, and the queues, steps and IsEnabled are not
            // set.
            InitializeSteps(steps, config);

            this.Queues.AddRange(queues);
            this.Steps.AddRange(steps);

            // These values are only read later by HandleStepError to build the failure
            // notification.
            this._channelName = config.ChannelName;
            this._channelGuid = config.ChannelGuid;
            this._channelNumber = config.ChannelId;
            this._shouldGenerateReprints = config.ShouldGenerateReprints;

            this._printerName = config.PrinterName;

            this.IsEnabled = true;

        }


        /// <summary>
        /// Each stage's output queue is the next stage's input. Source steps feed stepsInput, and
        /// then come control variables, data scheme, design file, map-and-apply, label printing and
        /// results. Steps are only constructed here; InitializeSteps calls Init on them.
        /// </summary>
        static void CreateSteps(ChannelConfig config,
                                out IList<ChannelStepBase> steps,
                                out IList<IWorkQueue> queues,
                                out IWorkQueue printOutput)
        {
            steps = new List<ChannelStepBase>();
            queues = new List<IWorkQueue>();


            WorkQueue stepsInput = new WorkQueue();
            queues.Add(stepsInput);

            // The reprints watcher, when used, writes into the same input queue as the main source
            // step, so reprint requests run through the full pipeline.
            if (config.ShouldGenerateReprints)
            {
                // With reprints always watch the eventlog
                steps.Add(new ReprintsWatcherStep(name: "ReprintsWatcher",
                                                  outlet: stepsInput));
            }
            else
            {
                Registrar.GetInstance().Log.Info(0, @"Not Watching For Reprints");
            }


            // An empty watch folder path selects the web socket listener as the input source
            // instead of the folder watcher.
            if (string.IsNullOrEmpty(config.WatchFolderPath))
            {
                // Setup to listen to a web socket
                steps.Add(new WebSocketListenerStep(name: "WebSocketListener",
                                                    outlet: stepsInput));
            }
            else
            {
                steps.Add(new FolderWatcherStep(name: "FolderWatcher",
                                                outlet: stepsInput));
            }

            WorkQueue controlVariablesOutput = new WorkQueue();
            queues.Add(controlVariablesOutput);
            steps.Add(new ApplyControlVariablesStep(name: "ApplyControlVariables",
                                                    inQueue: stepsInput,
                                                    outQueue: controlVariablesOutput));

            WorkQueue schemeOutput = new WorkQueue();
            queues.Add(schemeOutput);
            steps.Add(new CreateDataSchemeStep(name: "CreateDataScheme",
                                               inlet: controlVariablesOutput,
                                               outlet: schemeOutput));


            WorkQueue designOutput = new WorkQueue();
            queues.Add(designOutput);
            steps.Add(new GenerateDesignFileStep(name: "GenerateDesign",
                                                 inq: schemeOutput,
                                                 outq: designOutput));

            WorkQueue stepsOutput = new WorkQueue();
            queues.Add(stepsOutput);
            steps.Add(new MapAndApplyStep(name: "MapAndApply",
                                          inQueue: designOutput,
                                          outQueue: stepsOutput));

            // This queue feeds the results step. HandleStepError also puts a group's parent item
            // here once its last child has failed.
            printOutput = new WorkQueue();
            queues.Add(printOutput);
            steps.Add(new PrintLabelsStep(name: "PrintLabels",
                                          inq: stepsOutput,
                                          outq: printOutput));

            steps.Add(new PrintResultsStep("Results",
                                           inlet: printOutput));

        }




        /// <summary>
        /// Every step gets its Init call even after an earlier one fails. All failures are then
        /// thrown together, so one run reports every misconfigured step.
        /// </summary>
        static void InitializeSteps(IEnumerable<ChannelStepBase> steps, ChannelConfigBase config)
        {
            List<Exception> exceptions = new List<Exception>();
            foreach (var step in steps)
            {
                try
                {
                    step.Init(config);
                }
                catch (Exception exc)
                {
                    exceptions.Add(exc);
                }
            }

            if (exceptions.Any())
            {
                throw new AggregateException(exceptions);
            }
        }



        /// <summary>
        /// Because this is an iterator, none of its file moves, deletions or notifications happen
        /// until the caller enumerates the result. It yields nothing, and sends no notification,
        /// when the step or its current item is null. For a non-reprint, the same holds when no
        /// input path or error file name can be found. Otherwise it yields one display message
        /// after notifying.
        /// </summary>
        IEnumerable<string> HandleStepError(ChannelStepBase step, Exception ex)
        {
            if (step == null)
            {
                yield break;
            }

            WorkItem currentWorkItem = step.CurrentWorkItem;

            if (currentWorkItem == null)
            {
                yield break;
            }

            // Only the presence of the IsReprint field counts; its value is never read.
            bool isReprint = false;

            // Need to know if this is a reprint.
            if (currentWorkItem.HasField("IsReprint"))
            {
                isReprint = true;
            }


            string reprintCode = string.Empty;
            if (currentWorkItem.HasField("ReprintCode"))
            {
                //add ability to track reprint request in the log, need to get the reprint code so we can log in the event log that our print job failed
                reprintCode = currentWorkItem.GetField<string>("ReprintCode");
            }

            // Items without a WorkItemType field are handled as Regular, which skips the group
            // handling below.
            if (!currentWorkItem.TryGetField("WorkItemType", out WorkItemType workItemType))
            {
                workItemType = WorkItemType.Regular;
            }

            WorkItem parentItem = null;
            // if this item is part of a group of items, and there was an error,
            // we'll need to put the parent item in the queue, but remove the 
            // invalid item so we don't try sending it to a printer
            if (workItemType == WorkItemType.Child)
            {
                // The parent link is cleared before the child list is touched, so the failed child
                // no longer refers to its group.
                parentItem = currentWorkItem.GetField<WorkItem>("ParentWorkItem");
                // remove the link between the child and the parent
                currentWorkItem.SetField("ParentWorkItem", (object)null);

                if (parentItem != null)
                {

                    // The list comes from the failing item's own ChildWorkItems field. It is
                    // locked so that removal and the empty check happen together.
                    List<WorkItem> childItems = currentWorkItem.GetField<List<WorkItem>>("ChildWorkItems");
                    lock (childItems)
                    {
                        // remove this child from the parent's list
                        childItems.Remove(currentWorkItem);

                        // if this is the last child, put the parent in the Print queue
                        // otherwise we'll just lose the parent because it never gets printed.
                        // but if we don't remove the bad child from the parent, then
                        // we'll still end up printing a badly-generated message.
                        if (childItems.Count == 0 && _printOutput != null)
                        {
                            _printOutput.Put(parentItem);
                        }
                    }
                }

            }




            StringBuilder errorSb = new StringBuilder();
            string stackTrace = string.Empty;
            bool shouldWriteFile = true;


            string displayErrorName = string.Empty;

            // A failed reprint is not moved to the error folder. Its input data file and reprint
            // request file are deleted, and the message names the reprint code.
            if (isReprint)
            {
                displayErrorName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ReprintFailedFormat, reprintCode);


                if (currentWorkItem.HasField("ReprintRequestPath"))
                {
                    object reprintRequestPath = currentWorkItem.GetField("ReprintRequestPath");
                    string processingDone = String.Format(Properties.Resources.ReprintProcessingDoneFormat, reprintRequestPath);
                    displayErrorName = displayErrorName + Environment.NewLine + Environment.NewLine + processingDone;
                }

                errorSb.Append(String.Format(CultureInfo.CurrentCulture, Properties.Resources.ReprintFailedFormat, reprintCode));
                errorSb.Append(Environment.NewLine + Environment.NewLine);
                errorSb.Append(String.Format(CultureInfo.CurrentCulture, Properties.Resources.PrintChannel_ChannelErrorFormat, _channelName, step.DisplayNameForReporting));
                errorSb.Append(Environment.NewLine + Environment.NewLine);

                if (ex != null)
                {
                    errorSb.Append(ex.ToMessagesString());
                    stackTrace = ex.ToLogString();
                }

                // Each file is deleted only when its path is non-blank and the file exists.
                if (currentWorkItem.TryGetField("InputDataFilePath", out string inputDataFilePath))
                {
                    if (!String.IsNullOrWhiteSpace(inputDataFilePath))
                    {
                        if (File.Exists(inputDataFilePath))
                        {
                            File.Delete(inputDataFilePath);
                        }
                    }
                }

                if (currentWorkItem.HasField("ReprintRequestPath"))
                {
                    inputDataFilePath = currentWorkItem.GetField<string>("ReprintRequestPath");
                    if (!String.IsNullOrWhiteSpace(inputDataFilePath) && File.Exists(inputDataFilePath))
                    {
                        File.Delete(inputDataFilePath);
                    }
                }
            }
            else
            {




                // get the name of the input data file so we can generate
                // the error path/filename
                if (!currentWorkItem.TryGetField("InputDataFilePath", out string inputFile))
                {
                    yield break;
                }

                // This becomes the base name of the error file. For a group child it comes from
                // the parent's input path, so all children of one group map to the same error
                // file.
                string errorFile;

                // if the input item belongs to a group, it needs to match up 
                // with the parent, so grab the parent's data path, otherwise
                // sequentially printed labels might not be on the same job.
                if (parentItem != null)
                {
                    if (!parentItem.TryGetField("InputDataFilePath", out errorFile))
                    {
                        yield break;
                    }

                    errorFile = Path.GetFileNameWithoutExtension(errorFile);
                }
                else
                {
                    errorFile = Path.GetFileNameWithoutExtension(inputFile);
                }



                if (String.IsNullOrEmpty(errorFile))
                {
                    yield break;
                }

                string safeFileName = Path.Combine(_errorFolderPath, errorFile);

                // If the target name is already taken, a suffix is added: the last digit of the
                // year, the day-of-year number without padding, and the time as HHmmss. For
                // example, at 14:03:07 the suffix ends in 140307.
                if (File.Exists((safeFileName + Path.GetExtension(inputFile))) && (parentItem == null))
                {
                    Char y = (DateTime.Now.Year.ToString())[(DateTime.Now.Year.ToString()).Length - 1];
                    string dayNum = DateTime.Now.DayOfYear.ToString();

                    safeFileName = safeFileName + y.ToString() + dayNum + DateTime.Now.ToString("HHmmss");
                }
                else if (parentItem != null)
                {
                    //child item so we will not want to look for the data file because it was already moved/copied
                    if (_parentItems.ContainsKey(parentItem))
                    {
                        shouldWriteFile = false;
                    }
                    else if (File.Exists((safeFileName + Path.GetExtension(inputFile))))
                    {
                        Char y = (DateTime.Now.Year.ToString())[(DateTime.Now.Year.ToString()).Length - 1];
                        string dayNum = DateTime.Now.DayOfYear.ToString();

                        safeFileName = safeFileName + y.ToString() + dayNum + DateTime.Now.ToString("HHmmss");

                        _parentItems.Add(parentItem, safeFileName);
                    }
                    else
                    {
                        _parentItems.Add(parentItem, safeFileName);
                    }
                }

                try
                {
                    if (!Directory.Exists(_errorFolderPath))
                    {
                        Directory.CreateDirectory(_errorFolderPath);
                    }

                    // For children, the source path becomes the parent's input path, so the
                    // group's file is the one moved.
                    if (parentItem != null)
                    {
                        // in case we have lost the ghost of the original item
                        parentItem.TryGetField("InputDataFilePath", out inputFile);
                    }

                    // The file is copied, the original deleted, and the copy's write time set to
                    // now. Any I/O failure is logged and handling continues, so the notification
                    // is still sent.
                    if (File.Exists(inputFile) & shouldWriteFile)
                    {
                        File.Copy(inputFile, (safeFileName + Path.GetExtension(inputFile)));
                        File.Delete(inputFile);
                        File.SetLastWriteTime((safeFileName + Path.GetExtension(inputFile)), DateTime.Now);
                    }
                }
                catch (Exception rethrow)
                {
                    Registrar.GetInstance().Log.Error(0, rethrow);
                }




                // Template override files listed on the item are deleted if they still exist.
                if (currentWorkItem.TryGetField("TemplateOverridePaths", out List<string> templateOverrides))
                {
                    foreach (string rtoPath in templateOverrides.Where(File.Exists))
                    {
                        File.Delete(rtoPath);
                    }
                }

                // reprintCode is empty here unless the item carries a ReprintCode field.
                errorSb.Append(String.Format(CultureInfo.CurrentCulture, Properties.Resources.PrintFailedFormat, reprintCode));
                errorSb.Append(Environment.NewLine + Environment.NewLine);
                errorSb.Append(String.Format(CultureInfo.CurrentCulture, Properties.Resources.PrintChannel_ChannelErrorFormat, _channelName, step.DisplayNameForReporting));
                errorSb.Append(Environment.NewLine + Environment.NewLine);
                errorSb.Append(String.Format(CultureInfo.CurrentCulture, Properties.Resources.InputMovedToErrorFormat, errorFile, _errorFolderPath));
                errorSb.Append(Environment.NewLine + Environment.NewLine);

                if (ex != null)
                {
                    errorSb.Append(ex.ToMessagesString());
                    stackTrace = ex.ToLogString();
                }


                displayErrorName = string.Format(CultureInfo.CurrentCulture, Properties.Resources.InputMovedToErrorFormat, errorFile, _errorFolderPath);
            }


            DaServiceReprintRequestInfo reprintInfo = null;


            // The printer named in the notification is ReprintPrinterName if present, otherwise
            // ChildWorkItemPrinterName, otherwise the channel's configured printer.
            string printer = _printerName;

            if (currentWorkItem.HasField("ReprintPrinterName"))
            {
                printer = currentWorkItem.GetField<string>("ReprintPrinterName");
            }
            else if (currentWorkItem.HasField("ChildWorkItemPrinterName"))
            {
                printer = currentWorkItem.GetField<string>("ChildWorkItemPrinterName");
            }


            //On reprints we don't put the original GUID in a Failure event log if the reprint fails
            if (!(step is FolderWatcherStep) && !(step is ApplyControlVariablesStep) && !isReprint && _shouldGenerateReprints)
            {

                Guid reprintGuid = currentWorkItem.GetField<Guid>("ReprintGuid");
                uint reprintIndex = currentWorkItem.GetField<uint>("ReprintIndex");

                reprintInfo = new DaServiceReprintRequestInfo(reprintGuid, reprintIndex, reprintCode, _channelNumber, _channelGuid, printer, DateTime.Now);
            }


            // Every failure raises the Pause trigger, and reprint failures also raise
            // ReprintFailure. The log record is serialized and sent along with the notification
            // text.
            var notifyParam = new DaEventViewerRuntime.SharedState.DaServiceLogRecord(step.DisplayNameForReporting, DateTime.Now, NotificationTrigger.Pause | (isReprint ? NotificationTrigger.ReprintFailure : NotificationTrigger.None),
                _channelNumber, _channelName, _channelGuid, printer, reprintCode, reprintInfo, stackTrace).SerializeToDaServiceBinaryData();

            Registrar.GetInstance().SendNotification(errorSb.ToString(), EventLogEntryType.Error, 3000, notifyParam);

            yield return displayErrorName;
        }

        /// <summary>
        /// Returns at once if the map is already loaded. A missing file gives an empty map, not
        /// null. Read or parse errors are logged and leave the map null.
        /// </summary>
        private static void LoadRenamedPartsMap(string renamedPartsMapPath)
        {

            try
            {
                if (_renamedPartsMap != null)
                {
                    return;
                }
                // The Lazy is read through Value right away, so the file is parsed during this
                // call.
                LazyThreadSafetyMode mode = LazyThreadSafetyMode.ExecutionAndPublication;

                Lazy<Dictionary<string, List<string>>> rpmLazy =
                            new Lazy<Dictionary<string, List<string>>>(() =>
                            {
                                if (!File.Exists(renamedPartsMapPath))
                                {
                                    return new Dictionary<string, List<string>>();
                                }

                                using (Stream stream = new FileStream(renamedPartsMapPath, FileMode.Open, FileAccess.Read))
                                {
                                    Dictionary<string, List<string>> renamedPartsDictionary = new Dictionary<string, List<string>>();
                                    using (var reader = new StreamReader(stream))
                                    {
                                        while (!reader.EndOfStream)
                                        {
                                            var line = reader.ReadLine();
                                            // Any line containing Existing is skipped, which
                                            // includes a header line that uses that word.
                                            if (line != null && !line.Contains("Existing"))
                                            {
                                                var split = line.Split(',');
                                                // Lines need at least four comma-separated fields
                                                // and a non-empty fourth one. Lines A100,x,y,B200
                                                // and A101,x,y,B200 give B200 mapped to A100 and
                                                // A101.
                                                if (split.Length > 3 && split[3].Length > 0)
                                                {
                                                    if (renamedPartsDictionary.ContainsKey(split[3]))
                                                    {
                                                        renamedPartsDictionary[split[3]].Add(split[0]);
                                                    }
                                                    else
                                                    {
                                                        renamedPartsDictionary.Add(split[3], new List<string> { split[0] });
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    return renamedPartsDictionary;
                                }
                            },
                                mode);
                _renamedPartsMap = rpmLazy.Value;
            }

            catch (Exception exc)
            {
                Registrar.GetInstance().Log.Error(0, Properties.Resources.CannotLoadPartsDatabase, exc);
            }
        }
        /// <summary>
        /// Maps each group parent whose file has already gone to the error folder to the error path
        /// it was given.
        /// </summary>
        private readonly Dictionary<WorkItem, string> _parentItems = new Dictionary<WorkItem, string>();
        private string _errorFolderPath;
        private IWorkQueue _printOutput;
        private uint _channelNumber;
        private string _channelName;
        private Guid _channelGuid;
        private bool _shouldGenerateReprints;
        private string _printerName;
    }
}
