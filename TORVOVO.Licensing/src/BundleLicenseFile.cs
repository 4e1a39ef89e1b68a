/*
 * Stores a bundle's application ids as one semicolon-joined string in UserDefinedString7 and
 * exposes them as an array. A pair of caches avoids re-splitting on every read, and the list is
 * carried across a content load.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.Utils.Xml;

namespace TORVOVO.Licensing
{
    public class BundleLicenseFile : EntryLicenseFile
    {
        public const string BundleAppsSeparator = ";";

        private string _bundleAppsSerializedCache = string.Empty;
        private string[] _bundleAppsCache = new string[0];

        public BundleLicenseFile()
        {
            ContainerType = LicenseContainerType.Bundle;
        }

        public string[] BundledApps
        {
            get
            {
                // The array is rebuilt only when the stored string differs from the last one seen,
                // with null treated as empty; "A;;B" gives ["A","B"] because empty pieces are
                // dropped.
                if (!string.Equals(_bundleAppsSerializedCache, UserDefinedString7 ?? string.Empty, StringComparison.InvariantCulture))
                {
                    _bundleAppsSerializedCache = UserDefinedString7 ?? string.Empty;
                    _bundleAppsCache = _bundleAppsSerializedCache.Split(new[] { BundleAppsSeparator }, StringSplitOptions.RemoveEmptyEntries);
                }

                return _bundleAppsCache;
            }

            set
            {
                // Both caches and the stored string are updated together, so the next get finds
                // them equal and skips the split.
                _bundleAppsCache = value;
                _bundleAppsSerializedCache = string.Join(BundleAppsSeparator, value);
                UserDefinedString7 = _bundleAppsSerializedCache;
            }
        }

        internal override bool LoadLicenseFileContent(string licenseContent)
        {
            // Captured before the load and written back after it, so the list held before loading
            // overrides the one in the new content; a failed load returns false and leaves the
            // list unwritten.
            var bundles = BundledApps;

            if (!base.LoadLicenseFileContent(licenseContent))
            {
                return false;
            }

            BundledApps = bundles;

            return true;
        }
    }
}
