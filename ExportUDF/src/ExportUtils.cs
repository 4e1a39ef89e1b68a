/*
 * Writes in-memory export streams to disk and reports success as a bool, logging path and I/O
 * errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrintEngine.Logging;

namespace ExportUDF
{
    public static class ExportUtils
    {
        public static bool SaveToFiles(List<Stream> sources, string path, string extension)
        {
            bool saveResult = true;

            try
            {
                string directoryPath = Path.GetDirectoryName(path);
                string nameFile = Path.GetFileNameWithoutExtension(path);
                for (int i = 0; i < sources.Count; i++)
                {
                    // Names come from the base path's directory and file name plus a one-based
                    // index. For example, C:\out\label.pdf with two streams gives C:\out\label1
                    // and C:\out\label2, and SaveToFile then adds the extension. Because of &&,
                    // once one save fails the later ones are skipped and false is returned.
                    saveResult = saveResult && SaveToFile(sources[i], String.Format("{0}\\{1}{2}", directoryPath, nameFile, i + 1), extension);
                }
            }
            catch (ArgumentException ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
            return saveResult;
        }

        public static bool SaveToFile(Stream source, string path, string extension)
        {
            path = path.Trim();

            try
            {
                // A path ending in a separator has an empty file name and is rejected.
                if (Path.GetFileName(path) == String.Empty) return false;
            }
            catch (ArgumentException ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }

            // Relative paths are rejected, so only rooted paths are written.
            if (!Path.IsPathRooted(path)) return false;

            // The extension comparison ignores case, so "a.PDF" with ".pdf" is kept as it is,
            // while "a.txt" becomes "a.txt.pdf".
            if (Path.GetExtension(path).ToLower() != extension.ToLower())
            {
                path += extension;
            }

            try
            {
                // The whole stream is written from position 0, so the source must be seekable.
                // Disposing the BinaryReader also closes the source stream, so it cannot be reused
                // after this call.
                source.Position = 0;
                using (var writer = new BinaryWriter(File.Create(path)))
                using (var reader = new BinaryReader(source))
                {
                    writer.Write(reader.ReadBytes((int)source.Length));
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                return false;
            }
            return true;
        }
    }
}
