/*
 * Modal window that runs a download and blocks its caller until the download ends. DownloadFile
 * saves a URI to a file. DownloadData fetches one payload and unpacks it into memory streams.
 * DownloadPackages copies each package into a temporary file. Each entry point starts its work and
 * then calls ShowDialog, and every completion path calls Close so that ShowDialog returns. The
 * Cancel button only sets IsCanceled, which the progress handler and the package read loop check.
 * The caller reads the results from DownloadedDataStreams after the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;




using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppStoreServiceDtos;
using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Shell.Properties;


namespace TORVOVO.Shell
{
    /// <summary>
    /// Interaction logic for DownloadWindow.
    /// </summary>
    public partial class DownloadWindow
    {
        /// <summary>
        /// This 15000 ms value is used as the WebClientExtended Timeout, the WebRequest Timeout and
        /// the response stream ReadTimeout.
        /// </summary>
        private const int ReadTimoutMilisec = 15000;

        /// <summary>
        /// Gets a value indicating whether is canceled.
        /// </summary>
        /// <value>
        /// The is canceled.
        /// </value>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Gets or sets the downloaded data streams.
        /// </summary>
        /// <value>
        /// The downloaded stream.
        /// </value>
        public List<Stream> DownloadedDataStreams { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadWindow"/> class.
        /// </summary>
        public DownloadWindow()
        {
            // The window is its own binding source, so bindings resolve against its properties,
            // such as IsCanceled.
            DataContext = this;
            DownloadedDataStreams = new List<Stream>();
            InitializeComponent();
        }

        /// <summary>
        /// Downloads the file.
        /// </summary>
        public void DownloadFile(Uri uri, string targetFileName, Dictionary<string, string> headers = null)
        {
            // Headers are applied by key, so a later entry with the same key replaces an earlier
            // one.
            WebClientExtended webClient = new WebClientExtended() { Timeout = ReadTimoutMilisec };

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    webClient.Headers[header.Key] = header.Value;
                }
            }

            webClient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
            webClient.DownloadFileCompleted += OnWebClientDownloadFileCompleted;
            // The download starts asynchronously before the dialog opens.
            // OnWebClientDownloadFileCompleted later closes the window, and that is what unblocks
            // ShowDialog.
            webClient.DownloadFileAsync(uri, targetFileName);

            ShowDialog();
        }

        /// <summary>
        /// Downloads the data.
        /// </summary>
        public void DownloadData(Uri uri, Dictionary<string, string> headers = null)
        {
            // Works like DownloadFile, except that the whole response is handled in memory by
            // OnWebClientDownloadStreamsCompleted.
            WebClientExtended webClient = new WebClientExtended() { Timeout = ReadTimoutMilisec };

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    webClient.Headers[header.Key] = header.Value;
                }
            }

            webClient.DownloadProgressChanged += OnWebClientDownloadProgressChanged;
            webClient.DownloadDataCompleted += OnWebClientDownloadStreamsCompleted;
            webClient.DownloadDataAsync(uri);

            ShowDialog();
        }

        /// <summary>
        /// Downloades the packages.
        /// </summary>
        /// <param name="packages">The packages.</param>
        public void DownloadPackages(IEnumerable<IPackageDto> packages)
        {
            // BeginInvoke queues the download so that it runs while ShowDialog is pumping
            // messages. Its awaits then resume on the UI thread, where ProgressBar can be updated.
            // An IOException shows the interrupted-download warning, a WebException shows the
            // no-connection warning, and a cancel is swallowed.
            Dispatcher.BeginInvoke(
                new Action(async () =>
                {
                    try
                    {
                        await DownloadPackagesAsync(packages);
                    }
                    catch (IOException)
                    {
                        var messageService = (MessageService)BWServiceLocator.Current.GetInstance(typeof(MessageService));
                        messageService.Show(App.Instance.MainShellWindow,
                            Properties.Resources.MainShell_DownloadInterrupted, Shell.Properties.Resources.MainShell_Commands_Update,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    catch (WebException)
                    {
                        var messageService = (MessageService)BWServiceLocator.Current.GetInstance(typeof(MessageService));
                        messageService.Show(App.Instance.MainShellWindow,
                            Properties.Resources.MainShell_NoInternetConnectionMessage_AppCenter,
                            Shell.Properties.Resources.MainShell_Commands_Update, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    catch (OperationCanceledException)
                    {
                        // ignore operation canceled
                    }
                    finally
                    {
                        // Closing in finally makes ShowDialog return whether the download
                        // succeeded, failed or was cancelled.
                        Close();
                    }
                }));

            ShowDialog();
        }

        private async Task DownloadPackagesAsync(IEnumerable<IPackageDto> packages)
        {
            // Streams are gathered locally and assigned only after every package finishes. After
            // an error or a cancel, DownloadedDataStreams keeps its earlier value.
            List<Stream> result = new List<Stream>();

            long totalDownloadSize = packages.Sum(x => x.PackageDataSize);
            long downloaded = 0;

            ProgressBar.Minimum = 0;
            ProgressBar.Maximum = 100;
            ProgressBar.Value = 0;

            // One 2048-byte buffer is reused for every read of every package.
            byte[] buffer = new byte[2048];
            foreach (IPackageDto package in packages)
            {
                // The temporary file is opened read/write so it can be rewound and handed over
                // open. The caller then owns the stream.
                FileStream resultStream = File.Open(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite);
                WebRequest request = WebRequest.Create(package.PackageDataUrl);
                request.Timeout = ReadTimoutMilisec;

                using (WebResponse responce = await request.GetResponseAsync())
                using (Stream stream = responce.GetResponseStream())
                {
                    if (stream.CanTimeout) stream.ReadTimeout = ReadTimoutMilisec;
                    int readed;
                    do
                    {
                        // The flag is checked before each read, so a cancel takes effect once the
                        // current chunk has been read.
                        if (IsCanceled)
                        {
                            throw new OperationCanceledException();
                        }

                        // The blocking Read runs on a pool thread, and the continuation returns to
                        // the UI thread.
                        readed = await Task.Run(() => stream.Read(buffer, 0, buffer.Length));

                        downloaded += readed;

                        // Progress covers all packages together. For example, with a total of 4000
                        // bytes and 1000 downloaded, the value is truncate(100 / 4000 × 1000) =
                        // 25.
                        ProgressBar.Value = Math.Truncate((100 / (double)totalDownloadSize) * downloaded);

                        // The last read returns 0 and writes nothing, and that ends the loop.
                        await resultStream.WriteAsync(buffer, 0, readed);

                    }
                    while (readed > 0);
                }

                // The stream is rewound so the consumer reads from the start.
                resultStream.Seek(0, SeekOrigin.Begin);
                result.Add(resultStream);
            }

            DownloadedDataStreams = result;
        }

        /// <summary>
        /// Builds streams from a temporary cache folder, matching each package to the first file
        /// whose path contains its PackageId. The result is all-or-nothing: any missing or expired
        /// file makes it return null.
        /// </summary>
        private List<Stream> GetCachedStream(IEnumerable<IPackageDto> packages)
        {
            string downLoaderCachePath = Path.Combine(Path.GetTempPath(), "~DownloadedCache\\");

            if (!Directory.Exists(downLoaderCachePath))
            {
                return null;
            }

            string[] fileList = Directory.GetFiles(downLoaderCachePath);
            List<Stream> resultStreams = new List<Stream>();
            foreach (IPackageDto pack in packages)
            {
                string matchedFile = fileList.FirstOrDefault(a => a.Contains(pack.PackageId));
                if (matchedFile != null)
                {
                    bool useDownLoadCache = true;
                    int delayTimer = 24;
                    // If the settings file exists, a first line ending in "1" turns on the age
                    // check. The hour limit is the text after '=' on the second line. Without the
                    // file, the check is on and the limit is 24 hours.
                    if (File.Exists(@"c:\temp\usedownloadcache.txt"))
                    {
                        string[] text = File.ReadAllLines(@"c:\temp\usedownloadcache.txt");
                        useDownLoadCache = text[0].EndsWith("1") ? true : false;
                        delayTimer = int.Parse(text[1].Substring(text[1].IndexOf('=') + 1));
                    }
                    DateTime createdTime = File.GetCreationTime(matchedFile);
                    if (useDownLoadCache)
                    {
                        // For example, a file created 30 hours ago with a 24-hour limit is
                        // deleted, and null is returned.
                        if ((DateTime.Now - createdTime).TotalHours > delayTimer)
                        {
                            File.Delete(matchedFile);
                            return null;
                        }
                    }
                    FileStream cachedStream = File.OpenRead(matchedFile);
                    resultStreams.Add(cachedStream);
                }
                else
                {
                    return null;
                }
            }

            if (resultStreams.Count == packages.Count())
            {
                return resultStreams;
            }
            return null;
        }

        /// <summary>
        /// Writes each stream to the cache folder under its package's PackageId. Streams and
        /// packages are paired by position, so result must list them in the same order. After
        /// CopyTo, each source stream is left positioned at its end.
        /// </summary>
        private void CacheTheStreamsForDebug(List<Stream> result, IEnumerable<IPackageDto> packages)
        {
            string downLoaderCachePath = Path.Combine(Path.GetTempPath(), "~DownloadedCache\\");

            if (!Directory.Exists(downLoaderCachePath))
            {
                Directory.CreateDirectory(downLoaderCachePath);
            }
            int i = 0;
            foreach (IPackageDto pack in packages)
            {
                Stream resultStream = result[i];
                using (FileStream fileStream = File.Create(Path.Combine($"{downLoaderCachePath + pack.PackageId}")))
                {
                    resultStream.Seek(0, SeekOrigin.Begin);
                    resultStream.CopyTo(fileStream);
                }
                i++;
            }
        }

        /// <summary>
        /// A drop flagged by WebClientExtended becomes a WebException. An error is rethrown only
        /// when the download was not cancelled. In every case, finally closes the window and
        /// disposes the client.
        /// </summary>
        private void OnWebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClientExtended webClient = (WebClientExtended)sender;

            try
            {
                if (webClient.IsConnectionDropped)
                {
                    const string errMsg = "Connection Dropped";
                    throw new WebException(errMsg);
                }

                if (!e.Cancelled && e.Error != null)
                {
                    throw e.Error;
                }

                // The bar reaches 100 only on the success path.
                ProgressBar.Value = 100;
            }
            finally
            {
                Close();
                webClient.Dispose();
            }
        }

        private void OnWebClientDownloadStreamsCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            WebClientExtended webClient = (WebClientExtended)sender;

            try
            {
                if (webClient.IsConnectionDropped)
                {
                    const string errMsg = "Connection Dropped";
                    throw new WebException(errMsg);
                }

                if (!e.Cancelled && e.Error != null)
                {
                    throw e.Error;
                }

                // A cancelled download adds no streams.
                if (e.Cancelled)
                {
                    return;
                }

                using (Stream stream = new MemoryStream(e.Result))
                {
                    // The payload is a DataContractSerializer document holding a sequence of byte
                    // arrays. Each array is appended as a new MemoryStream, so repeated calls add
                    // to the same list.
                    IEnumerable<byte[]> streamsRawData = (IEnumerable<byte[]>)new DataContractSerializer(typeof(IEnumerable<byte[]>)).ReadObject(stream);
                    foreach (byte[] streamRawData in streamsRawData)
                    {
                        DownloadedDataStreams.Add(new MemoryStream(streamRawData));
                    }
                }

                ProgressBar.Value = 100;
            }
            finally
            {
                Close();
                webClient.Dispose();
            }
        }

        /// <summary>
        /// CancelAsync makes the completion handler run later with Cancelled set. DownloadPackages
        /// does not use this handler and checks the flag itself.
        /// </summary>
        private void OnWebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (IsCanceled)
            {
                ((WebClient)sender).CancelAsync();
            }
            else
            {
                this.ProgressBar.Value = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Only sets the flag. The work stops at the next progress event or read-loop check.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            IsCanceled = true;
        }

        /// <summary>
        /// The owner is activated only when the close goes ahead, which gives focus back to it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            if (!e.Cancel)
            {
                Owner?.Activate();
            }
        }
    }
}
