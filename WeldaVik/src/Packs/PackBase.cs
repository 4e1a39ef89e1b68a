using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TORVOVO.Core.Layouts;
using TORVOVO.Shell.Services.Packs;

namespace TORVOVO.Shell.Packs
{
    /// <summary>
    /// An installation pack: entries (one folder per application, component, bundle or layout
    /// pack) and a pack.xml describing them.
    /// </summary>
    public abstract class PackBase : IDisposable
    {
        /// <summary>The stream the pack is read from; it stays open while the pack is used.</summary>
        public Stream PackStream { get; protected set; }

        public abstract Stream GetFileStream(string path);

        public abstract void ExtractFiles(string packEntry, string destinationFolder, bool clearDestinationFolder = true);

        public abstract void ExtractMatchingFiles(string packEntry, string destinationFolder, string fileNamePattern, bool clearDestinationFolder = true, string installationType = null, List<DeletedLayout> layouts = null);

        public abstract string GetEntrySeparator();

        public abstract PackMetadata GetPackMetadata();

        public abstract void Dispose();
    }

    /// <summary>
    /// The items of a pack.xml, or of InstalledPacksMetadata.xml: a Pack root with one Item element
    /// (Type, Name, Entry, Version, AlwaysInstall, IsGeneratedBundle) per pack item, holding
    /// Dependency and MinimumApplicationVersion elements (Type, Name, Version).
    /// </summary>
    public class PackMetadata
    {
        private const string DependencyElement = "Dependency";
        private const string MinimumApplicationVersionElement = "MinimumApplicationVersion";

        public PackMetadata()
        {
            Items = new List<PackItem>();
        }

        public List<PackItem> Items { get; private set; }

        /// <summary>Items of a type PackItemsFactory does not know are skipped.</summary>
        public static PackMetadata Load(Stream stream)
        {
            var metadata = new PackMetadata();
            foreach (var element in XDocument.Load(stream).Root.Elements("Item"))
            {
                var item = PackItemsFactory.CreatePackItem((string)element.Attribute("Type"));
                if (item == null)
                {
                    continue;
                }

                item.Type = (string)element.Attribute("Type");
                item.Name = (string)element.Attribute("Name");
                item.Entry = (string)element.Attribute("Entry") ?? item.Name;
                item.Version = ParseVersion((string)element.Attribute("Version"));
                item.AlwaysInstall = (bool?)element.Attribute("AlwaysInstall") ?? false;
                item.IsGeneratedBundle = (bool?)element.Attribute("IsGeneratedBundle") ?? false;
                item.Dependencies = ReadDependencies(element, DependencyElement);
                item.MinimumApplicationVersions = ReadDependencies(element, MinimumApplicationVersionElement);
                metadata.Items.Add(item);
            }
            return metadata;
        }

        public static void Save(PackMetadata metadata, Stream stream)
        {
            var root = new XElement("Pack",
                metadata.Items.Select(item => new XElement("Item",
                    new XAttribute("Type", item.Type ?? string.Empty),
                    new XAttribute("Name", item.Name ?? string.Empty),
                    new XAttribute("Entry", item.Entry ?? item.Name ?? string.Empty),
                    new XAttribute("Version", (item.Version ?? new Version(0, 0, 0, 0)).ToString()),
                    new XAttribute("AlwaysInstall", item.AlwaysInstall),
                    new XAttribute("IsGeneratedBundle", item.IsGeneratedBundle),
                    WriteDependencies(item.Dependencies, DependencyElement),
                    WriteDependencies(item.MinimumApplicationVersions, MinimumApplicationVersionElement))));
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(stream);
        }

        private static Version ParseVersion(string text)
        {
            Version version;
            return Version.TryParse(text, out version) ? version : null;
        }

        private static List<DependencyItem> ReadDependencies(XElement item, string name)
        {
            return item.Elements(name).Select(e => new DependencyItem
            {
                Type = (string)e.Attribute("Type"),
                Name = (string)e.Attribute("Name"),
                Version = ParseVersion((string)e.Attribute("Version"))
            }).ToList();
        }

        private static IEnumerable<XElement> WriteDependencies(IEnumerable<DependencyItem> items, string name)
        {
            return (items ?? Enumerable.Empty<DependencyItem>()).Select(d => new XElement(name,
                new XAttribute("Type", d.Type ?? string.Empty),
                new XAttribute("Name", d.Name ?? string.Empty),
                new XAttribute("Version", (d.Version ?? new Version(0, 0)).ToString())));
        }
    }
}
