/*
 * Event data for a finished license check. The application name and activation flag are set at
 * construction, and the license facade, application info and bundle list are assigned afterwards
 * by whoever raises the event.
 */
namespace TORVOVO.Shell.Licensing
{
    using TORVOVO.Core.Application;
    using TORVOVO.Core.Bundle;
    using TORVOVO.Licensing;
    using System;
    using System.Collections.Generic;

    public class LicenseCheckCompletedEventArgs : EventArgs
    {
        public LicenseCheckCompletedEventArgs(
            string appId,
            bool isActivated)
        {
            // The appId argument is stored in AppName, so that property carries whatever
            // identifier the caller passed.
            this.AppName = appId;
            this.IsActivated = isActivated;
        }

        public string AppName { get; set; }

        public bool IsActivated { get; set; }

        public ApplicationLicenseFacade LicenseFacade { get; set; }

        public ApplicationInfo AppInfo { get; set; }

        public List<BundleInfo> BundleInfos { get; set; }
    }
}
