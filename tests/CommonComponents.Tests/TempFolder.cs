using System;
using System.IO;

namespace CommonComponents.Tests
{
    // A fresh folder per test, removed afterwards.
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The "N" format gives 32 hex digits, so parallel tests never share a folder.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose()
        {
            // A file still held open only leaves the folder behind; it does not fail the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
