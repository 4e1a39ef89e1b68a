using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;

namespace TORVOVO.Licensing
{
    /// <summary>
    /// The licence fields every licence file of the suite has (entry id, file version,
    /// grandfathering, container type), mapped onto the library's user-defined fields, and the
    /// identifiers of this computer that licences are bound to.
    /// </summary>
    public class LicenseFileBase : License
    {
        public const string ComputerNameIdentifier = "ComputerName";
        public const string NetworkAdapterIdentifier = "NetworkAdapter";

        private static readonly AuthorEncryptionKey EncryptionKey = new AuthorEncryptionKey();

        public int LicenseFileVersion
        {
            get => UserDefinedNumber1;
            set => UserDefinedNumber1 = value;
        }

        public string LicensedEntryId
        {
            get => UserDefinedString2;
            set => UserDefinedString2 = value;
        }

        /// <summary>1 when the licence was granted to an earlier customer for free.</summary>
        public int IsGrandfathered
        {
            get => UserDefinedNumber5;
            set => UserDefinedNumber5 = value;
        }

        public DateTime GrandfatherCutoffDate
        {
            get => UserDefinedDate1;
            set => UserDefinedDate1 = value;
        }

        public virtual LicenseContainerType ContainerType
        {
            get => Enum.TryParse(UserDefinedString6, true, out LicenseContainerType res) ? res : LicenseContainerType.Unknown;
            set => UserDefinedString6 = value.ToString();
        }

        protected AuthorEncryptionKey GetEncryptionKey()
        {
            return EncryptionKey;
        }

        /// <summary>Takes the product and entry settings of another licence (not its activation).</summary>
        public void LoadConfigurationFromLicenseFile(LicenseFileBase source)
        {
            LicenseFileVersion = source.LicenseFileVersion;
            LicensedEntryId = source.LicensedEntryId;
            Product.ProductID = source.Product.ProductID;
            ProductOption.ProdOptionID = source.ProductOption.ProdOptionID;
        }

        /// <summary>Takes the licence data of another licence: its id, trigger code, dates, binding and grandfathering.</summary>
        public virtual void LoadLicenseDataFromLicenseFile(LicenseFileBase source)
        {
            LicenseID = source.LicenseID;
            TriggerCode = source.TriggerCode;
            EffectiveStartDate = source.EffectiveStartDate;
            EffectiveEndDate = source.EffectiveEndDate;
            AuthorizedIdentifiers = source.AuthorizedIdentifiers.ToList();
            IsGrandfathered = source.IsGrandfathered;
            GrandfatherCutoffDate = source.GrandfatherCutoffDate;
        }

        /// <summary>This computer's identifiers: its name and the addresses of its network adapters.</summary>
        public static List<SystemIdentifier> GetSystemIdentifiers()
        {
            var identifiers = GetSystemIdentifiersV1();
            try
            {
                foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    var address = adapter.GetPhysicalAddress()?.ToString();
                    if (string.IsNullOrEmpty(address) || address.All(c => c == '0')) continue;
                    var identifier = new SystemIdentifier(NetworkAdapterIdentifier, adapter.Name, address);
                    if (!identifiers.Contains(identifier)) identifiers.Add(identifier);
                }
            }
            catch (NetworkInformationException)
            {
                // Without adapter information the licence is bound by the computer name alone.
            }
            return identifiers;
        }

        /// <summary>The identifiers of the first binding scheme: the computer name only.</summary>
        public static List<SystemIdentifier> GetSystemIdentifiersV1()
        {
            return new List<SystemIdentifier> { new SystemIdentifier(ComputerNameIdentifier, ComputerNameIdentifier, Environment.MachineName) };
        }
    }
}
