/*
 * Applies the shared entry-license behaviour to an application's own license file, selecting the
 * Application container type, deciding when the app may run and how its license is revoked.
 */
using System;
using System.Diagnostics;

namespace TORVOVO.Licensing
{
    public class AppLicense : EntryLicense<ApplicationLicenseFile>
    {
        public AppLicense(string applicationId, string licenseFilePath) 
            : base(applicationId, licenseFilePath)
        {
        }

        protected override LicenseContainerType GetDesiredContainerType()
        {
            return LicenseContainerType.Application;
        }

        /// <summary>
        /// Three checks in order, first match wins: a free entry, an activated state, or a trial
        /// that has started and not yet expired; a trial never started or already over returns
        /// false.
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

            if (IsTrialStarted() && !IsTrialExpired())
            {
                return true;
            }

            return false;
        }

        public int GetLicenseFileVersion()
        {
            return License.LicenseFileVersion;
        }

        public bool IsGrandfathered()
        {
            // The flag is stored as a number; only exactly 1 means grandfathered, so 0, 2 or any
            // other value gives false.
            if (License.IsGrandfathered == 1)
            {
                return true;
            }

            return false;
        }

        protected override void MakeEntryAsNotAvailableToUse()
        {
            // Demotes the license to demo mode and sets both effective start and end dates to
            // yesterday, so the validity window has already closed; the casts reach these dates on
            // the library's License type.
            License.LicenseState = LicenseState.DemoMode;
            ((com.softwarekey.Client.Licensing.License)License).EffectiveStartDate = DateTime.Today.AddDays(-1);
            ((com.softwarekey.Client.Licensing.License)License).EffectiveEndDate = DateTime.Today.AddDays(-1);
            Log.Debug("License is set to expired");
        }
    }
}
