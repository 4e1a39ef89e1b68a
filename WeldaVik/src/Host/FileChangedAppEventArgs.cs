using System;
using TORVOVO.Core.Extensions;

namespace TORVOVO.Shell.Host
{
    /// <summary>
    /// Event arguments about a file change event.
    /// 
    /// </summary>
    public class FileChangedAppEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        /// <value>
        /// The application name.
        /// </value>
        public string AppName { get; set; }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; set; }
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        public FileAction Action { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="FileChangedAppEventArgs" /> class.
        /// </summary>
        public FileChangedAppEventArgs(string applicationId, string filePath, string fileName, FileAction action)
        {
            // AppName receives the applicationId argument. The parameters come as path then file
            // name, and both are strings. Swapping them at a call site would compile and silently
            // exchange FileName and FilePath.
            AppName = applicationId;
            FileName = fileName;
            FilePath = filePath;
            Action = action;
        }
    }
}
