/*
 * Base for the items a pack contains. It holds an item's identity, version, dependency data and
 * owning pack. Each item type supplies its affected application ids and the installer that writes
 * it to disk.
 */
using System;
using System.Collections.Generic;
using TORVOVO.Shell.Services.Packs;

namespace TORVOVO.Shell.Packs
{
    public abstract class PackItem
    {

        public string Type { get; set; }

        public string Name { get; set; }

        public string Entry { get; set; }

        public Version Version { get; set; }

        public bool AlwaysInstall { get; set; }

        public IEnumerable<DependencyItem> Dependencies { get; set; }

        public IEnumerable<DependencyItem> MinimumApplicationVersions { get; set; }

        /// <summary>
        /// Set when the item belongs to an open pack; BundlePackItem reads its manifest through it.
        /// </summary>
        public PackBase OwnerPack { get; set; }

        public bool IsGeneratedBundle { get; set; }


        public abstract IReadOnlyList<string> GetAffectedAppIds();

        public abstract IInstaller GetInstaller(ProductEnvironment environment);
    }
}
