using System;

namespace TORVOVO.Licensing
{
    /// <summary>The state of a paid entry, kept in the licence file.</summary>
    public enum LicenseState
    {
        NonActivated = 0,
        DemoMode = 1,
        Activated = 2
    }

    /// <summary>What a licence file holds: one application, a bundle of applications, or a licence in transfer.</summary>
    public enum LicenseContainerType
    {
        Unknown,
        Application,
        Bundle,
        TransferContainer
    }

    public enum LicensePaymentType
    {
        Unknown,
        Free,
        Paid
    }

    /// <summary>
    /// The state of a transfer container: None when created on the target computer,
    /// LicenseContainer once the source computer has moved its licence into it.
    /// </summary>
    public enum TransferState
    {
        None = 0,
        LicenseContainer = 1
    }

    public enum LicensingError
    {
        Unknown,
        ErrorCallingWebService,
        InvalidLicenseState,
        InvalidTransferFile,
        InvalidTransferState,
        TransferFileDoesntMatchCurrentSystem
    }

    public class LicensingException : Exception
    {
        public LicensingException()
        {
        }

        public LicensingException(string message) : base(message)
        {
        }

        public LicensingError Error { get; set; }
    }

    /// <summary>The customer data registered with a licence.</summary>
    public class RegistrationData
    {
        public string Company { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
    }

    public static class LicensingConstants
    {
        /// <summary>The CLSID subkeys under which the two registry aliases of every licence are kept.</summary>
        public const string Alias1RootKeyName = "{626C85D1-E6F6-4F7D-95F0-F3A4A5B00494}";
        public const string Alias2RootKeyName = "{DFF74DAF-F74B-48B6-9349-9D9DB60DD286}";

        /// <summary>
        /// The flex licence: one licence file, next to a bundle's, that may stand for the bundles
        /// whose product option is flex-eligible. No product option is eligible in this build.
        /// </summary>
        public const string FlexLicenseFileName = "flex.lf";
        public const string FlexLicenseProductName = "Flex";
        public const int FlexLicenseProductOption = -1;
        public static readonly int[] FlexEligibleProductOptions = new int[0];

        /// <summary>The registry alias key pairs of the product families.</summary>
        public static readonly Guid CustomRegistryKey1 = new Guid("7e6e7fd9-2967-4270-b507-84926ba2fcf6");
        public static readonly Guid CustomRegistryKey2 = new Guid("6c29432a-5cd6-4e46-adfa-d76072f8d9d8");
        public static readonly Guid SignMarkerRegistryKey1 = new Guid("10a288a9-9926-42be-b113-79aa915264a4");
        public static readonly Guid SignMarkerRegistryKey2 = new Guid("0529a60e-5b8c-4c61-b59e-23885ebb6aae");
        public static readonly Guid ArrowMarkerRegistryKey1 = new Guid("a5a5b341-cf7f-43fe-a151-a68ca7e6f760");
        public static readonly Guid ArrowMarkerRegistryKey2 = new Guid("336f4b02-a7de-4524-a4af-82262025ccb2");
        public static readonly Guid USPipeMarkerRegistryKey1 = new Guid("cde874a9-9371-4202-8900-71a7d39ec323");
        public static readonly Guid USPipeMarkerRegistryKey2 = new Guid("4fc6cab0-49b0-4ba4-a556-f0ee6351c2a0");
        public static readonly Guid ClpPipeMarkerRegistryKey1 = new Guid("dea0ade7-f380-4354-ad91-5893d3778fd1");
        public static readonly Guid ClpPipeMarkerRegistryKey2 = new Guid("8027968a-9c15-493f-acf0-87a3ed65fe36");
        public static readonly Guid ClpRollformPipeMarkerRegistryKey1 = new Guid("4112caee-a55a-4620-a326-037ccd1474ad");
        public static readonly Guid ClpRollformPipeMarkerRegistryKey2 = new Guid("e7655287-e7c5-4fef-b05f-6cf944a16d68");
        public static readonly Guid AustralianPipeMarkerRegistryKey1 = new Guid("58abf42a-c7eb-4876-9d83-e9460f72a65d");
        public static readonly Guid AustralianPipeMarkerRegistryKey2 = new Guid("c0e92f3b-5c3a-46e7-ab44-2e9084e18333");
    }
}
