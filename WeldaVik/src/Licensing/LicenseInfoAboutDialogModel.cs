/*
 * A plain state holder for the license section of an about dialog; apart from IsPaidApp, every
 * value is set by the caller.
 */
namespace TORVOVO.Shell.Licensing
{
    using System;

    public class LicenseInfoAboutDialogModel
    {
        public bool IsLicenseInfoGet { get; set; }

        public bool IsFreeApp { get; set; }

        /// <summary>
        /// Derived rather than stored: it is true only when the free flag and both trial flags are
        /// false; for example, IsTrialExpired = true makes it false.
        /// </summary>
        public bool IsPaidApp => !IsFreeApp && !IsTrialInProgress && !IsTrialExpired;

        public bool IsAppGrandFathered { get; set; }

        public DateTime? GrandfatherCutoffDate { get; set; }

        public string LicenseId { get; set; }

        public bool IsTrialExpired { get; set; }

        public bool IsTrialInProgress { get; set; }

        public int? DaysTrialRemaining { get; set; }
        public string LicenseSubtitle { get; set; }
        public bool ReplaceLicenseInfoWithIcon { get; set; }
    }
}
