/*
 * Wraps a parsed manifest and its package folder to expose, for one package, localized texts, icon
 * and image bytes, and a release date. Texts are looked up under the culture passed to the
 * constructor and fall back to en-US. Manifests are parsed by loaders kept in a static list;
 * LoadManifest tries them in registration order and returns the first non-null result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;

namespace TORVOVO.Core.Packages
{
    public abstract class PackageInfoBase<T> where T : ManifestMetadataBase
    {
        private readonly T _manifest;

        private readonly string _cultureName;

        /// <summary>
        /// Static in a generic class, so each closed type T has its own loader list, and
        /// registering a loader for one manifest type does not affect another.
        /// </summary>
        private static readonly List<ManifestLoaderBase> _registeredManifestLoaders = new List<ManifestLoaderBase>();

        protected T Manifest
        {
            get { return _manifest; }
        }

        protected string Type
        {
            get { return _manifest.Type; }
        }

        protected string Category
        {
            get { return _manifest.Category; }
        }

        public string PackageFolder { get; private set; }

        public DateTime? ReleaseDate { get; private set; }
        
        public string Id
        { get { return _manifest.Id; } }

        public string Version
        { get { return _manifest.Version; } }

        public string Title
        {
            // Newlines become spaces, e.g. "Pipe\nMarking" becomes "Pipe Marking".
            get { return TitleWithLineFormatting.Replace("\n", " "); }
        }

        public string TitleWithLineFormatting
        {
            get
            {
                string title;
                // Falls back to en-US; if neither entry exists the indexer throws
                // KeyNotFoundException, and a null Title throws NullReferenceException.
                if (!_manifest.Title.TryGetValue(_cultureName, out title))
                    title = _manifest.Title[Constants.DefaultLanguageCode];

                return title;
            }
        }

        public string Description
        {
            get
            {
                var description = string.Empty;

                // A null Description returns the empty string; on a missed lookup TryGetValue sets
                // description to null before the en-US fallback replaces it.
                if (_manifest.Description != null && !_manifest.Description.TryGetValue(_cultureName, out description))
                {
                    description = _manifest.Description[Constants.DefaultLanguageCode];
                }

                return description;
            }
        }

        public string Tooltip
        {
            get
            {
                var tooltip = string.Empty;

                // Falls back to the en-US tooltip when the current culture has none.
                if (_manifest.Tooltip != null && !_manifest.Tooltip.TryGetValue(_cultureName, out tooltip))
                {
                    tooltip = _manifest.Tooltip[Constants.DefaultLanguageCode];
                }

                return tooltip;
            }
        }

        public string FullDescription
        {
            get
            {
                var fullDescription = string.Empty;

                // Falls back to the en-US full description when the current culture has none.
                if (_manifest.FullDescription != null && !_manifest.FullDescription.TryGetValue(_cultureName, out fullDescription))
                {
                    fullDescription = _manifest.FullDescription[Constants.DefaultLanguageCode];
                }

                return fullDescription;
            }
        }

        protected PackageInfoBase(string folder, T manifest, string cultureName)
        {
            PackageFolder = folder;
            // The release date is computed once here, from the folder's files.
            ReleaseDate = GetReleaseDateFromAppFolder(folder);
            _manifest = manifest;
            _cultureName = cultureName;
        }

        private DateTime? GetReleaseDateFromAppFolder(string folder)
        {
            // A manifest read from a stream has no folder, and so no release date.
            if (folder == null) return null;

            // Uses the last-write time of the first file in the folder itself that matches
            // TORVOVO.*.App.dll; a folder that does not exist makes EnumerateFiles throw
            // DirectoryNotFoundException.
            var appFilename = Directory.EnumerateFiles(folder, "TORVOVO.*.App.dll").FirstOrDefault();

            if (appFilename != null)
            {
                var pkgFileInfo = new FileInfo(appFilename);
                return pkgFileInfo.LastWriteTime;
            }

            return null;
        }

        public byte[] GetIcon()
        {
            var iconFile = _manifest.IconFile;
            // Path.Combine throws if IconFile or PackageFolder is null; a missing icon file yields
            // null rather than an exception.
            var iconFilePath = Path.Combine(PackageFolder, iconFile);

            if (File.Exists(iconFilePath))
            {
                return File.ReadAllBytes(iconFilePath);
            }

            return null;
        }

        public byte[] GetDescriptionImage()
        {
            var image = _manifest.DescriptionImageFile;

            if (image == null)
            {
                return null;
            }

            var imageFilePath = Path.Combine(PackageFolder, image);
            // Unlike GetIcon, this does not check that the file exists, so a named but missing
            // image throws FileNotFoundException.
            var imageBytes = File.ReadAllBytes(imageFilePath);

            return imageBytes;
        }

        protected static T LoadManifest(Stream manifestStream)
        {
            foreach (var loader in _registeredManifestLoaders)
            {
                // Every loader reads the same stream object, and the cast throws
                // InvalidCastException if a loader returns metadata of a different type.
                T manifest = (T) loader.Load(manifestStream);
                if (manifest != null) return manifest;
            }

            return null;
        }

        protected static void RegisterLoader(ManifestLoaderBase loader)
        {
            _registeredManifestLoaders.Add(loader);
        }
    }
}
