using System;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;

namespace PrintEngine.PrinterServices.PICL.PiclPrinter
{
    public class TarOperations
    {
        /// <summary>
        /// Copies the rest of the current entry. If the first 200 bytes of the first read look
        /// textual, every LF not already preceded by CR becomes CR LF.
        /// </summary>
        private void CopyWithAsciiTranslate(TarInputStream tarIn, Stream outStream)
        {
            byte[] buffer = new byte[4096];
            bool containsNoBinary = true;
            bool convertNewLines = false;
            int numRead = tarIn.Read(buffer, 0, buffer.Length);

            // Check the first 200 characters for binary content
            int checkLength = Math.Min(200, numRead);
            for (int i = 0; i < checkLength; i++)
            {
                byte theByte = buffer[i];
                // Bytes 0x08 to 0x0D, backspace and tab through CR, count as text. Bytes below
                // 0x08, bytes 0x0E to 0x1F and 0xFF mark the entry as binary.
                if (theByte < 0x08 ||
                    (theByte > 0x0D && theByte < 0x20) ||
                    theByte == 0xFF)
                {
                    // Character is binary; stop
                    containsNoBinary = false;
                    break;
                }
            }
            // State determined; write out content
            while (numRead > 0)
            {
                if (containsNoBinary)
                {
                    for (int i = 0; i < numRead; i++)
                    {
                        byte theByte = buffer[i];
                        // Is this a newline not preceded by a CR?
                        if (theByte == 0x0A && !convertNewLines)
                        {
                            // Prepend byte with CR
                            outStream.WriteByte(0x0D);
                        }
                        // This flag carries across reads, so a CR ending one 4096-byte read still
                        // stops an extra CR before an LF that starts the next read.
                        convertNewLines = theByte == 0x0D;
                        // Write the byte out
                        outStream.WriteByte(theByte);
                    }
                }
                else
                {
                    outStream.Write(buffer, 0, numRead);
                }
                numRead = tarIn.Read(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Compares full paths ignoring case. The appended separator keeps a sibling such as "out2"
        /// from matching base "out".
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDir)
        {
            // A null or empty base means the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void AddDirectoryFilesToTar(TarArchive tarArchive, string sourceDirectory, bool recurse)
        {
            // Write out the directory path as an entry
		    TarEntry entry = TarEntry.CreateEntryFromFile(sourceDirectory);
            // false writes only the directory's own entry. The loops below add its files and
            // subdirectories.
            tarArchive.WriteEntry(entry, false);

		    // Write each file to the tar
            string[] filenames = Directory.GetFiles(sourceDirectory);
            foreach (string filename in filenames)
            {
                entry = TarEntry.CreateEntryFromFile(filename);
                tarArchive.WriteEntry(entry, true);
            }

		    if (recurse)
		    {
                string[] directories = Directory.GetDirectories(sourceDirectory);
                foreach (string directory in directories)
                {
                    AddDirectoryFilesToTar(tarArchive, directory, recurse);
                }
            }
        }

        /// <summary>
        /// Extracts each file entry of a tar file into the target directory.
        /// </summary>
        /// <param name="tarFileName">The tar file to read.</param>
        /// <param name="targetDir">The directory to extract into.</param>
        /// <param name="asciiTranslate">Whether text content gets CR/LF line endings.</param>
        public void ExtractTarByEntry(string tarFileName, string targetDir, bool asciiTranslate)
        {
            using (FileStream fileStream = new FileStream(tarFileName, FileMode.Open, FileAccess.Read))
            {
                TarInputStream tarIn = new TarInputStream(fileStream);
                TarEntry entry;
                while ((entry = tarIn.GetNextEntry()) != null)
                {
                    // Folders are created from file paths instead, so empty directories in the
                    // archive are not restored.
                    if (entry.IsDirectory) { continue; }
                    // Converts names to relative path names
                    string name = entry.Name.Replace('/', Path.DirectorySeparatorChar);
                    if (Path.IsPathRooted(name))
                    {
                        // Strips a drive or leading separator so that absolute names land under
                        // targetDir.
                        name = name.Substring(Path.GetPathRoot(name).Length);
                    }
                    // Set the file path under the target dir
                    string destPath = Path.Combine(targetDir, name);
                    // Entries whose resolved path leaves targetDir, for example through "..", are
                    // skipped without notice.
                    if (!IsInsideDirectory(destPath, targetDir))
                    {
                        continue;
                    }
                    // Ensure the folder path exists
                    Directory.CreateDirectory(Path.GetDirectoryName(destPath));
                    // FileMode.Create overwrites any existing file with the same name.
                    FileStream outStream = new FileStream(destPath, FileMode.Create);
                    if (asciiTranslate)
                    {
                        CopyWithAsciiTranslate(tarIn, outStream);
                    }
                    else
                    {
                        tarIn.CopyEntryContents(outStream);
                    }
                    outStream.Close();
                    // Marked as UTC so that SetLastWriteTime's conversion to universal time leaves
                    // the tar time unchanged.
                    DateTime lastModTime = DateTime.SpecifyKind(entry.ModTime, DateTimeKind.Utc);
                    File.SetLastWriteTime(destPath, lastModTime);
                }
                tarIn.Close();
            }
        }

        /// <summary>
        /// Creates a .TAR GZ file out of a source directory and its subdirectories
        /// </summary>
        /// <param name="tgzFilename">The .TGZ file path to create.</param>
        /// <param name="sourceDirectory">The target directory to gzip.</param>
        public void CreateTarGZ(string tgzFilename, string sourceDirectory)
        {
            TarArchive tarArchive = TarArchive.CreateOutputTarArchive(
                new GZipOutputStream(File.Create(tgzFilename)));

            // Forward slashes and no trailing slash, so entry names are stored relative to
            // sourceDirectory.
            tarArchive.RootPath = sourceDirectory.Replace('\\', '/');
            if (tarArchive.RootPath.EndsWith("/"))
            {
                tarArchive.RootPath = tarArchive.RootPath.Remove(tarArchive.RootPath.Length - 1);
            }
            AddDirectoryFilesToTar(tarArchive, sourceDirectory, true);
            // Closing the archive also closes the gzip stream and the file.
            tarArchive.Close();
        }
    }
}
