using System;
using System.Collections.Concurrent;
using System.IO;
using TORVOVO.Core.Packages;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Metadata of an installed application add-in, read from the MWApp.xml manifest in its
    /// folder.
    /// </summary>
    public sealed class ApplicationInfo : PackageInfoBase<ApplicationManifest>
    {
        public static readonly string ApplicationManifestFileName = "MWApp.xml";

        private static readonly ConcurrentDictionary<string, ApplicationInfo> _cache = new ConcurrentDictionary<string, ApplicationInfo>(StringComparer.OrdinalIgnoreCase);

        static ApplicationInfo()
        {
            RegisterLoader(new ApplicationManifestLoaderV1());
        }

        private ApplicationInfo(string applicationFolder, ApplicationManifest manifest, string cultureName)
            : base(applicationFolder, manifest, cultureName)
        {
        }

        /// <summary>"Application" or "Extension".</summary>
        public string ApplicationType => Type;

        public string[] Services => Manifest.Services ?? new string[0];

        /// <summary>Ids of the applications this one extends; empty for a stand-alone app.</summary>
        public string[] Extensibility => Manifest.Extensibility ?? new string[0];

        public string[] Localizations => Manifest.Localizations ?? new string[0];

        public string[] HelpLocalizations => Manifest.HelpLocalizations ?? new string[0];

        /// <summary>Id of the paired app (a free/paid pair); null when there is none.</summary>
        public string RelatedApp => Manifest.RelatedApp;

        /// <summary>The shell contract version the app was built for, e.g. "4.0".</summary>
        public string ContractVersion => Manifest.ContractVersion;

        /// <summary>Shown even when the user's access list does not name it.</summary>
        public bool AlwaysLoadApplication => Manifest.AlwaysLoadApplication;

        /// <summary>
        /// Returns null when the folder holds no manifest; throws when the manifest is of an unknown
        /// version.
        /// </summary>
        public static ApplicationInfo Load(string applicationFolder, string cultureName)
        {
            var filePath = Path.Combine(applicationFolder, ApplicationManifestFileName);
            if (!File.Exists(filePath)) return null;

            using (var stream = File.OpenRead(filePath))
            {
                var manifest = LoadManifest(stream);
                if (manifest != null) return new ApplicationInfo(applicationFolder, manifest, cultureName);
            }

            throw new Exception(string.Format("Unknown version of application manifest file '{0}'", applicationFolder));
        }

        /// <summary>
        /// With cached set, an earlier load of the same folder and culture is reused instead of
        /// reading the manifest again.
        /// </summary>
        public static ApplicationInfo Load(string applicationFolder, string cultureName, bool cached)
        {
            if (!cached) return Load(applicationFolder, cultureName);

            var key = Path.GetFullPath(applicationFolder) + "|" + cultureName;
            ApplicationInfo info;
            if (_cache.TryGetValue(key, out info)) return info;

            info = Load(applicationFolder, cultureName);
            if (info != null) _cache[key] = info;

            return info;
        }
    }
}
