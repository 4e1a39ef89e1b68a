// Written for the build: keeps each open or saved job package open for reading only, so that no
// other program (or another Batch Print) writes or deletes it while its tab is open. Saving and
// deleting unlock it first.
using System;
using System.Collections.Generic;
using System.IO;

namespace TORVOVO.BatchPrint.App
{
    public class JobFileLocker
    {
        private readonly Dictionary<string, FileStream> _locks = new Dictionary<string, FileStream>(StringComparer.OrdinalIgnoreCase);

        public static JobFileLocker Instance { get; } = new JobFileLocker();

        /// <summary>Locks the file if it exists and is not locked yet.</summary>
        public void LockJobFile(string filePath)
        {
            lock (_locks)
            {
                if (string.IsNullOrEmpty(filePath) || _locks.ContainsKey(filePath) || !File.Exists(filePath))
                {
                    return;
                }

                _locks.Add(filePath, new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            }
        }

        public void UnLockJobFile(string filePath)
        {
            lock (_locks)
            {
                if (string.IsNullOrEmpty(filePath) || !_locks.TryGetValue(filePath, out FileStream stream))
                {
                    return;
                }

                stream.Dispose();
                _locks.Remove(filePath);
            }
        }
    }
}
