/*
 * Client for sending commands to one printer, described by PrinterInfo. It covers health checks,
 * printhead align and clean, job cancel, pause and resume, extra page requests, event
 * subscription, folder browsing and file upload. It is IDisposable, so its owner disposes of it
 * when done.
 */
using TELRALOR.Common.Objects.Printer;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TELRALOR.Common.Interfaces.PrinterCommunications;

public interface IPiclClient : IDisposable
{ 
   #region Properties

   public PrinterInfo PrinterInfo { get; set; }
   public IEventAggregator EventAggregator { get; set; }

   #endregion Properties

   Task BeginHealthCheck(CancellationToken token);
   Task SendAlignPrintheadCommandAsync();
   Task SendCleanPrintheadCommandAsync();
   Task<bool> SendCancelCommandAsync();
   Task<bool> SendPauseCommandAsync();
   Task<bool> SendResumeCommandAsync(int pageNumber);
   Task<bool> SendAddPageToPrintCommandAsync(int pageNumber);
   Task Subscribe(CancellationToken token);
   void Unsubscribe();
   Task<List<string>> BrowseFolderAsync(string folderName);
   Task UploadFileAsync(string sourceFilePath, string destinationFilePath);
}
