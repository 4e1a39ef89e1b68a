using System;
using System.IO;
using System.Xml.Linq;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// An installation pack: an archive of entries (one folder per application, component or
    /// bundle) with a pack.xml describing them.
    /// </summary>
    internal abstract class PackBase : IDisposable
    {
        /// <summary>The stream the pack is read from; it stays open while the pack is used.</summary>
        public Stream PackStream { get; protected set; }

        public abstract Stream GetFileStream(string path);

        /// <summary>Extracts the files under packEntry into destinationFolder.</summary>
        public abstract void ExtractFiles(string packEntry, string destinationFolder, bool clearDestinationFolder = true);

        public abstract string GetEntrySeparator();

        public abstract PackMetadata GetPackMetadata();

        public abstract void Dispose();
    }

    /// <summary>The contents of a pack's pack.xml.</summary>
    internal class PackMetadata
    {
        private PackMetadata(XDocument document)
        {
            Document = document;
        }

        public XDocument Document { get; }

        public static PackMetadata Load(Stream stream)
        {
            return new PackMetadata(XDocument.Load(stream));
        }
    }
}
