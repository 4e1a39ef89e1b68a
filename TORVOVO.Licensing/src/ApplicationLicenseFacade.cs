/*
 * Combines an application's own license with the licenses of the bundles that may include it, and
 * answers launch, activation and license-id questions across all of them. The constructor builds
 * one AppLicense and one BundleLicense per dictionary entry, with the key as bundle id and the
 * value as file path, then loads them and checks that every bundle lists the application, which
 * throws if one does not. Registration and activation calls try the personal license first and
 * then each paid bundle in turn, acting on the first one that accepts the credentials. Free
 * bundles are left out of every paid-bundle query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.softwarekey.Client.Compatibility.ProtectionPLUS4;
using log4net;

namespace TORVOVO.Licensing
{
    public class ApplicationLicenseFacade
    {
        public const string LicenseFileName = "license.lf";

        /// <summary>
        /// One entry per dictionary item, in the dictionary's enumeration order; that order decides
        /// which bundle wins when several accept the same credentials.
        /// </summary>
        private readonly List<BundleLicense> _bundleLicenses;
        private ILog _log;

        public ApplicationLicenseFacade(string applicationId, string applicationLicenseFilePath, Dictionary<string, string> bundles)
        {
            PersonalLicense = new AppLicense(applicationId, applicationLicenseFilePath);

            _bundleLicenses = bundles
                .Select(item => new BundleLicense(item.Key, item.Value))
                .ToList();

            _log = LogManager.GetLogger(GetType());

            Initialize();
        }

        public AppLicense PersonalLicense { get; private set; }
        /// <summary>
        /// Re-evaluated on every enumeration, so each use reads the bundles' free status afresh.
        /// </summary>
        private IEnumerable<BundleLicense> PaidBundleLicenses => _bundleLicenses.Where(license => !license.IsFreeEntry());

        private void Initialize()
        {
            // Licenses are loaded before VerifyBundlesMatch because that check reads each bundle's
            // application list and the personal license's entry id.
            PersonalLicense.Initialize(false);
            _bundleLicenses?.ForEach(bundleLicense => bundleLicense.Initialize(false));
            VerifyBundlesMatch();
        }

        public void ReloadLicenseFile()
        {
            PersonalLicense.ReloadLicenseFile();
            _bundleLicenses?.ForEach(bundleLicense => bundleLicense.ReloadLicenseFile());
            VerifyBundlesMatch();
        }

        private void VerifyBundlesMatch()
        {
            if (_bundleLicenses != null)
            {
                foreach (var bundleLicense in _bundleLicenses)
                {
                    // Throws for the first bundle whose list lacks this application's id, so
                    // construction or reload fails instead of keeping a bundle the app is not part
                    // of.
                    bundleLicense.ApplicationBelongToBundle(PersonalLicense.LicensedEntryId);
                }
            }
        }

        /// <summary>
        /// Free apps need no activation; otherwise the answer is whether the personal license or
        /// any paid bundle is activated.
        /// </summary>
        public bool ApplicationDoesNotRequireActivation()
        {
            if (IsFreeApplication())
            {
                return true;
            }

            return IsApplicationActivated();
        }

        /// <summary>
        /// Launch is allowed if the personal license is usable on its own (free, activated or in an
        /// unexpired trial) or if any paid bundle is activated.
        /// </summary>
        public bool ApplicationCanBeLaunched()
        {
            if (PersonalLicense.IsEntryAvailableToUse())
            {
                return true;
            }

            return PaidBundleLicenses.Any(license => license.IsEntryAvailableToUse());
        }

        public bool IsFreeApplication()
        {
            return PersonalLicense.IsFreeEntry();
        }

        public bool IsApplicationActivated()
        {
            // A free licence has no activation state; only a paid personal licence is asked.
            if (!PersonalLicense.IsFreeEntry() && PersonalLicense.IsActivated())
            {
                return true;
            }

            // A paid bundle's activation also counts as the application being activated.
            return PaidBundleLicenses.Any(license => license.IsActivated());
        }

        public bool IsApplicationGrandfathered()
        {
            if (PersonalLicense.IsGrandfathered())
            {
                return true;
            }

            return false;
        }

        public string GetBundleLicenseId(string bundleId)
        {
            // Searches all bundles, free ones included; the id comes back only for a paid,
            // activated bundle, while an unknown id, a free bundle or an inactive one all give an
            // empty string.
            var bundleFound = _bundleLicenses.FirstOrDefault(b => b.LicensedEntryId == bundleId);
            if (bundleFound == null)
            {
                return string.Empty;
            }

            if (!bundleFound.IsFreeEntry() && bundleFound.IsActivated())
            {
                return bundleFound.LicenseId.ToString();
            }

            return string.Empty;
        }

        public string GetLicenseId()
        {
            if (PersonalLicense == null)
            {
                return string.Empty;
            }

            if (PersonalLicense.IsActivated())
            {
                return PersonalLicense.LicenseId.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Each qualifying id is followed by a comma, the last one included: activated paid bundles
        /// with ids 12 and 34 give "12,34,", and none gives an empty string.
        /// </summary>
        public string GetBundleLicenseIds()
        {
            if (PaidBundleLicenses == null)
            {
                return string.Empty;
            }

            StringBuilder bundles = new StringBuilder();

            foreach (var bundle in PaidBundleLicenses)
            {
                if (!bundle.IsFreeEntry() && bundle.IsActivated())
                {
                    bundles.Append(bundle.LicenseId.ToString());
                    bundles.Append(',');
                }
            }

            return bundles.ToString();
        }

        public bool IsTrialExpired()
        {
            return PersonalLicense.IsTrialExpired();
        }

        public int GetTrialPeriodDaysLeft()
        {
            return PersonalLicense.GetTrialPeriodDaysLeft();
        }

        public void StartTrialPeriod()
        {
            PersonalLicense.StartTrialPeriod();
        }

        public void SetPaidAppAsHidden()
        {
            PersonalLicense.SetPaidAppAsHidden();
        }

        public void SetGrandfatherCutoffDate(DateTime date)
        {
            PersonalLicense.SetGrandfatherCutoffDate(date);
        }

        public DateTime GetGrandfatherCutoffDate()
        {
            return PersonalLicense.GetGrandfatherCutoffDate();
        }

        public void SetIsGrandfathered(bool value)
        {
            PersonalLicense.SetIsGrandfathered(value);
        }

        public void SetProductInformation(int licenseId, string password)
        {
            PersonalLicense.SetProductInformation(licenseId, password);
        }

        public void SetLicenseAsPaid()
        {
            PersonalLicense.SetAsPaidApp();
        }

        public void SetLicenseAsNonActivated()
        {
            PersonalLicense.SetAsNonActivated();
        }

        public string GetEntryLicenseId()
        {
            return PersonalLicense.LicensedEntryId;
        }

        public RegistrationData GetOnlineRegistrationData(int licenseId, string password)
        {
            _log.Info($"GetOnlineRegistrationData for {PersonalLicense.LicensedEntryId} with paid bundles count={PaidBundleLicenses.Count()}");

            // A bundle is tried only when the personal license rejects the credentials, and the
            // first bundle that accepts them ends the search.
            if (PersonalLicense.ValidateLicenseRegistration(licenseId, password))
            {
                return PersonalLicense.GetOnlineRegistrationData(licenseId, password);
            }

            foreach (var bundleLicense in PaidBundleLicenses)
            {
                _log.Info($"PaidBundleLicense {bundleLicense.LicensedEntryId}, for {PersonalLicense.LicensedEntryId}");

                if (bundleLicense.ValidateLicenseRegistration(licenseId, password))
                {
                    return bundleLicense.GetOnlineRegistrationData(licenseId, password);
                }
            }

            // Null means no license accepted the license id and password.
            return null;
        }

        public bool RegisterLicense(int licenseId, string password, RegistrationData registrationData)
        {
            if (PersonalLicense.ValidateLicenseRegistration(licenseId, password))
            {
                return PersonalLicense.RegisterLicense(licenseId, password, registrationData);
            }

            foreach (var bundleLicense in PaidBundleLicenses)
            {
                if (bundleLicense.ValidateLicenseRegistration(licenseId, password))
                {
                    return bundleLicense.RegisterLicense(licenseId, password, registrationData);
                }
            }

            return false;
        }

        public bool ActivateOnline(int licenseId, string password, out string entryId)
        {
            // entryId reports which license took the credentials, so the caller learns whether the
            // app itself or a named bundle was activated.
            if (PersonalLicense.ValidateLicenseRegistration(licenseId, password))
            {
                entryId = PersonalLicense.LicensedEntryId;

                return PersonalLicense.ActivateOnline(licenseId, password, false);
            }

            foreach (var bundleLicense in PaidBundleLicenses)
            {
                if (bundleLicense.ValidateLicenseRegistration(licenseId, password))
                {
                    entryId = bundleLicense.LicensedEntryId;

                    // A bundle passes its own ShouldUseFlexLicense setting, whereas the personal
                    // license above always passes false.
                    return bundleLicense.ActivateOnline(licenseId, password, bundleLicense.ShouldUseFlexLicense);
                }
            }

            entryId = null;
            
            return false;
        }

        /// <summary>
        /// The second code is computed from this machine's system identifiers; together the two
        /// codes form the pair that ActivateByPhone later receives alongside an activation code.
        /// </summary>
        public static int GenerateUserCode1()
        {
            return PLUS4Methods.GenerateUserCode1Value();
        }

        public static int GenerateUserCode2()
        {
            return PLUS4Methods.GenerateUserCode2Value(LicenseFileBase.GetSystemIdentifiers());
        }

        public bool ActivateByPhone(int userCode1, int userCode2, int activationCode, out string entryId)
        {
            // No credential check comes first here; each license simply attempts the phone
            // activation, personal license first, and the first success sets entryId.
            if (PersonalLicense.ActivateByPhone(userCode1, userCode2, activationCode))
            {
                entryId = PersonalLicense.LicensedEntryId;

                return true;
            }

            foreach (var bundleLicense in PaidBundleLicenses)
            {
                if (bundleLicense.ActivateByPhone(userCode1, userCode2, activationCode))
                {
                    entryId = bundleLicense.LicensedEntryId;

                    return true;
                }
            }

            entryId = null;
            return false;
        }

        /// <summary>
        /// True only when appId is the personal entry id and the paid bundle ids, sorted ascending,
        /// equal newPaidBundles element by element.
        /// </summary>
        public bool ArePaidBundlesEqual(string appId, string[] newPaidBundles)
        {
            if (PersonalLicense.LicensedEntryId != appId)
            {
                return false;
            }

            // Counts are compared first so a length mismatch returns false without sorting.
            if (PaidBundleLicenses.Count() != newPaidBundles.Count())
            {
                return false;
            }

            // Only this side is sorted, so the caller must pass its array already in sorted order:
            // paid bundles B and A match ["A","B"] but not ["B","A"].
            return PaidBundleLicenses
                .Select(s => s.LicensedEntryId)
                .OrderBy(i => i)
                .ToArray()
                .SequenceEqual(newPaidBundles);
        }
    }
}
