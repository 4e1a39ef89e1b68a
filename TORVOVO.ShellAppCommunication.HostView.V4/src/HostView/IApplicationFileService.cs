using System.Collections.Generic;
using System.IO;

namespace TORVOVO.ShellAppCommunication.HostView
{
    /// <summary>An application's file service, as the shell calls it to open files.</summary>
    public interface IApplicationFileService
    {
        int OpenedFilesCount { get; }

        bool IsFileOpened(string filePath);

        bool OpenFile(string filePath);

        /// <summary>Opens a label given as a stream (e.g. a cloud label).</summary>
        bool OpenFile(Stream fileStream);
    }

    /// <summary>An extension's entry point, handed the editing context of the app that opens it.</summary>
    public interface IApplicationCustomExtensionService
    {
        bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext);
    }
}
