/*
 * Applies the shared entry-license behaviour to a bundle's license file, which also lists the
 * applications the bundle covers and must include the current one.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace TORVOVO.Licensing
{
    public class BundleLicense : EntryLicense<BundleLicenseFile>
    {
        public BundleLicense(string bundleId, string licenseFilePath) 
            : base(bundleId, licenseFilePath)
        {
        }

        public string[] GetApplicationsLicensedByBundle()
        {
            return License.BundledApps;
        }

        protected override LicenseContainerType GetDesiredContainerType()
        {
            return LicenseContainerType.Bundle;
        }

        /// <summary>
        /// Unlike the application license, a bundle has no trial path: only a free or an activated
        /// bundle counts as usable.
        /// </summary>
        internal override bool IsEntryAvailableToUse()
        {
            if (IsFreeEntry())
            {
                return true;
            }

            if (License.LicenseState == LicenseState.Activated)
            {
                return true;
            }

            return false;
        }

        protected override void MakeEntryAsNotAvailableToUse()
        {
            // Revoking only sets the state to NonActivated and leaves the dates unchanged.
            License.LicenseState = LicenseState.NonActivated;
            Log.Debug("License is set to not activated");
        }

        internal void ApplicationBelongToBundle(string applicationId)
        {
            // Matching is exact and case-sensitive, so an id that differs only in case still
            // throws.
            if (!License.BundledApps.Contains(applicationId))
            {
                throw new Exception("Trial period is not supported for current product");
            }
        }
    }
}
