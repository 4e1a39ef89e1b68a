using DaEventViewerRuntime;
using DaEventViewerRuntime.SharedState;
using DaEventViewerRuntime.UI;
using SolriVia.Properties;
using SimpleChannels;
using SimpleChannels.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace SolriVia
{
    /// <summary>
    /// Final step of the channel. It decides whether a work item counts as printed, logs the
    /// success, then deletes or moves the input file and any temporary template files. Items that
    /// do not count yet are returned untouched.
    /// </summary>
    public class PrintResultsStep : OutletStepBase
    {
        string _channelName;
        uint _channelNumber;
        Guid _channelGuid;
        bool _shouldGenerateReprints;
        string _templateName;
        string _printerName;
        string _successPath;

        public const int PrintJobSuccessMsgCode = 1001;

        public PrintResultsStep(string name, IWorkQueue inlet)
            : base(name, Resources.PrintResultsStepReportName, inlet)
        {
        
        }

        public override void Init(ChannelConfigBase channelConfigBase)
        {    
            var cfg = (ChannelConfig)channelConfigBase;
            _channelName = cfg.ChannelName;
            _channelNumber = cfg.ChannelId;
            _channelGuid = cfg.ChannelGuid;
            _shouldGenerateReprints = cfg.ShouldGenerateReprints;
            _templateName = cfg.TemplateFile;
            _printerName = cfg.PrinterName;
            _successPath = cfg.SuccessFolderPath;

            var watchFolderPath = cfg.WatchFolderPath;
            // Without a success folder there is nothing to compare, and no success copies are made
            // later.
            if (string.IsNullOrEmpty(_successPath) == true)
            {
                return;
            }

            var normalizedWatchFolder = Registrar.NormalizePath(watchFolderPath);
            var normalizedSuccessFolder = Registrar.NormalizePath(_successPath);

            // A success folder equal to the watch folder is rejected at configuration time.
            // Otherwise copied files would land where input files are picked up.
            if (normalizedWatchFolder.Equals(normalizedSuccessFolder))
            {
                throw new ChannelConfigurationException(
                    string.Format(Resources.SuccessFolderFasilsWatchFolderMatchFormat
                                  , _successPath));
            }
        }       

        protected override WorkItem ProcessWorkItem(WorkItem item)
        {
           bool isReprint = false;

            //****************************************************************************************//
            WorkItemType wit;
            // An item with no WorkItemType is logged only if one of the two printed flags is true.
            // In that case it is treated as Regular from here on; otherwise it passes through
            // unlogged.
            if (item.TryGetField<SolriVia.WorkItemType>(WorkItemFieldNames.WorkItemType, out wit) == false)
            {//a work item that doesn't have a work item type is expected to be at the completion state
              //after the print job step if everything worked.
              if (item.GetField<bool>(WorkItemFieldNames.ChildWorkItemPrintedSuccesfully) == false
                && item.GetField<bool>(WorkItemFieldNames.ItemPrintedSuccesfully) == false)
                {
                    return item;
                }
                else
                {//so we will assume the default work item type is regular, but the idiom in the 
                //print results step specified in the documentation says that any work item without a  
                //work item type is a success if it has a true value for one of the 
                //ItemPrintedSuccessfully or the ChildWorkItemPrintedSuccesfully fields.
                    wit = SolriVia.WorkItemType.Regular;
                }
            }
            else if (wit == SolriVia.WorkItemType.Parent)
            {
               var childWorkitems = new List<WorkItem>();
               item.TryGetField<List<WorkItem>>(WorkItemFieldNames.ChildWorkItems,out childWorkitems);
                //all child work items that are to be processed will have caused the parent
                //work item to be processaed in the result step. we will only begin logging
                //the succes of the parent once ALL the children have been completed successfully, and
                //we won't consider a work item successfully completed unless it has a field
                //named ChildWorkItemPrintedSuccesfully that is true.
                if (childWorkitems.All((WorkItem ci)=>
                    {
                        return ci.GetField<bool>(WorkItemFieldNames.ChildWorkItemPrintedSuccesfully) == true
                            || ci.GetField<bool>(WorkItemFieldNames.ItemPrintedSuccesfully) == true;
                    }
                    ) == false
                    )
                        {   
                            // An incomplete parent goes back unlogged. It is logged later, when
                            // the last finishing child puts it back on the inlet.
                            return item;
                        }
            }
            else if (wit == SolriVia.WorkItemType.Regular)
            {//a regular work item is only logged as a success if one of the printed flags is set
              if (item.GetField<bool>(WorkItemFieldNames.ChildWorkItemPrintedSuccesfully) == false
                  && item.GetField<bool>(WorkItemFieldNames.ItemPrintedSuccesfully)==false)
              {
                  return item;
              }
            }

            //if we are here something has succeeded.
            if (item.HasField(WorkItemFieldNames.IsReprint))
            {
                isReprint = true;
                if (item.HasField(WorkItemFieldNames.ReprintRequestPath) == true)
                {//then this reprint job is the realy important fact, that we show in the service console. 
                 //technically everything following could have passed..so we log the reprint sucess rather than the 
                 //regular job success.
                    var reprintRequestPath = item.GetField(WorkItemFieldNames.ReprintRequestPath);
                    var formatedMessage = string.Format(Resources.ReprintProcessingDoneFormat, reprintRequestPath);
                    Registrar.GetInstance().Log.Info(0, formatedMessage);
                }
            }


            
            switch (wit)
            {
                case SolriVia.WorkItemType.Regular:
                    {
                        LogSuccessRegularOrChildWorkItem(item, _channelName, _templateName, _printerName, isReprint, false);
                        break;
                    }
                case SolriVia.WorkItemType.Parent:
                    {
                        LogSuccessParentWorkItem(item, _channelName, _templateName, isReprint);
                        break;
                    }
                case SolriVia.WorkItemType.Child:
                    {
var parent = item.GetField<WorkItem>(WorkItemFieldNames.ParentWorkItem);
                        if (parent != null)
                        {
                            item.SetField(WorkItemFieldNames.ParentWorkItem, null, false);
                            var childWorkItems = item.GetField<List<WorkItem>>(WorkItemFieldNames.ChildWorkItems);
                            lock (childWorkItems)
                            {
                            childWorkItems.Remove(item);
                                 

                            // The list is locked and the count tested inside the same lock. This
                            // way only one child can see the list reach zero, and the parent is
                            // re-queued exactly once.
                            if (childWorkItems.Count == 0)
                            {//the last child goes back to the parent for completion
                                // The parent passes through this step again and then meets the
                                // all-children-printed check above.
                                base.Inlet.Put(parent);
                            }
                            }
                        }

                        LogSuccessRegularOrChildWorkItem(item, _channelName, _templateName, _printerName, isReprint, true);
                        break;
                    }
                default:
                    // Only Regular, Parent and Child are handled. Any other type stops the item
                    // with an exception.
                    throw new ArgumentException("Invalid Case");
            }
    
            // Reprints are never copied to the success folder. Both the reprint input file and its
            // request file are deleted if still present.
            if (isReprint)
            {//if the work item is for a reprint job we do not mark it as a success and we do not copy it 
                //to the success folder, because the reprint job will take care of that when the reprint job runs,
                //and as such we do not need to delete the file in the export folder because it was never there,
                //instead the file was pulled out and the reprint data extracted into the reprintdata folder.
                var inputFilePath = item.GetField<string>(WorkItemFieldNames.InputDataFilePath);
                if (File.Exists(inputFilePath))
                {
                    File.Delete(inputFilePath);
                }

                if (item.HasField(WorkItemFieldNames.ReprintRequestPath) == true)
                {
                    var reprintRequestPath = item.GetField<string>(WorkItemFieldNames.ReprintRequestPath);
                    if (File.Exists(reprintRequestPath))
                    {
                        File.Delete(reprintRequestPath);
                    }
                }                
            }
            else
            {
                var inputFilePath = item.GetField<string>(WorkItemFieldNames.InputDataFilePath);
                if (inputFilePath != null && File.Exists(inputFilePath))
                {
                    // Child items never get a success copy, but their input file is still deleted
                    // below.
                    if (Directory.Exists(_successPath) && wit!=SolriVia.WorkItemType.Child)
                    {
                        var tempName = Path.Combine(_successPath, Path.GetFileNameWithoutExtension(inputFilePath));
                        // When a file of that name is already in the success folder, a suffix is
                        // added. It is the last digit of the year, the day of year unpadded, then
                        // HHmmss. For example, year digit 4, day 45 and 13:05:09 turn "report.csv"
                        // into "report445130509.csv".
                        if (File.Exists(tempName + Path.GetExtension(inputFilePath)))
                        {
                            var year = DateTime.Now.Year.ToString();
                            var yearchar = year[year.Length - 1];
                            var days = DateTime.Now.DayOfYear.ToString();
                            var ext = DateTime.Now.ToString("HHmmss");
                            tempName += yearchar.ToString() + days + ext;
                        }
                        // File.Copy without overwrite throws if the target already exists.
                        File.Copy(inputFilePath, tempName + Path.GetExtension(inputFilePath));
                    }
                    File.Delete(inputFilePath);
                }


                List<string> templates;
                // Items without template overrides are finished here.
                if (item.TryGetField(WorkItemFieldNames.TemplateOverridePaths, out templates) == false)
                {
                    return item;
                }


                //if any of those files are temp Eplan configured template versions,
                //we clean those up here too.
                var filteredTemptemplates = templates.Where((p) => { return File.Exists(p); }).ToList();
                foreach (var tempFile in filteredTemptemplates)
                {
                    File.Delete(tempFile);
                }
            }//end else if it was not a reprint job
             
             return item;
        }

        /// <summary>
        /// Builds one success message for a regular or child item. It is sent as a notification
        /// with a binary service record, and also logged for non-child items.
        /// </summary>
        void LogSuccessRegularOrChildWorkItem(WorkItem item, string channel, string templateFile, string printerName,bool isReprint,bool isChild)
        {
           var sb = new StringBuilder();
            int labelCount = item.GetField<int>(WorkItemFieldNames.LabelCount);
            var inputFilePath = item.GetField<string>(WorkItemFieldNames.InputDataFilePath);
            var dateTime = item.GetField<DateTime>(WorkItemFieldNames.CreateDateTime).ToString("G");
            var reprintCode = string.Empty;

            if (item.HasField(WorkItemFieldNames.ReprintCode))
            {
                reprintCode = item.GetField<string>(WorkItemFieldNames.ReprintCode);
                sb.Append(string.Format(( (isReprint) ? (Resources.ReprintFormat):(Resources.ReprintCodeFormat))
                    , reprintCode));
                sb.Append(Environment.NewLine + Environment.NewLine);
            }       


            //because this is used for reprints and also for Eplan printing
            //and the same datake will drive different printers depending on where it is printed.
            //we don't record that printer name with the work item but rather get it from the print results step
            //config. We also override that printer name in the console log and results file if we eventually find these
            //key value pairs in the work item. This allows us to log that the item was successfully printed on a different printer
            //than the printer configured for ANY work item that represents a reprint job OR an Eplan print job. Both 
            //Eplan jobs and reprint jobs will generate work items that cause this result step to run. Thereby we don't have to do any
            //checks here to see if the work item is associated to an Eplan printing or not.
            if (item.HasField(WorkItemFieldNames.ReprintPrinterName) == true)
            {
                printerName = item.GetField<string>(WorkItemFieldNames.ReprintPrinterName);
            }
            else if (item.HasField(WorkItemFieldNames.ChildWorkItemPrinterName) == true)
            {
                printerName = item.GetField<string>(WorkItemFieldNames.ChildWorkItemPrinterName);
            }           
          

            // For reprints the input path is the request file, so the original file name is shown
            // instead when it is known.
            if (isReprint == true && item.HasField(WorkItemFieldNames.ReprintOriginalFileName))
            { 
                inputFilePath = item.GetField<string>(WorkItemFieldNames.ReprintOriginalFileName);
            }
            sb.AppendFormat(Resources.ResultStep_PrintJobSentFormat, channel, labelCount);
            sb.Append(Environment.NewLine + Environment.NewLine);

            // Items without an input file report their category instead.
            if (string.IsNullOrEmpty(inputFilePath) == false)
            {
                sb.AppendLine(string.Format(Resources.ResultStep_FileProcessedFormat, inputFilePath));
            
            }
            else
            {
                var category = item.GetField<string>(WorkItemFieldNames.EplanCategory);
                sb.AppendLine(string.Format(Resources.ResultStep_EplanDataProcessedFormat, category));
            }

            sb.AppendLine(string.Format(Resources.ResultStep_TemplateFormat, templateFile));
            sb.AppendLine(string.Format(Resources.ResultStep_PrinterFormat, printerName));
            sb.AppendLine(string.Format(Resources.ResultsStep_DateTimeFormat,dateTime));
            byte[] daLogrecord = CreateDaServiceLogRecord(item, isReprint,DisplayNameForReporting);

            // Notifications always use event id 1000. The log entry below uses
            // PrintJobSuccessMsgCode instead.
            Registrar.GetInstance().SendNotification(sb.ToString(),
                         EventLogEntryType.Information,
                         1000,
                         daLogrecord);

            // Child items still send the notification but skip the log entry, because the parent's
            // summary covers them there.
            if (isChild == false)
            {//if this is a child print job, we log the acknowledge relative to the parent job, not the child. The regular
             //records are done for the child -mostly for the reprint data log. 
            Registrar.GetInstance().Log.Info(PrintJobSuccessMsgCode, sb);
            }//end if is not a child
        }
       
        /// <summary>
        /// Logs the success of a parent work item together with each of its successfully printed children.
        /// </summary>
        /// <param name="item">the work item to be logged</param>
        /// <param name="channel">the channel for which to log the work item to</param>
        /// <param name="templateFile">the name of the template file used by the work item</param>
        /// <param name="isReprint">whether the work item belongs to a reprint job</param>
        void LogSuccessParentWorkItem(WorkItem item, string channel, string templateFile,bool isReprint)
        {
            var sb = new StringBuilder();
            var reprintCode = string.Empty;

            if (item.HasField(WorkItemFieldNames.ReprintCode))
            {
                reprintCode = item.GetField<string>(WorkItemFieldNames.ReprintCode);
                sb.Append(string.Format((isReprint)?(Resources.ReprintFormat) : (Resources.ReprintCodeParentFormat)
                    , reprintCode));
                sb.Append(Environment.NewLine + Environment.NewLine);
            }
            var childWorkItems = item.GetField<List<WorkItem>>(WorkItemFieldNames.ChildWorkItems);
            // The total counts only children with ChildWorkItemPrintedSuccesfully set. The
            // completion check above also accepts ItemPrintedSuccesfully. For example, flagged
            // children with 3 and 5 labels plus an unflagged one with 4 give 8.
            int labelCount = 0;
            foreach (var i in childWorkItems)
            {
                if (i.GetField<bool>(WorkItemFieldNames.ChildWorkItemPrintedSuccesfully) == true)
                {
                    labelCount += i.GetField<int>(WorkItemFieldNames.LabelCount);
                }
            }
            

            sb.AppendFormat(Resources.ResultStep_PrintJobSentFormat,channel,labelCount);                          

            // One block per flagged child, each with that child's own printer and label count.
            foreach (var childItem in childWorkItems)
            {
                if (childItem.GetField<bool>(WorkItemFieldNames.ChildWorkItemPrintedSuccesfully) == true)
                {
                    var childLabelCount = childItem.GetField<int>(WorkItemFieldNames.LabelCount);
                    var inputFilePath = childItem.GetField<string>(WorkItemFieldNames.InputDataFilePath);
                    var dateTime = childItem.GetField<DateTime>(WorkItemFieldNames.CreateDateTime).ToString("G");
                    var childPrinterName = childItem.GetField<string>(WorkItemFieldNames.ChildWorkItemPrinterName);
                        sb.Append(Environment.NewLine + Environment.NewLine);
                        sb.AppendLine(string.Format(Resources.ResultStep_FileProcessedFormat, inputFilePath));
                        sb.AppendLine(string.Format(Resources.ResultStep_TemplateFormat, templateFile));
                        sb.AppendLine(string.Format(Resources.ResultStep_PrinterFormat, childPrinterName));
                        sb.AppendLine(string.Format(Resources.ResultStep_NumberOfLabelsFormat, childLabelCount));
                        sb.AppendLine(string.Format(Resources.ResultsStep_DateTimeFormat, dateTime));
                }
            }
            // The parent record uses the print summary name rather than the step's display name.
            byte[] daLogrecord = CreateDaServiceLogRecord(item, isReprint, Resources.PrintSummaryName);
          Registrar.GetInstance().SendNotification(sb.ToString(),
                       EventLogEntryType.Information,
                       1000,
                       daLogrecord);
          
            Registrar.GetInstance().Log.Info(PrintJobSuccessMsgCode, sb);
        }

        /// <summary>
        /// Serializes a success record for the service log. Reprint request info is attached only
        /// when a later reprint should be possible.
        /// </summary>
        byte[] CreateDaServiceLogRecord(WorkItem workItem, bool isReprint, string reportingDisplayName)
        {
            DaServiceReprintRequestInfo reprintRequestInfo = null;                    
            
            SolriVia.WorkItemType wit = workItem.GetField<SolriVia.WorkItemType>(WorkItemFieldNames.WorkItemType);
            // A parent has no single printer, because its children may each use a different one.
            var printerName = string.Empty; ;
            switch (wit)
            { 
                case SolriVia.WorkItemType.Regular:
                    printerName = _printerName; 
                    break;
                case SolriVia.WorkItemType.Child:
                    printerName = workItem.GetField<string>( WorkItemFieldNames.ChildWorkItemPrinterName);
                    break;
                case SolriVia.WorkItemType.Parent:
                    printerName = String.Empty;
                    break;
                default:
                    break;
            }
            string reprintCode = string.Empty;

            if (workItem.HasField(WorkItemFieldNames.ReprintCode))
            {
                reprintCode = workItem.GetField<string>(WorkItemFieldNames.ReprintCode);
                // A reprint printer replaces whatever printer was chosen by type.
                if(workItem.HasField(WorkItemFieldNames.ReprintPrinterName))
                {
                    printerName = workItem.GetField<string>(WorkItemFieldNames.ReprintPrinterName);
                }

            }
            // Reprint data is generated only for first prints of regular or child items, and only
            // when the channel enables reprints.
            bool shouldGenerateReprint = isReprint==false && wit != SolriVia.WorkItemType.Parent;
            if (_shouldGenerateReprints == false)
            {
                shouldGenerateReprint = false;
            }

            if (shouldGenerateReprint == true)
            {
                if (wit == SolriVia.WorkItemType.Regular || wit == SolriVia.WorkItemType.Child)
                {                    
                        reprintRequestInfo = new DaServiceReprintRequestInfo(workItem.GetField<Guid>(WorkItemFieldNames.ReprintGuid)
                        , workItem.GetField<uint>(WorkItemFieldNames.ReprintIndex)
                        , reprintCode
                        , _channelNumber
                        , _channelGuid
                        , printerName
                        ,DateTime.Now);                    
                }
            }

            // A reprint success also sets ReprintJobSucceeded. Otherwise
            // default(NotificationTrigger) adds no bits.
            return new DaServiceLogRecord(reportingDisplayName
                                          , DateTime.Now                                          
                                          , NotificationTrigger.DataAutomationLabelPrintSucceeded
                                          | ((isReprint==true) ? NotificationTrigger.ReprintJobSucceeded : default(NotificationTrigger))
                                          , _channelNumber 
                                          , _channelName 
                                          , _channelGuid 
                                          , printerName
                                          , reprintCode
                                          , reprintRequestInfo
                                          , null).SerializeToDaServiceBinaryData();
        }
    }
}
