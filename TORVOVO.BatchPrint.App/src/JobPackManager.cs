// Written for the build: writes and reads a job package (.BWJ; the older .LMJ is read the same way).
// A package is a zip archive whose Metadata.xml entry holds the serialized JobMetadata (name,
// category, site/area/equipment, dates, the additional fields and every file with its print
// options), the layout that FileMetadataManager reads when it lists the saved jobs. The label files
// stay where they are: the metadata names them by their original path.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using log4net;
using PrintEngine.UDF;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    public class JobPackManager
    {
        private const string MetadataEntryName = "Metadata.xml";

        private static readonly ILog Log = LogManager.GetLogger(typeof(JobPackManager));

        /// <summary>Writes the package to metadata.FilePath, replacing any file there.</summary>
        public void Save(JobMetadata metadata)
        {
            var encoding = new UTF8Encoding(false);
            using (var zip = new ZipFile(encoding))
            using (var stream = new MemoryStream())
            {
                var settings = new XmlWriterSettings { Encoding = encoding, Indent = true, OmitXmlDeclaration = true };
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    new XmlSerializer(typeof(JobMetadata)).Serialize(writer, metadata);
                    writer.Flush();
                }

                zip.AddEntry(MetadataEntryName, stream.ToArray());
                zip.Save(metadata.FilePath);
            }
        }

        /// <summary>
        /// Reads the package at jobPath; its FilePath becomes jobPath, where it was found. Each label
        /// file still on disk is opened, with the part it is printed on and the print ranges of its
        /// saved options; files gone from disk stay unopened (the job leaves them out). Returns null
        /// when the file is missing or is not a job package.
        /// </summary>
        public JobMetadata Open(string jobPath)
        {
            JobMetadata metadata = ReadMetadata(jobPath);
            if (metadata == null)
            {
                return null;
            }

            foreach (JobFileItem file in metadata.Files.Where(f => File.Exists(f.OriginalFilePath)))
            {
                file.LabelDesignFile = new LabelDesignFile(file.OriginalFilePath, false, true);
                file.PrintOptions.LabelPartInfo = file.LabelDesignFile.PartInfo;
                Design design = file.LabelDesignFile.UDFDesign;
                new PrintRangeHelper(file.PrintOptions, file.PrintRange, design.Regions[0],
                    design.Regions.Max(r => r.LabelContents.GetPrintableLabelQty()), null).GeneratePrintRanges();
            }

            return metadata;
        }

        private static JobMetadata ReadMetadata(string jobPath)
        {
            try
            {
                using (var zip = ZipFile.Read(jobPath))
                {
                    ZipEntry entry = zip[MetadataEntryName];
                    if (entry == null)
                    {
                        Log.Error($"Job package {jobPath} holds no {MetadataEntryName}.");
                        return null;
                    }

                    using (var stream = new MemoryStream())
                    {
                        entry.Extract(stream);
                        stream.Position = 0;
                        var metadata = (JobMetadata)new XmlSerializer(typeof(JobMetadata)).Deserialize(stream);
                        metadata.FilePath = jobPath;
                        return metadata;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ZipException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                Log.Error($"Cannot open the job package {jobPath}.", ex);
                return null;
            }
        }
    }
}
