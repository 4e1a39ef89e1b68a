using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace TORVOVO.Shell
{
    /// <summary>
    /// The recent files of the main window, newest first; a double click opens one.
    /// </summary>
    public class RecentFilesList : ListBox
    {
        private const int MaxFiles = 20;
        private readonly List<string> _files = new List<string>();

        public event Action<string> FileOpenRequested;

        public RecentFilesList()
        {
            MouseDoubleClick += (s, e) =>
            {
                if (SelectedItem is string path)
                {
                    FileOpenRequested?.Invoke(path);
                }
            };
        }

        public void AddFile(string filePath)
        {
            _files.RemoveAll(f => string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase));
            _files.Insert(0, filePath);
            if (_files.Count > MaxFiles)
            {
                _files.RemoveAt(MaxFiles);
            }
        }

        public void DeleteFile(string filePath)
        {
            _files.RemoveAll(f => string.Equals(f, filePath, StringComparison.OrdinalIgnoreCase));
        }

        public void RedrawRecentFileList()
        {
            ItemsSource = null;
            ItemsSource = _files.ToArray();
        }
    }
}
