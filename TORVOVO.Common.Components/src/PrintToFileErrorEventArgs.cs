using System;
using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Route event argument used for Direct print to file print errors.
    /// </summary>
    public class PrintToFileErrorEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The thrown exception.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Filename chosen for the print to file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The id must be the routed event being raised, such as PrintToFileErrorEvent.
        /// </summary>
        public PrintToFileErrorEventArgs(RoutedEvent id) : base(id)
        {
        }
    }
}
