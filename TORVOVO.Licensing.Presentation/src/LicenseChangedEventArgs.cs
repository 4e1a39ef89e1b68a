using System;
using System.Collections.Generic;
using TORVOVO.Core.Bundle;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// Event payload listing the application licenses that changed.
    /// </summary>
    public class LicenseChangedEventArgs : EventArgs
    {
        public List<LicenseInfo> LicenseInfos { get; private set; }

        /// <summary>The bundles installed with the applications; empty when the caller gave none.</summary>
        public List<BundleInfo> BundleInfos { get; private set; }

        public LicenseChangedEventArgs(IEnumerable<LicenseInfo> licenses, IEnumerable<BundleInfo> bundleInfos = null)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not affect this event. A null argument throws ArgumentNullException.
            LicenseInfos = new List<LicenseInfo>(licenses);
            BundleInfos = new List<BundleInfo>(bundleInfos ?? new BundleInfo[0]);
        }
    }

    /// <summary>
    /// One changed license: application id, title, whether the app is free, and the title of the
    /// transfer command.
    /// </summary>
    public class LicenseInfo
    {
        public string ApplicationId { get; set; }

        public bool IsFreeApp { get; set; }

        public string ApplicationTitle { get; set; }

        public string TransferLicenseCommandTitle { get; set; }

        /// <summary>Whether the application's own licence is activated on this computer.</summary>
        public bool IsActive { get; set; }
    }
}
