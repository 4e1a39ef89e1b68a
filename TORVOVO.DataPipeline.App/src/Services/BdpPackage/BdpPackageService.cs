/*
 * Builds a tar archive from a channel configuration file and optional template files, after
 * checking that the inputs exist and the output path is well formed. CreatePackage validates
 * everything first, so bad input throws before the output file is created. It then computes an MD5
 * manifest over a fixed marker, the config file and each template. The archive entries follow a
 * fixed order: the marker, the manifest, ChannelConfig.xml, then the templates folder. Each input
 * file is read twice, once for its hash and once when it is copied into the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;
using System.Security.Cryptography;

namespace TORVOVO.DataPipeline.App.Services.BdpPackage
{
    public class BdpPackageService : IBdpPackageService
    {
        public void CreatePackage(BdpPackageSource source, string outputPath)
        {
            ValidateSource(source);
            ValidateOutputPath(outputPath);

            // A null TemplateFilePaths is treated as an empty list, the same way ValidateSource
            // treats it.
            var templatePaths = source.TemplateFilePaths?.ToList() ?? new List<string>();
            var manifestEntries = new List<string>();

            var syranexIdBytes = Encoding.UTF8.GetBytes("DATAPIPELINE_V1");
            // Each manifest line is "<32 lowercase hex digits> <entry name>", and the lines are
            // joined with "\n" with no trailing newline.
            manifestEntries.Add($"{GetMd5Hash(syranexIdBytes)} bradyid");
            manifestEntries.Add($"{GetMd5Hash(source.ChannelConfigFilePath)} ChannelConfig.xml");

            foreach (var templatePath in templatePaths)
            {
                string fileName = Path.GetFileName(templatePath);
                // Only the file name is kept, so templates from different folders that share a
                // name produce two manifest lines and two archive entries with the same name.
                manifestEntries.Add($"{GetMd5Hash(templatePath)} templates/{fileName}");
            }

            string manifestContent = string.Join("\n", manifestEntries);
            var manifestBytes = Encoding.UTF8.GetBytes(manifestContent);

            // File.Create overwrites any existing file at outputPath.
            using (var stream = File.Create(outputPath))
            using (var tarStream = new TarOutputStream(stream, Encoding.UTF8))
            {
                WriteEntry(tarStream, "bradyid", syranexIdBytes);
                WriteEntry(tarStream, "manifest.md5", manifestBytes);

                WriteEntry(tarStream, "ChannelConfig.xml", source.ChannelConfigFilePath);

                if (!templatePaths.Any())
                {
                    // With no templates, a zero-length "templates/" entry still puts the folder
                    // name into the archive.
                    WriteEntry(tarStream, "templates/", new byte[0]);
                }
                else
                {
                    foreach (var templatePath in templatePaths)
                    {
                        string fileName = Path.GetFileName(templatePath);
                        WriteEntry(tarStream, $"templates/{fileName}", templatePath);
                    }
                }

                // Finish writes the tar end-of-archive blocks and runs before the using blocks
                // dispose the streams.
                tarStream.Finish();
            }
        }

        private void ValidateSource(BdpPackageSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // Validate Primary File
            if (string.IsNullOrWhiteSpace(source.ChannelConfigFilePath))
                throw new ArgumentException("The channel configuration path cannot be null or empty", nameof(source.ChannelConfigFilePath));

            // Catches malformed paths, such as ones with illegal characters, before File.Exists,
            // which would just return false for them.
            if (!IsValidPath(source.ChannelConfigFilePath, out var configFormatEx))
                throw new ArgumentException($"The channel configuration path format is invalid: {source.ChannelConfigFilePath}", configFormatEx);

            if (!File.Exists(source.ChannelConfigFilePath))
                throw new FileNotFoundException("The channel configuration file is missing", source.ChannelConfigFilePath);

            // Validate Auxiliary Files (Templates)
            var templatePaths = source.TemplateFilePaths?.ToList() ?? new List<string>();
            // Every template is checked the same way as the config file, and the first failing
            // path stops validation.
            foreach (var path in templatePaths)
            {
                if (string.IsNullOrWhiteSpace(path))
                    throw new ArgumentException("A template path cannot be null or empty", nameof(source.TemplateFilePaths));

                if (!IsValidPath(path, out var templateFormatEx))
                    throw new ArgumentException($"A template path format is invalid: {path}", templateFormatEx);

                if (!File.Exists(path))
                    throw new FileNotFoundException($"A template file is missing: {Path.GetFileName(path)}", path);
            }
        }

        private void ValidateOutputPath(string outputPath)
        {
            if (outputPath == null) throw new ArgumentNullException(nameof(outputPath));

            // Reached only for non-null input, so this rejects "" and whitespace-only strings.
            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("The output path cannot be empty", nameof(outputPath));

            if (!IsValidPath(outputPath, out var pathFormatEx))
                throw new ArgumentException($"The output path format is invalid: {outputPath}", pathFormatEx);

            try
            {
                string dir = Path.GetDirectoryName(outputPath);
                // GetDirectoryName returns an empty string for a bare file name and null for a
                // root, and neither needs a folder to be created.
                if (!string.IsNullOrEmpty(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure, for example missing permissions, so callers see an
                // IOException that carries the original as its inner exception.
                throw new IOException($"Failed to ensure directory exists for path: {outputPath}", ex);
            }
        }

        /// <summary>
        /// Constructing FileInfo checks the path's format. Only the three format-related exception
        /// types become a false result; any other exception propagates.
        /// </summary>
        private bool IsValidPath(string path, out Exception error)
        {
            error = null;
            try
            {
                _ = new FileInfo(path);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is PathTooLongException || ex is NotSupportedException)
            {
                error = ex;
                return false;
            }
        }

        private void WriteEntry(TarOutputStream tarStream, string name, byte[] data)
        {
            var entry = TarEntry.CreateTarEntry(name);
            // The size must be set before PutNextEntry because it is written into the entry
            // header.
            entry.Size = data.Length;
            tarStream.PutNextEntry(entry);
            tarStream.Write(data, 0, data.Length);
            tarStream.CloseEntry();
        }

        private void WriteEntry(TarOutputStream tarStream, string name, string filePath)
        {
            using (var fileStream = File.OpenRead(filePath))
            {
                var entry = TarEntry.CreateTarEntry(name);
                entry.Size = fileStream.Length;
                tarStream.PutNextEntry(entry);

                // Copies in 4096-byte chunks; Read returns 0 at end of file, which ends the loop.
                byte[] buffer = new byte[4096];
                int bytesRead;
                while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    tarStream.Write(buffer, 0, bytesRead);
                }
                tarStream.CloseEntry();
            }
        }

        private string GetMd5Hash(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                // BitConverter yields pairs like "AB-01"; removing the dashes and lowercasing
                // gives "ab01", so a 16-byte MD5 becomes 32 hex characters.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        private string GetMd5Hash(string filePath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                // Hashes the file by streaming it rather than loading it into memory.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
