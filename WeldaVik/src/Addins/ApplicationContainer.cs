using System.Collections.Generic;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;

namespace TORVOVO.Shell.Addins
{
    /// <summary>
    /// One discovered application add-in: its manifest, the bundles it is in and, once it is
    /// activated, the proxy of the running add-in.
    /// </summary>
    public class ApplicationContainer
    {
        public ApplicationContainer(ApplicationInfo applicationInfo)
        {
            ApplicationInfo = applicationInfo;
            ContainedInBundles = new List<BundleInfo>();
            LicensedByBundles = new List<BundleInfo>();
        }

        public ApplicationInfo ApplicationInfo { get; private set; }

        public string Id => ApplicationInfo.Id;

        public string Version => ApplicationInfo.Version;

        public string ApplicationType => ApplicationInfo.ApplicationType;

        public string[] Extensibility => ApplicationInfo.Extensibility;

        /// <summary>The main app of the group that last opened this extension.</summary>
        public string ParentAppId { get; set; }

        public ApplicationProxy ApplicationProxy { get; set; }

        public bool IsLoaded => ApplicationProxy != null;

        public List<BundleInfo> ContainedInBundles { get; private set; }

        public List<BundleInfo> LicensedByBundles { get; private set; }
    }
}
