/*
 * Points an AppLicense at one of several fixed pairs of registry alias keys, one pair per product
 * variant, all taken from LicensingConstants. Every public method runs the same two steps: it
 * passes the variant's first key to SetRegistryAliasKey1 and then its second key to
 * SetRegistryAliasKey2. A helper built with a null license turns every call into a no-op.
 */
namespace TORVOVO.Licensing
{
    public class AliasHelper
    {
        /// <summary>
        /// Set once by the constructor and never replaced, so every method acts on the same license
        /// object.
        /// </summary>
        private AppLicense _license;

        public AliasHelper(AppLicense license)
        {
            _license = license;
        }

        /// <summary>
        /// Each method is a guard plus two setter calls; only the constants differ, so a new
        /// variant needs a matching key pair in LicensingConstants.
        /// </summary>
        public void ValidateCustomRegistry()
        {
            // A null license is tolerated here rather than rejected in the constructor, so a call
            // with no license changes nothing and raises no error.
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.CustomRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.CustomRegistryKey2);
        }

        public void ValidateSignMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.SignMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.SignMarkerRegistryKey2);
        }

        public void ValidateArrowMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.ArrowMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.ArrowMarkerRegistryKey2);
        }

        public void ValidateUSPipeMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.USPipeMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.USPipeMarkerRegistryKey2);
        }

        public void ValidateClpPipeMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.ClpPipeMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.ClpPipeMarkerRegistryKey2);
        }

        public void ValidateClpRollformPipeMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.ClpRollformPipeMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.ClpRollformPipeMarkerRegistryKey2);
        }

        public void ValidateAustralianPipeMarkerRegistry()
        {
            if (_license == null)
            {
                return;
            }

            _license.SetRegistryAliasKey1(LicensingConstants.AustralianPipeMarkerRegistryKey1);
            _license.SetRegistryAliasKey2(LicensingConstants.AustralianPipeMarkerRegistryKey2);
        }
    }
}
