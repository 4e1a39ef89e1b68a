/*
 * Exposes a zip archive as a pack. Single files are read into memory streams, and whole pack
 * entries, which are folders inside the archive, are extracted to disk with optional filtering.
 * DoExtractFiles does the work for both public extract methods, which log and rethrow any error.
 * It can clear the destination, selects the entries under the pack entry, removes stale layouts
 * when asked, and writes each file only if it stays inside the destination. The archive stays open
 * from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Layouts;
using TORVOVO.MEF;
using Ionic.Zip;
using System.Text.RegularExpressions;

namespace TORVOVO.Shell.Packs
{
    internal class ZipPack : PackBase
    {
        private const string PackMetadataFileName = "pack.xml";

        public const string EntrySeparator = "/";

        /// <summary>
        /// Opened in the constructor and read by every lookup; Dispose releases it.
        /// </summary>
        private ZipFile _packageFile;

        private static readonly ILog _log = ServiceLocatorExtension.GetLogger<ZipPack>(BWServiceLocator.Current);

        public ZipPack(Stream packStream)
        {
            PackStream = packStream;
            // The zip reader starts at the current position, so the stream is rewound first.
            PackStream.Position = 0;
            _packageFile = ZipFile.Read(PackStream);
        }

        public override Stream GetFileStream(string path)
        {
            // Matches the full path inside the archive, ignoring case; First throws if no entry
            // matches.
            ZipEntry entry = _packageFile.Entries.First(e => e.FileName.Equals(path, StringComparison.OrdinalIgnoreCase));

            Stream memoryStream = new MemoryStream();
            // Extraction leaves the stream positioned after its data, which is why callers reset
            // Position before reading.
            entry.Extract(memoryStream);

            return memoryStream;
        }

        public override void ExtractFiles(string packEntry, string destinationFolder, bool clearDestinationFolder = true)
        {
            try
            {
                DoExtractFiles(packEntry, destinationFolder, null, clearDestinationFolder);
            }
            catch(Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        public override void ExtractMatchingFiles(string packEntry, string destinationFolder, string fileNamePattern, bool clearDestinationFolder = true, string installationType = null, List<DeletedLayout> layouts = null)
        {
            try
            {
                DoExtractFiles(packEntry, destinationFolder, fileNamePattern, clearDestinationFolder,installationType,layouts);
            }
            catch(Exception ex)
            {
                _log.Error(ex);
                throw;
            }
        }

        public override void Dispose()
        {
            _packageFile.Dispose();
        }

        public override string GetEntrySeparator()
        {
            return EntrySeparator;
        }

        public override PackMetadata GetPackMetadata()
        {
            // pack.xml is read from the archive root, not from inside any pack entry.
            using (var packStream = this.GetFileStream(PackMetadataFileName))
            {
                packStream.Position = 0;
                return PackMetadata.Load(packStream);
            }
        }

        private void UpdateFileTimestamps(KeyValuePair<string, ZipEntry> entry, string destinationPath )
        {
            try
            {
                var destinationFileInfo = new FileInfo(destinationPath);

                // A failure here only logs a warning; the extracted file keeps whatever times it
                // already had.
                destinationFileInfo.CreationTime = entry.Value.CreationTime;
                destinationFileInfo.LastWriteTime = entry.Value.LastModified;
            }
            catch(Exception ex)
            {
                _log.Warn($"UpdateFileTimestamps: {destinationPath}, {ex.Message}");
            }
        }

        private void DoExtractFiles(string packEntry, string destinationFolder, string fileNamePattern, bool clearDestinationFolder, string installationType = null, List<DeletedLayout> layouts = null)
        {
            Dictionary<string, ZipEntry> dictionary;

            // Clearing applies only to an existing folder. Example: C:\A\L is moved to
            // C:\A\<guid>\L, then the <guid> folder is deleted, and a fresh L is created later.
            if (clearDestinationFolder && Directory.Exists(destinationFolder))
            {
                DirectoryInfo destinationFolderInfo = new DirectoryInfo(destinationFolder);

                string temporalBulgeFolder = Path.Combine(destinationFolderInfo.Parent.FullName, Guid.NewGuid().ToString());
                Directory.CreateDirectory(temporalBulgeFolder);

                // We move the folder to another place and then remove it, to avoid The folder or a file in it is open in another process
                try
                {
                    destinationFolderInfo.MoveTo(Path.Combine(temporalBulgeFolder, destinationFolderInfo.Name));
                }
                catch
                {
                    // If the move fails, the empty temporary folder is removed and the error
                    // propagates, leaving the destination as it was.
                    Directory.Delete(temporalBulgeFolder, true);
                    throw;
                }

                try
                {
                    Directory.Delete(temporalBulgeFolder, true);
                }
                catch (Exception ex)
                {
                    // If deletion fails, the old contents may stay in the temporary folder, but
                    // extraction still proceeds into the now-empty destination path.
                    var message = string.Format("Folder {0} can't be removed because the folder or a file in it is open in another process", destinationFolder);
                    _log.Error("Extract Files: " + message);
                    //Allow to continue, but track the exception in analytics
                    ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current).TrackExceptionWithInfo(message, ex);
                }
            }

            // Only entries under "<packEntry>/" are taken, and keys are their paths relative to
            // it. For example "Layouts/a.velmenix" under entry "Layouts" becomes "a.velmenix".
            string fileNamePrefix = packEntry + EntrySeparator;

            // Entries are keyed by relative path before the case-insensitive regex filters the
            // keys. ToDictionary throws if two entries yield the same relative path.
            if (!string.IsNullOrWhiteSpace(fileNamePattern))
            {
                dictionary = _packageFile
                     .Where(e => e.FileName.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase))
                     .ToDictionary(e => e.FileName.Substring(fileNamePrefix.Length), e => e)
                     .Where(k => Regex.Match(k.Key, fileNamePattern, RegexOptions.IgnoreCase).Success)
                     .ToDictionary(e => e.Key, e => e.Value);
            }
            else
            {
                dictionary = _packageFile
                     .Where(e => e.FileName.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase))
                     .ToDictionary(e => e.FileName.Substring(fileNamePrefix.Length), e => e);
            }

            // With no selected entries, the call ends before any stale layouts are removed or the
            // destination folder is created.
            if (!dictionary.Any())
            {
                return;
            }

            // Layout file names are checked against the relative keys with the dictionary's
            // ordinal, case-sensitive comparison. Layouts the pack no longer has are removed from
            // the folder, the translations file and the library file. Example: if the library
            // lists a.velmenix and b.velmenix for this pack and the pack now holds only
            // a.velmenix, b.velmenix is removed.
            if(installationType == "Update" && layouts != null)
            {
                List<DeletedLayout> layoutsToRemove = new List<DeletedLayout>();
                foreach(DeletedLayout layout in layouts)
                {
                    if(dictionary.ContainsKey(layout.FileName) == false)
                    {
                        layoutsToRemove.Add(layout);
                    }
                }

                if(layoutsToRemove.Count > 0)
                {
                    var layoutManager = new LayoutManager();
                    string libraryPath = Path.Combine(destinationFolder, "LayoutLibrary.xml");
                    string translationsPath = Path.Combine(destinationFolder, "LayoutTranslations.xml");
                    layoutManager.ProcessLayoutVELMENIXFiles_LayoutLibraryFolder(layoutsToRemove, destinationFolder);
                    layoutManager.ProcessLayouts_LayoutTranslations(layoutsToRemove, translationsPath);
                    layoutManager.RemoveFilesFromLayoutLibrary(layoutsToRemove, libraryPath);
                }

            }

            Directory.CreateDirectory(destinationFolder);
            foreach (var entryPath in dictionary)
            {
                var destinationPath = Path.Combine(destinationFolder, entryPath.Key);
                // Skips entries whose relative path escapes the destination, such as "../x.velmenix".
                if (!IsWithinFolder(destinationFolder, destinationPath))
                {
                    _log.Warn($"Extract Files: entry '{entryPath.Value.FileName}' resolves outside of {destinationFolder} and is skipped");
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                // Directory entries only get their folders created above. Files are written,
                // replacing any existing file, and then given the archive's times.
                if (!entryPath.Value.IsDirectory)
                {
                    using (Stream destinationStream = File.Create(destinationPath))
                    {
                        entryPath.Value.Extract(destinationStream);
                    }

                    UpdateFileTimestamps(entryPath, destinationPath);
                    
                }
                    
            }
        }

        /// <summary>
        /// Both paths are made absolute and stripped of trailing separators, and the folder itself
        /// or anything below it passes. Appending a separator keeps C:\Lx from matching root C:\L,
        /// while C:\L\..\x resolves to C:\x and fails.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(fullPath, root, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }


    }
}
