// Written for the build: what Batch Print offers the shell and the other apps through GetService.
// " IBatchPrintService" takes label files sent to Batch Print (added to a job, or to the job with a
// given id); "IApplicationFileService" opens a job package or adds a label file (a label handed as a
// stream is first written to the temp folder, from which the job never saves it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORVOVO.Common.Components;
using TORVOVO.ShellAppCommunication.AddInView;

namespace TORVOVO.BatchPrint.App
{
    public class BatchPrintApplicationSendToService
    {
        private readonly MainControl _mainControl;

        public BatchPrintApplicationSendToService(MainControl mainControl)
        {
            _mainControl = mainControl;
        }

        /// <summary>Re-reads the saved jobs and label files, so that a job id or file sent later is found.</summary>
        public void RefreshData()
        {
            BatchPrintApp.Current.RefreshFileMetadata();
        }

        /// <summary>Adds the files to the job with this id: an open tab, a saved package (opened), or a new job that takes the id.</summary>
        public void AddFilesToJob(IEnumerable<string> filePaths, Guid jobId)
        {
            _mainControl.JobContainerViewModel.AddFilesToJob(filePaths, jobId);
        }

        public void AddFileToSelectedJob(string filePath)
        {
            _mainControl.JobContainerViewModel.AddFileToSelectedJob(filePath);
        }

        public void OpenJob(string jobPath)
        {
            _mainControl.JobContainerViewModel.OpenJob(jobPath);
        }
    }

    public class BatchPrintApplicationFileService : IApplicationFileService
    {
        private readonly MainControl _mainControl;
        private readonly BatchPrintApplicationSendToService _sendToService;

        public BatchPrintApplicationFileService(MainControl mainControl, BatchPrintApplicationSendToService sendToService)
        {
            _mainControl = mainControl;
            _sendToService = sendToService;
        }

        /// <summary>The number of open job tabs.</summary>
        public int OpenedFilesCount => _mainControl.JobContainerViewModel.JobsCount;

        /// <summary>An open job package, or a label file of the selected job.</summary>
        public bool IsFileOpened(string filePath)
        {
            var container = _mainControl.JobContainerViewModel;
            return container.IsJobOpened(filePath)
                   || container.JobsCount > 0 && container.GetAllFilesFromSelectedJob().Any(f => string.Equals(f.OriginalFilePath, filePath, StringComparison.OrdinalIgnoreCase));
        }

        public bool OpenFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            string extension = Path.GetExtension(filePath).TrimStart('.');
            if (string.Equals(extension, FileMetadataManager.JobsExtension, StringComparison.OrdinalIgnoreCase)
                || string.Equals(extension, FileMetadataManager.L6JobExtenstion, StringComparison.OrdinalIgnoreCase))
            {
                _sendToService.OpenJob(filePath);
            }
            else
            {
                _sendToService.AddFileToSelectedJob(filePath);
            }

            return true;
        }

        public bool OpenFile(Stream fileStream)
        {
            string filePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + FileMetadataManager.DocumentsExtension);
            using (var file = File.Create(filePath))
            {
                fileStream.CopyTo(file);
            }

            _sendToService.AddFileToSelectedJob(filePath);
            return true;
        }
    }
}
