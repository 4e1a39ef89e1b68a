using System;
using System.Collections.Generic;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// Event payload listing the application licenses that changed.
    /// </summary>
    public class LicenseChangedEventArgs : EventArgs
    {
        public List<LicenseInfo> LicenseInfos { get; private set; }

        public LicenseChangedEventArgs(IEnumerable<LicenseInfo> licenses)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not affect this event. A null argument throws ArgumentNullException.
            LicenseInfos = new List<LicenseInfo>(licenses);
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
    }
}
