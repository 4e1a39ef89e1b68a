// Written for the build: tells a job which of its label files were changed, deleted or renamed on
// disk, so that it reloads or drops them. Each folder that holds a watched file gets one
// FileSystemWatcher; a folder is no longer watched when its last file leaves the list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace TORVOVO.BatchPrint.App
{
    public interface IFileObserver
    {
        void FileChanged(string filePath);

        void FileDeleted(string filePath);

        void FileRenamed(string newFilePath, string oldFilePath);
    }

    public interface IFileObservable : IDisposable
    {
        ObservedFiles Files { get; }

        void Subscribe(IFileObserver observer);
    }

    /// <summary>The paths of the watched files; a path may be added more than once and is watched until its last copy is removed.</summary>
    public class ObservedFiles : Collection<string>
    {
        internal event Action Changed;

        public void AddRange(IEnumerable<string> filePaths)
        {
            foreach (var filePath in filePaths)
            {
                Add(filePath);
            }
        }

        protected override void InsertItem(int index, string item)
        {
            base.InsertItem(index, item);
            Changed?.Invoke();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Changed?.Invoke();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Changed?.Invoke();
        }
    }

    public class FileObservable : IFileObservable
    {
        private readonly Dictionary<string, FileSystemWatcher> _watchers = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IFileObserver> _observers = new List<IFileObserver>();
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public FileObservable()
        {
            Files = new ObservedFiles();
            Files.Changed += UpdateWatchers;
        }

        public ObservedFiles Files { get; }

        public void Subscribe(IFileObserver observer)
        {
            _observers.Add(observer);
        }

        public void Dispose()
        {
            Files.Changed -= UpdateWatchers;
            foreach (var watcher in _watchers.Values)
            {
                watcher.Dispose();
            }

            _watchers.Clear();
            _observers.Clear();
        }

        private void UpdateWatchers()
        {
            var folders = new HashSet<string>(Files.Where(f => !string.IsNullOrEmpty(f)).Select(Path.GetDirectoryName)
                .Where(Directory.Exists), StringComparer.OrdinalIgnoreCase);

            foreach (var folder in _watchers.Keys.Where(k => !folders.Contains(k)).ToList())
            {
                _watchers[folder].Dispose();
                _watchers.Remove(folder);
            }

            foreach (var folder in folders.Where(f => !_watchers.ContainsKey(f)))
            {
                var watcher = new FileSystemWatcher(folder) { NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName };
                watcher.Changed += (s, e) => Notify(e.FullPath, o => o.FileChanged(e.FullPath));
                watcher.Deleted += (s, e) => Notify(e.FullPath, o => o.FileDeleted(e.FullPath));
                watcher.Renamed += (s, e) => Notify(e.OldFullPath, o => o.FileRenamed(e.FullPath, e.OldFullPath));
                watcher.EnableRaisingEvents = true;
                _watchers.Add(folder, watcher);
            }
        }

        /// <summary>Only watched files are reported, on the thread that made this observable (the job's UI thread).</summary>
        private void Notify(string filePath, Action<IFileObserver> action)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                if (!Files.Contains(filePath, StringComparer.OrdinalIgnoreCase))
                {
                    return;
                }

                foreach (var observer in _observers.ToList())
                {
                    action(observer);
                }
            }));
        }
    }
}
