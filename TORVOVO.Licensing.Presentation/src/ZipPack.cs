using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using log4net;
using TORVOVO.Core;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// Pack backed by a zip archive read with DotNetZip; entry names use "/" as the separator
    /// whatever the platform.
    /// </summary>
    internal class ZipPack : PackBase
    {
        private static readonly ILog _log = BWServiceLocator.Current.GetLogger<ZipPack>();
        private const string PackMetadataFileName = "pack.xml";
        protected const string EntrySeparator = "/";

        private ZipFile _packageFile;

        public ZipPack(Stream packStream)
        {
            PackStream = packStream;
            // Rewinds first, so a stream that was already read or written can be passed in.
            PackStream.Position = 0;

            // The archive reads from PackStream on demand, so the stream must stay open until
            // Dispose.
            _packageFile = ZipFile.Read(PackStream);
        }

        public override Stream GetFileStream(string path)
        {
            // First throws InvalidOperationException when no entry matches; the match ignores
            // case, so "Pack.XML" also finds "pack.xml".
            ZipEntry entry = _packageFile.Entries.First(e => e.FileName.Equals(path, StringComparison.OrdinalIgnoreCase));

            Stream fileStream = new MemoryStream();
            entry.Extract(fileStream);

            // The returned stream is positioned at its end after extraction; callers must rewind
            // before reading, as GetPackMetadata does.
            return fileStream;
        }

        /// <summary>
        /// Extracts the content of an entry to a folder in the disk.
        /// </summary>
        /// <param name="packEntry">the entry to extract</param>
        /// <param name="destinationFolder">the folder to recreate the structure</param>
        /// <param name="clearDestinationFolder">true to delete the content of the destination folder before extracting, otherwise it will just extract write onto it.</param>
        public override void ExtractFiles(string packEntry, string destinationFolder, bool clearDestinationFolder = true)
        {
            try
            {
                if (clearDestinationFolder && Directory.Exists(destinationFolder))
                {
                    //I have to do this because Directory.Delete if fails chossing the same name for inmediate stuff If it's loaded
                    var destinationFolderInfo = new DirectoryInfo(destinationFolder);


                    // The folder is first moved under a sibling with a fresh GUID name and then
                    // deleted, so the original name is freed at once even if the delete later
                    // fails.
                    string moveFolder = Path.Combine(destinationFolderInfo.Parent.FullName, Guid.NewGuid().ToString());

                    Directory.CreateDirectory(moveFolder);

                    try
                    {
                        // If the move fails, the empty temporary folder is removed and the error
                        // goes on to the outer catch, so nothing is extracted.
                        destinationFolderInfo.MoveTo(Path.Combine(moveFolder, destinationFolderInfo.Name));
                    }
                    catch
                    {
                        Directory.Delete(moveFolder, true);
                        throw;
                    }

                    try
                    {
                        // A failed delete is only logged and tracked; the moved copy stays beside
                        // the destination and extraction goes on.
                        Directory.Delete(moveFolder, true);
                    }
                    catch (Exception e)
                    {
                        var message = $"Folder {destinationFolder} can't be removed because the folder or a file in it is open in another process";
                        _log.Error($"Extract Files: {message}");
                        //Track exception
                        BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, e);
                    }
                }

                // Only entries under "packEntry/" are taken, and the prefix is stripped, so
                // "fonts/a/b.ttf" with packEntry "fonts" lands at "destinationFolder/a/b.ttf".
                string fileNamePrefix = packEntry + EntrySeparator;

                // ToDictionary throws on two entries that are equal after the prefix is removed;
                // the outer catch logs it and passes it on to the caller, and nothing is written.
                var extractedFiles = this._packageFile.Where(e => e.FileName.StartsWith(fileNamePrefix, StringComparison.OrdinalIgnoreCase)).ToDictionary(e => e.FileName.Substring(fileNamePrefix.Length), e => e);

                // With no matching entries the destination is not created, though it may already
                // have been cleared above.
                if (!extractedFiles.Any()) return;

                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }

                foreach (var extractedFile in extractedFiles)
                {
                    var path = Path.Combine(destinationFolder, extractedFile.Key);
                    // Entries whose relative name climbs out with ".." or is rooted are skipped,
                    // so no file is written outside the destination.
                    if (!IsInsideFolder(destinationFolder, path))
                    {
                        _log.Error($"Extract Files: entry {extractedFile.Value.FileName} is skipped because it resolves outside {destinationFolder}");
                        continue;
                    }

                    var directoryPath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // Directory entries only need their parent folder made; there is no content to
                    // write.
                    if (extractedFile.Value.IsDirectory)
                    {
                        continue;
                    }


                    using (Stream outputStream = File.Create(path))
                    {
                        extractedFile.Value.Extract(outputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and passed on, so callers can tell a partial or failed
                // extraction from success.
                _log.Error(ex);
                throw;
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            // The trailing separator keeps "C:\data" from matching "C:\database\x" as inside.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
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
            PackMetadata packMetadata;
            using (Stream packMetataStream = GetFileStream(PackMetadataFileName))
            {
                // GetFileStream leaves the stream at its end, so it is rewound before loading.
                packMetataStream.Position = 0;

                packMetadata = PackMetadata.Load(packMetataStream);
            }

            return packMetadata;
        }
    }
}
