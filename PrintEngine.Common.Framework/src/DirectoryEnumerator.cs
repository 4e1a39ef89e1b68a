/*
 * Keeps an observable list of the file names in one directory, without subfolders, that match a
 * wildcard filter. It fills the list from a directory listing, then tracks creates, deletes and
 * renames through a FileSystemWatcher. Watcher callbacks arrive off the UI thread and are queued
 * to the dispatcher captured in the constructor, so additions and removals run on that thread.
 * SetDirectoryPath must run before the list holds anything: it resets the state, re-arms the
 * watcher and then loads the current files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Threading;
using System.Threading;

namespace PrintEngine.Common.Framework
{
    /// <summary>
    /// This class is used to get all the files from a given directory (non recursive), while watching
    /// if any files are removed or added and updating the file list accordingly.
    /// The files are updated in the UI thread.
    /// </summary>
    public class DirectoryEnumerator : IDisposable
    {
        private string filter;
        private string directoryPath;
        private readonly Dispatcher dispatcher;
        private bool disposed;
        private readonly ReadOnlyObservableCollection<string> fileNamesReadOnlyWrapper;
        private readonly ObservableCollection<string> fileNames = new ObservableCollection<string>();
        /// <summary>
        /// Mirrors fileNames for constant-time membership checks; AddFile and RemoveFile keep the
        /// two holding the same names.
        /// </summary>
        private readonly HashSet<string> fileNamesSearchSet = new HashSet<string>();
        private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();

        public DirectoryEnumerator()
        {
            fileNamesReadOnlyWrapper = new ReadOnlyObservableCollection<string>(fileNames);

            // Captures the constructing thread's dispatcher, so the object should be created on
            // the UI thread whose bindings read Files.
            dispatcher = Dispatcher.CurrentDispatcher;
            // Watcher events fire on worker threads. Each is queued with BeginInvoke at DataBind
            // priority, so the watcher thread never waits for the UI.
            fileSystemWatcher.Created += (sender, e) => BeginInvokeOnUIThread(new Action<object, FileSystemEventArgs>(fileSystemWatcher_Created), sender, e);
            fileSystemWatcher.Deleted += (sender, e) => BeginInvokeOnUIThread(new Action<object, FileSystemEventArgs>(fileSystemWatcher_Deleted), sender, e);
            fileSystemWatcher.Renamed += (sender, e) => BeginInvokeOnUIThread(new Action<object, RenamedEventArgs>(fileSystemWatcher_Renamed), sender, e);
        }

        public DirectoryEnumerator(string directoryPath, string filter)
            : this(directoryPath, filter, false)
        {
        }

        public DirectoryEnumerator(string directoryPath, string filter, bool initialLoadAsync)
            : this()
        {
            SetDirectoryPath(directoryPath, filter, initialLoadAsync);
        }

        void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            AddFile(e.Name);
        }

        void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            RemoveFile(e.Name);
        }

        void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            RemoveFile(e.OldName);
            AddFile(e.Name);
        }

        private void InitFileSystemWatcher()
        {
            fileSystemWatcher.Path = directoryPath;
            fileSystemWatcher.Filter = filter;
            // Only name changes are watched, so edits to file contents raise nothing, while
            // creates, deletes and renames do.
            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        private object InvokeOnUIThread(Delegate method, params object[] args)
        {
            return dispatcher.Invoke(method, DispatcherPriority.DataBind, args);
        }

        private DispatcherOperation BeginInvokeOnUIThread(Delegate method, params object[] args)
        {
            return dispatcher.BeginInvoke(method, DispatcherPriority.DataBind, args);
        }


        private void ReadDirectoryAsync()
        {
            // Runs ReadDirectory on a thread-pool thread through the delegate's asynchronous
            // BeginInvoke, returning before any file is listed.
            new Action(ReadDirectory).BeginInvoke(null, null);
        }

        private void ReadDirectory()
        {
            string[] foundFiles = Directory.GetFiles(directoryPath, filter, SearchOption.TopDirectoryOnly);
            Action setFilesAction = () =>
            {
                foreach (string filePath in foundFiles)
                {
                    // GetFiles returns full paths, while watcher events carry names relative to
                    // the watched folder, so only the file name is stored and both sources match
                    // in the set.
                    string fileName = Path.GetFileName(filePath);
                    AddFile(fileName);
                }
            };
            // Runs inline when already on the dispatcher thread; otherwise it waits on a
            // synchronous Invoke, so a synchronous SetDirectoryPath returns with the list filled.
            if (dispatcher.Thread == Thread.CurrentThread) setFilesAction();
            else InvokeOnUIThread(setFilesAction);
        }

        private void AddFile(string fileName)
        {
            // The watcher is enabled before the directory is read, so a file created in between
            // can be reported by both. Example: GetFiles sees a.txt and a Created event for a.txt
            // follows; the set rejects the second add and one entry remains.
            if (fileNamesSearchSet.Add(fileName)) fileNames.Add(fileName);
        }

        private void RemoveFile(string fileName)
        {
            // A name not in the set, such as one already removed, leaves the collection untouched.
            if (fileNamesSearchSet.Remove(fileName)) fileNames.Remove(fileName);
        }

        private void VerifyNotDisposed()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
        }

        public void SetDirectoryPath(string directoryPath, string filter)
        {
            SetDirectoryPath(directoryPath, filter, false);
        }

        public void SetDirectoryPath(string directoryPath, string filter, bool initialLoadAsync)
        {
            VerifyNotDisposed();
            ExceptionHelper.EnsureArgumentNotNullOrEmpty(directoryPath, "directoryPath", Properties.Resources.Global_Error_StringIsEmpty);
            ExceptionHelper.EnsureArgumentNotNullOrEmpty(filter, "filter", Properties.Resources.Global_Error_StringIsEmpty);
            if (!Directory.Exists(directoryPath))
            {
                throw new ArgumentException(string.Format(Properties.Resources.PrintEngine_Common_DirectoryEnumerator_DirectoryDoesntExist, directoryPath), "directoryPath");
            }
            // Events are turned off while the path and filter change. The collection is cleared in
            // place, so it stays the instance Files wraps and existing bindings remain attached.
            fileSystemWatcher.EnableRaisingEvents = false;
            fileNames.Clear();
            fileNamesSearchSet.Clear();
            // These fields must be assigned before InitFileSystemWatcher and ReadDirectory read
            // them.
            this.directoryPath = directoryPath;
            this.filter = filter;
            InitFileSystemWatcher();
            if (initialLoadAsync) ReadDirectoryAsync();
            else ReadDirectory();
        }

        public string DirectoryPath
        {
            get { return directoryPath; }
        }

        public ReadOnlyObservableCollection<string> Files
        {
            get { return fileNamesReadOnlyWrapper; }
        }

        public string Filter
        {
            get { return filter; }
        }

        public void Dispose()
        {
            // Repeated calls do nothing. Only the watcher is released; later SetDirectoryPath
            // calls throw ObjectDisposedException, while Files stays readable.
            if (disposed) return;
            fileSystemWatcher.Dispose();
            disposed = true;
        }
    }
}
