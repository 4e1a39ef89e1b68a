/*
 * Gives names and types to the generic user-defined slots of the license file base, so entry
 * licenses can read payment type, state, trial length, registry alias names and more. Enum-valued
 * slots are stored as text or numbers and converted on every read. LoadLicenseFileContent reads
 * new content but keeps these fields at the values they had before.
 */
using System;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.Utils.Xml;

namespace TORVOVO.Licensing
{
    public class EntryLicenseFile : LicenseFileBase
    {
        public LicensePaymentType PaymentType
        {
            // Parsing ignores case; null, empty or unrecognised text yields Unknown instead of
            // throwing.
            get => Enum.TryParse(UserDefinedString1, true, out LicensePaymentType res) ? res : LicensePaymentType.Unknown;
            set => UserDefinedString1 = value.ToString();
        }

        public LicenseState LicenseState
        {
            // A plain cast, so a stored number with no matching member yields an unnamed
            // LicenseState value rather than an error.
            get => (LicenseState) UserDefinedNumber4;
            set => UserDefinedNumber4 = (int) value;
        }

        public int TriggerCodeSeed
        {
            get => UserDefinedNumber2;
            set => UserDefinedNumber2 = value;
        }

        public string RegistryAlias1Name
        {
            get => UserDefinedString3;
            set => UserDefinedString3 = value;
        }

        public string RegistryAlias2Name
        {
            get => UserDefinedString4;
            set => UserDefinedString4 = value;
        }

        public int TrialPeriodInDays
        {
            get => UserDefinedNumber3;
            set => UserDefinedNumber3 = value;
        }

        public string TransferActivationToken
        {
            get => UserDefinedString5;
            set => UserDefinedString5 = value;
        }

        public override LicenseContainerType ContainerType
        {
            get
            {
                // A null or empty slot reads as Application; text that names no member reads as
                // Unknown.
                if (string.IsNullOrEmpty(UserDefinedString6))
                {
                    return LicenseContainerType.Application;
                }

                return Enum.TryParse(UserDefinedString6, true, out LicenseContainerType res) ? res : LicenseContainerType.Unknown;
            }

            set => UserDefinedString6 = value.ToString();
        }

        internal com.softwarekey.Client.Utils.AuthorEncryptionKey GetEncryptionKey()
        {
            return base.GetEncryptionKey();
        }

        internal virtual bool LoadLicenseFileContent(string licenseContent)
        {
            // Every field captured here is written back after Load, so the values held in memory
            // overrule those in the loaded content.
            var licenseFileVersion = LicenseFileVersion;
            var containerType = ContainerType;
            var licenseId = LicensedEntryId;
            var paymentType = PaymentType;
            var licenseState = LicenseState;
            var triggerCodeSeed = TriggerCodeSeed;
            var registryAlias1Name = RegistryAlias1Name;
            var registryAlias2Name = RegistryAlias2Name;
            var trialPeriodInDays = TrialPeriodInDays;
            var transferActivationToken = TransferActivationToken;
            var isGrandfathered = IsGrandfathered;
            var grandfatherCutoffDate = GrandfatherCutoffDate;

            // On failure false is returned and the restore step is skipped.
            if (!Load(licenseContent))
            {
                return false;
            }

            // Restoring happens through the property setters, so enum values are written back in
            // their stored text or number form.
            LicenseFileVersion = licenseFileVersion;
            ContainerType = containerType;
            LicensedEntryId = licenseId;
            PaymentType = paymentType;
            LicenseState = licenseState;
            TriggerCodeSeed = triggerCodeSeed;
            RegistryAlias1Name = registryAlias1Name;
            RegistryAlias2Name = registryAlias2Name;
            TrialPeriodInDays = trialPeriodInDays;
            TransferActivationToken = transferActivationToken;
            IsGrandfathered = isGrandfathered;
            GrandfatherCutoffDate = grandfatherCutoffDate;

            return true;
        }
    }
}
