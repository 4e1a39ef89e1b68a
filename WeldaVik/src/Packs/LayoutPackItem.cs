/*
 * Pack item for a layout pack. It also converts to and from the InstalledLayoutPack record and
 * parses a list of layout packs from XML. The pack id serves as both Name and Entry, so the
 * installer extracts from the archive folder of that name. Installation goes through
 * LayoutPackInstaller into the shared components path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TORVOVO.Core.Layouts;
using TORVOVO.Shell.Services.Packs;
using System.Xml.Linq;

namespace TORVOVO.Shell.Packs
{
    public class LayoutPackItem : PackItem
    {
        /// <summary>
        /// One shared empty list backs both dependency properties.
        /// </summary>
        private IEnumerable<DependencyItem> _placeholder = new List<DependencyItem>();

        /// <summary>
        /// These members reuse names from PackItem. Through a LayoutPackItem reference they read
        /// these fixed values, while through a PackItem reference the base properties are read.
        /// </summary>
        public bool IsGeneratedBundle => false;

        public bool AlwaysInstall => false;

        public IEnumerable<DependencyItem> Dependencies => _placeholder;

        public IEnumerable<DependencyItem> MinimumApplicationVersions => _placeholder;

        public DateTime ReleaseDate { get; set; }

        public override IInstaller GetInstaller(ProductEnvironment environment) =>
            new LayoutPackInstaller(environment.SharedComponentsPath);

        public override IReadOnlyList<string> GetAffectedAppIds() => null;

        public static LayoutPackItem FromInstalledLayoutPack(InstalledLayoutPack installedLayoutPack)
        {
            if (installedLayoutPack == null)
            {
                return null;
            }

            var layoutPackItem = new LayoutPackItem();
            Version version;
            // An unparsable version leaves Version null.
            if (Version.TryParse(installedLayoutPack.Version, out version)) layoutPackItem.Version = version;
            layoutPackItem.ReleaseDate = installedLayoutPack.ReleaseDate;
            layoutPackItem.Name = installedLayoutPack.LayoutPackId;
            layoutPackItem.Entry = installedLayoutPack.LayoutPackId;

            return layoutPackItem;
        }

        /// <summary>
        /// Requires Version to be set, since it is converted with ToString.
        /// </summary>
        public static InstalledLayoutPack ToInstalledLayoutPack(LayoutPackItem packItem)
        {
            return new InstalledLayoutPack()
            {
                ReleaseDate = packItem.ReleaseDate,
                LayoutPackId = packItem.Name,
                Version = packItem.Version.ToString()
            };
        }
        public static List<LayoutPackItem> LoadFromStream(Stream stream)
        {
            List<LayoutPackItem> layoutPackItems = new List<LayoutPackItem>();
            try
            {
                // Reads from the start whatever the stream's current position.
                stream.Position = 0; 
                
                // LayoutPack elements are found at any depth, matched by name without a namespace.
                var layoutPackElements = XDocument.Load(stream).Descendants("LayoutPack");

                foreach (var layoutPackElement in layoutPackElements)
                {

                    LayoutPackItem layoutPack = new LayoutPackItem()
                    {
                        Name = layoutPackElement.Attribute("LayoutPackId").Value,
                        Entry = layoutPackElement.Attribute("LayoutPackId").Value,

                    };

                    Version version = null;
                    // A missing LayoutPackId, Version or ReleaseDate attribute throws, and the
                    // catch below then returns the items collected so far. An unparsable value
                    // just leaves the default.
                    if (Version.TryParse(layoutPackElement.Attribute("Version").Value, out version))
                    {
                        layoutPack.Version = version;
                    }

                    DateTime releaseDate = DateTime.MinValue;
                    if (DateTime.TryParse(layoutPackElement.Attribute("ReleaseDate").Value, out releaseDate))
                    {
                        layoutPack.ReleaseDate = releaseDate;
                    }

                    layoutPackItems.Add(layoutPack);
                }
            }
            catch
            {

            }
            return layoutPackItems;
        }
    }
}
