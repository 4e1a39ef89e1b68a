/*
 * Builds a fixed catalogue of keys for monitored values. Each PropertyKey combines one
 * ComponentKey, one GroupKey, an identifier string and a MatchMethodType. The component and group
 * keys are built first from plain strings, and the PropertyKey fields are then built from those
 * fields. The whole catalogue therefore depends on C# running static field initializers in the
 * order they appear in the class. Callers read the public static fields instead of building keys
 * themselves, so code reading the same field gets the same instance. Nothing here looks keys up,
 * compares them or checks the strings; the class only holds them.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;
using log4net;

namespace ME.MonitoringEngineShared
{
    #region PropertyKeys
    /// <summary>
    /// Static class, so it has no instances and every member is static. No static constructor is
    /// declared, so the runtime may run the initializers below at any point up to the first access
    /// of one of these fields, and runs them once. If any key constructor threw during that pass,
    /// the type would fail to initialize. Every later access to any field of this class would then
    /// raise TypeInitializationException, not just the field whose constructor failed.
    /// </summary>
    public static class PropertyKeys
    {
        /// <summary>
        /// Component keys are declared first because every PropertyKey below is built from one of
        /// them. These fields are not readonly. Assigning a new ComponentKey to one of them later
        /// changes what code reading the field sees from then on. The PropertyKey fields below are
        /// not rebuilt; they keep whatever they were given during type initialization. Each
        /// component key is built from a GUID-shaped string passed straight to the constructor.
        /// </summary>
        public static ComponentKey FirmwareDriverComponentKey = new ComponentKey("B80EB2EA-4F49-423A-875C-8ACB1ACB9734");
        public static ComponentKey PropertyServerComponentKey = new ComponentKey("955CFDC2-8EA6-478E-A927-7C870022EA03");
        public static ComponentKey JobHandlerComponentKey = new ComponentKey("15C182D3-7F25-40AE-AF4E-36DAAD1DA4A4");
        public static ComponentKey SystemManagerComponentKey = new ComponentKey("B499359B-D1A1-4F3A-A41E-6700559656C4");
        public static ComponentKey PrintSpoolerComponentKey = new ComponentKey("90AF7DE7-6DB1-45AF-A46F-C66605612E61");
        public static ComponentKey NetworkConfigManagerComponentKey = new ComponentKey("7B72F275-4D29-42A2-97F2-CBC2FCDD633E");
        public static ComponentKey UpgraderComponentKey = new ComponentKey("3E37CE0F-1D34-4F4A-A819-128998F5D8EC");
        /// <summary>
        /// This component appears under more groups than most of the others here. Among them are
        /// PrinterErrorGroupKey, UserErrorGroupKey, SubstratePrinterPropertiesGroupKey,
        /// ProductInfoGroupKey, GeneralGroupKey, DisplayPreferencesGroupKey,
        /// PrintingPreferencesGroupKey and PrinterAccessoryOperationsGroupKey, plus the shared
        /// loading-error key in ErrorGroupKey.
        /// </summary>
        public static ComponentKey PerMainAndAppsComponentKey = new ComponentKey("9829BC5B-6892-46DB-A8AA-A6FEAB588255");
        /// <summary>
        /// UpgradeOperationsComponentKey and UpgraderComponentKey are separate keys with different
        /// strings. Among the keys below, UpgraderComponentKey appears only in
        /// UpgraderPropertyLoadingErrorPropertyKey. UpgradeOperationsComponentKey is used by the
        /// upgrade process, header, in-progress and trigger keys.
        /// </summary>
        public static ComponentKey UpgradeOperationsComponentKey = new ComponentKey("C410D056-4CAD-475B-8634-33EFA57EF026");
        /// <summary>
        /// The only keys built on this component are the four Apps* displayed-error keys. They
        /// reuse identifiers from the PerMainAndApps displayed-error keys.
        /// </summary>
        public static ComponentKey EditorComponentKey = new ComponentKey("D3997F5A-EBEA-46EC-AE7C-026E45702086");

        /// <summary>
        /// Group keys follow the same pattern as the component keys above: they are not readonly,
        /// and each is built from a string passed as written. Most of the strings are GUID-shaped.
        /// JobGroupKey, the four substrate area keys and InkjetPrintheadMemoryGroupKey use readable
        /// text instead. Changing the spelling, case or spacing of any of these strings changes the
        /// group every PropertyKey built on that field receives.
        /// </summary>
        public static GroupKey AnalyticsGroupKey = new GroupKey("D1D094E9-AF88-4586-9438-888FF24168BB");
        /// <summary>
        /// The repeated word in this field name is part of the name as declared. The only key built
        /// on this group is PrintSpoolerJobPropertyKey.
        /// </summary>
        public static GroupKey AllJobsGroupGroupKey = new GroupKey("D3BDA7E5-BDC4-46E4-85F9-286A2602048D");
        public static GroupKey ErrorGroupKey = new GroupKey("2EBF9DEF-D51C-47FE-935E-5EDCC530B867");
        public static GroupKey BatteryGroupKey = new GroupKey("FDA4C5D4-8C46-45E5-80E4-48504451C7B5");
        /// <summary>
        /// Plain-text group. The same text "Job" is also the identifier string of
        /// PrintSpoolerJobPropertyKey, which sits under AllJobsGroupGroupKey instead. All nine
        /// spooler job keys built on JobGroupKey use MatchMethodType.Identifier.
        /// </summary>
        public static GroupKey JobGroupKey = new GroupKey("Job");
        public static GroupKey ProductInfoGroupKey = new GroupKey("222D688A-1554-4C0E-B7A0-0BC377EF4071");
        public static GroupKey PrinterErrorGroupKey = new GroupKey("8731C104-D28B-4819-8D2E-548758FE7B75");
        /// <summary>
        /// Four area groups whose strings differ only in the trailing digit. Every
        /// FirmwareDriverArea* property key below is built on SubstrateArea0GroupKey.
        /// </summary>
        public static GroupKey SubstrateArea0GroupKey = new GroupKey("Substrate Area 0");
        public static GroupKey SubstrateArea1GroupKey = new GroupKey("Substrate Area 1");
        public static GroupKey SubstrateArea2GroupKey = new GroupKey("Substrate Area 2");
        public static GroupKey SubstrateArea3GroupKey = new GroupKey("Substrate Area 3");
        public static GroupKey RibbonPrinterPropertiesGroupKey = new GroupKey("CC359C57-F0F2-44E3-9940-3F1BFF1685BC");
        public static GroupKey SubstratePrinterPropertiesGroupKey = new GroupKey("41B87577-BD88-48CE-BF21-BF5A6BFC9FE3");
        public static GroupKey UserErrorGroupKey = new GroupKey("3423DD8F-23D7-44C7-A6DA-01ED76A7A544");
        public static GroupKey GeneralGroupKey = new GroupKey("99A61D40-20CE-41EA-A579-EB92C6ED94C6");
        /// <summary>
        /// Despite the Guid suffix in its name, this is a GroupKey like the others. It is built on
        /// by seven keys below: four under UpgradeOperationsComponentKey and three under
        /// FirmwareDriverComponentKey (FileUpdatePrinter, SetYbPllPackageFileName and
        /// TriggerYbPllPackageUpgrade).
        /// </summary>
        public static GroupKey UpgradeOperationsGroupGuid = new GroupKey("8599A70D-2F5F-4B70-90A5-1AB10BDEB1C9");
        public static GroupKey BluetoothGroupKey = new GroupKey("91A05C78-FBF2-4387-A3DF-2B2EA87D39C5");
        /// <summary>
        /// The only PropertyKey built on this group is WirelessFwVersionPropertyKey.
        /// </summary>
        public static GroupKey DynamicAdapterGroupKey = new GroupKey("00000000-0000-0000-0000-000000000000");

        /// <summary>
        /// Groups in this block are used by the ink, calibration, maintenance, accessory, energy,
        /// track and RFID keys further down. Those keys are mostly FirmwareDriver ones. The
        /// exceptions include PrintOnDemandTogglePropertyKey, ChangePrinterLanguagePropertyKey and
        /// the accessory-mode keys under PerMainAndApps, AddPageToPrintPropertyKey under
        /// PrintSpooler, and the print-port flow-control and post-print-operation keys under
        /// JobHandler.
        /// </summary>
        public static GroupKey InkPrinterPropertiesGroupKey = new GroupKey("FDB79E60-B2D3-4F70-8D3C-9016E3ECCB17");
        public static GroupKey CalibrationRoutineGroupKey = new GroupKey("1EA58905-4E59-4441-A91B-36D4C7042365");
        public static GroupKey CalibrationGroupKey = new GroupKey("89BDA5E0-E695-4DCA-8D66-A5EDD0E8307A");
        public static GroupKey PrintheadControlSubSystemGroupKey = new GroupKey("91C232D8-32C2-4ED8-8CDF-94DDEB911750");
        public static GroupKey PrintingPreferencesGroupKey = new GroupKey("B29B76CD-9926-4475-8767-3FB151CF1AC9");
        public static GroupKey PrintOperationsGroupKey = new GroupKey("6883533A-B81A-40AD-8F1A-722A99A3AB41");
        /// <summary>
        /// Plain-text group in a block otherwise made of GUID-shaped strings. The two printhead
        /// serial number keys built on it both use MatchMethodType.Identifier.
        /// </summary>
        public static GroupKey InkjetPrintheadMemoryGroupKey = new GroupKey("Inkjet Printhead Memory");
        public static GroupKey PrintMaintenanceGroupKey = new GroupKey("598FA82A-15F1-423D-B5A2-8B40DBD95BEA");
        public static GroupKey AccessoryPropertiesGroupKey = new GroupKey("AE766260-8427-4D56-B979-E1D9D5524B3E");
        public static GroupKey MaximumPropertiesGroupKey = new GroupKey("F53DF7FD-C8AC-46FA-8493-182525517909");
        public static GroupKey PrintEnergyGroupKey = new GroupKey("6E6CC322-35C8-446F-A612-B9AE0850F9E9");
        public static GroupKey PrinterAccessoryOperationsGroupKey = new GroupKey("BDA66A54-D103-4F78-A8BD-8F5EEBAAD69F");
        public static GroupKey TrackOperationGroupKey = new GroupKey("25E16A25-8F77-4F52-9242-2B4B81561EF5");
        public static GroupKey RfidEncoderOperationsGroupKey = new GroupKey("BA0CA03B-1567-428E-BB32-3ADA628409A9");
        public static GroupKey DisplayPreferencesGroupKey = new GroupKey("42A35D75-EA59-4012-8996-8813760C353A");
        
        /// <summary>
        /// Each PropertyKey takes its arguments in the order component, group, identifier string,
        /// match type. These fields reference the component and group fields above while the class
        /// is being initialized. If this line were moved above the AllJobsGroupGroupKey
        /// declaration, that field would still hold null when read here, and the key would be
        /// constructed with a null group. This is the only key in the class that uses
        /// MatchMethodType.Group.
        /// </summary>
        public static readonly PropertyKey PrintSpoolerJobPropertyKey = new PropertyKey(PrintSpoolerComponentKey, AllJobsGroupGroupKey, "Job", MatchMethodType.Group);
        /// <summary>
        /// The two battery keys share component and group and differ only in their identifier
        /// string. Both use MatchMethodType.Standard.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverBatteryACConnectedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, BatteryGroupKey, "ECDD0A3C-DFCB-4F47-A2EA-235C5803657C", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverBatteryChargePercentagePropertyKey = new PropertyKey(FirmwareDriverComponentKey, BatteryGroupKey, "62160CE4-7FED-4F3B-BE27-9D773CFB84DC", MatchMethodType.Standard);
        /// <summary>
        /// Thirteen FirmwareDriver keys in ErrorGroupKey run from here through the printhead
        /// undertemperature key. Because they share component and group, the identifier string is
        /// the only argument that tells them apart. Giving a new key in this run an identifier
        /// already used here would make it identical in all four arguments to an existing one.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverCutterErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "79D1573E-0B53-4C5B-9DC2-C9105D9C7FF5", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverDoorOpenErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "4CD7D6EA-691E-46E9-95F5-65896B8969EC", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverErrorFindingLeadingEdgePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "D5515D06-35F3-4D47-A2D0-9906876671D3", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverErrorReadingBFilePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "D534D7E0-F368-4088-A4E1-507CB02F1879", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverErrorReadingYFilePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "9CBBA524-F7C8-49DD-8A65-31A3E64E31F9", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverFatalErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "DBE00F2B-5F2F-45DA-AD5B-893224BD922C", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverHeadOrDoorOpenErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "C6C6E010-8134-4165-8549-E9808D1CB471", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverLowPowerErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "7325A0B4-6969-4C4B-9DFB-66E306D8E537", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverMediaCombinationIsInvalidSubstrateAndRibbonPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "64D690D0-57CD-4F4A-90FC-E3F32C0AEF41", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverPrintJobErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "6A60EE4C-4DA4-476D-BDE9-1D337736B4F0", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverPrintheadOpenErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "33A0B25B-1660-4F29-9AF3-40B70CE291B2", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverPrintheadOvertempErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "583003D8-FD30-4A86-9CBB-D06C985CFB14", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverPrintheadUndertempErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "CB6F9248-2A4A-4006-B317-BC17265ADC1A", MatchMethodType.Standard);
        /// <summary>
        /// The eight PropertyLoadingError keys use one identifier string and ErrorGroupKey, and
        /// they differ only in component. For example,
        /// PropertyServerPropertyLoadingErrorPropertyKey and
        /// JobHandlerPropertyLoadingErrorPropertyKey are told apart solely by
        /// PropertyServerComponentKey versus JobHandlerComponentKey. The component argument must
        /// therefore stay distinct when another loading-error key is added.
        /// </summary>
        public static readonly PropertyKey PropertyServerPropertyLoadingErrorPropertyKey = new PropertyKey(PropertyServerComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey JobHandlerPropertyLoadingErrorPropertyKey = new PropertyKey(JobHandlerComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        /// <summary>
        /// This key sits among the loading-error keys but has its own identifier and belongs to
        /// PrintOperationsGroupKey rather than ErrorGroupKey. Its component,
        /// JobHandlerComponentKey, is also used by UserPostPrintOperationPropertyKey.
        /// </summary>
        public static readonly PropertyKey JobHandlerPrintPortFlowControlPropertyKey = new PropertyKey(JobHandlerComponentKey, PrintOperationsGroupKey, "F5C7D8AF-98A2-4926-A334-6D1A71376A45", MatchMethodType.Standard);
        public static readonly PropertyKey UpgraderPropertyLoadingErrorPropertyKey = new PropertyKey(UpgraderComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey NetworkConfigManagerPropertyLoadingErrorPropertyKey = new PropertyKey(NetworkConfigManagerComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey PrintSpoolerPropertyLoadingErrorPropertyKey = new PropertyKey(PrintSpoolerComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsPropertyLoadingErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey SystemManagerPropertyLoadingErrorPropertyKey = new PropertyKey(SystemManagerComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverPropertyLoadingErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "A32AFFED-7C37-47FE-80DB-B21875E226BD", MatchMethodType.Standard);
        /// <summary>
        /// The ribbon validation keys for CRC value, secret code, Syranex ID, checksum and invalid
        /// state are mirrored by substrate keys with the same five suffixes further down. Each of
        /// the ten keys has its own identifier string, so a ribbon key and its substrate twin are
        /// different keys.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverRibbonHasInvalidCRCValuePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "96AAB5EC-6D7B-4D4D-81AA-992023FD1AEE", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonHasInvalidSecretCodePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "ADD9787B-721E-47BB-8240-52CB4CCFCF57", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonInvalidSyranexIDPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "6B8EC1E3-2797-43C4-B1B5-8FD0DFF7FDAF", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonInvalidChecksumPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "7975F0CF-B519-4156-BB65-315529C9A1F8", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonIsInvalidPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "FB01FE2F-A52D-4A67-A8D5-B4D122CD4B43", MatchMethodType.Standard);
        /// <summary>
        /// The ribbon remaining-out and stall keys likewise have substrate counterparts below
        /// (SubstrateRemainingOut and SubstrateStallError), again with distinct identifiers.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverRibbonRemainingOutPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "F4F13532-E5EE-4D22-8F2E-6CDCD00CF9C1", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonStallErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "4FAA3405-3991-4F8D-9111-7072F19692C2", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSmartCellReadErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "35BDFB93-6E8D-45CA-9DDE-FA24234883E7", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSmartCellWriteErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "05B5C935-D4EA-4FEA-9BA9-7D515C06E30B", MatchMethodType.Standard);
        /// <summary>
        /// These are the substrate twins of the ribbon validation keys above. The component and
        /// group are the same, and the identifier strings are different.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateHasInvalidCRCValuePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "BDC7FCDC-D188-4C58-9E0C-54168EF65A1D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateHasInvalidSecretCodePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "D09E1A59-9D43-46D8-9A89-0F32637102B1", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateInvalidSyranexIDPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "16917DA3-DEC2-45C4-A0B9-3C0CA64F0750", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateInvalidChecksumPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "F4173400-BF6C-4BE3-B25F-700936D4E53A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsInvalidPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "3033B200-8D64-4D46-A50E-12E93BA03F42", MatchMethodType.Standard);
        /// <summary>
        /// This key and the substrate out, remaining-out and stall keys that follow stay in
        /// ErrorGroupKey under FirmwareDriverComponentKey, like the rest of this run.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateMediaEnergyNotFoundUsingDefaultPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "93896BBF-32D9-48BA-8324-888E977F4862", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateOutErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "23875C75-355B-4721-8A20-B07082314A67", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateRemainingOutPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "3086C985-F2CC-4310-A81D-9955CE8BF229", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateStallErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "781C3720-7250-405B-BFB0-8D2BF64F86F9", MatchMethodType.Standard);
        /// <summary>
        /// This is the last of the FirmwareDriver error keys in this run.
        /// AutoAlignProcessErrorPropertyKey, declared much further down, also belongs to
        /// ErrorGroupKey under FirmwareDriverComponentKey.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverTLSFileReadErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "C1075FD2-F24E-45E7-A23E-B39B94DBFAEE", MatchMethodType.Standard);
        /// <summary>
        /// All nine keys from here through PrintSpoolerPrintJobPagesPropertyKey use
        /// PrintSpoolerComponentKey, JobGroupKey and MatchMethodType.Identifier. This sets them
        /// apart from the single Group-matched PrintSpoolerJobPropertyKey under
        /// AllJobsGroupGroupKey.
        /// </summary>
        public static readonly PropertyKey PrintSpoolerExternalJobStatusPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "B32A3258-62D1-4E43-8D73-3B352B61B6C8", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerPrintJobQueuePositionPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "AD6A7D92-63CF-46BE-A521-62B7D5F63058", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerJobCreatorPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "CC969A1D-1E79-416A-8644-8EFFC63F87A3", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerJobExternalIdPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "09ADF412-B765-4E71-A202-E93762F4442F", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerJobIdPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "2F46CD7D-FA0F-40C9-87FE-6128F9DD2BD5", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerJobNamePropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "BD3B1263-94AB-47E6-82AB-3146D000EBE6", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerJobTimePropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "2FDFC795-7E7B-4BFE-801C-F4B65F976DD3", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerNumberOfPagesPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "9420F174-13FC-4788-89FC-D270F6AC4B9D", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintSpoolerPrintJobPagesPropertyKey = new PropertyKey(PrintSpoolerComponentKey, JobGroupKey, "6473C7A7-00F2-403B-959E-726DBD954540", MatchMethodType.Identifier);
        /// <summary>
        /// Twenty-two keys from here through PerMainAndAppsYBFileReadingUserErrorPropertyKey use
        /// PerMainAndAppsComponentKey with PrinterErrorGroupKey and MatchMethodType.Standard.
        /// Inside this run only the identifier string distinguishes one key from another.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsBluetoothPairingUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "77BBC70A-32AB-4E80-8FBE-0F7A5B8D008D", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsFullDiskUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "AE2BEFA1-08A8-4E38-8073-DDCCB6F0A6A7", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsLockingLeverOpenUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "96057D35-E04B-43D3-9870-1A2007D5777C", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsLowPowerNoPrintUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "57C82657-DB0C-4E9D-883B-120764B8BC44", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsLowPowerShutdownUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "151C6A57-4377-4BFC-AF39-995ABE4654E2", MatchMethodType.Standard);
        /// <summary>
        /// The memory keys for media/ribbon mismatch, remaining-at-zero and validation failure form
        /// parallel media and ribbon pairs. Each pair member has its own identifier.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsMemoryMediaAndRibbonMismatchPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "418ECBFB-4DA0-490D-9520-D89F84108B47", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsMemoryMediaRemainingAtZeroPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "0B32DFC5-EA6F-49F2-AEFA-D0498AB37BEB", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsMemoryMediaValidationFailedPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "F694F20A-796C-4EF4-B5A4-A0673C131D5C", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsMemoryRibbonRemainingAtZeroPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "EEA84D76-8199-41C0-930F-231753C87BB2", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsMemoryRibbonValidationFailedPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "9BE38E14-09DD-4449-B53C-8034EFF34B8A", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsNetworkConfigErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "7B23E78A-53A8-402D-A2FC-44FA7DDFEE37", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsPrintheadMaintenanceReminderPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "BE400C66-E0E3-4406-B56E-165A401C2BD9", MatchMethodType.Standard);
        /// <summary>
        /// The Sensor* keys continue the same component and group. Their names group them, but the
        /// code treats them no differently from the other keys in this run.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsSensorCutterCannotFindHomePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "9FB14D87-6D7E-482C-A5C6-2C82EB087F28", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorLeadingEdgeInitializationFailedPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "23677645-C253-4505-BBF6-ECA16C1688B7", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorLeadingEdgeJamPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "A4217B36-0308-40C9-996A-285EC0E4459B", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorMediaOutPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "D8004577-2FCF-4BDA-95D3-7388A87B3E95", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorRibbonOutPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "EB4EE738-0CA4-411E-9FFC-A4D6BB9945A6", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorThermistorOverTemperaturePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "87B28400-0A44-4DF6-8228-77F1019F2061", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSensorThermistorUnderTemperaturePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "FA48CF5E-F3D0-45C4-B952-05F5EC12283F", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsSwitchDoorOpenBeforePrintingPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "9D8FDB74-B1CA-44B6-A686-9462E3D325CC", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsWirelessNetworkConfigUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "A8091F42-2901-4D7F-A388-C57789844197", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsYBFileReadingUserErrorPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterErrorGroupKey, "7AA918C8-9528-4C1F-AD0B-F85C2A789FF6", MatchMethodType.Standard);
        /// <summary>
        /// Eleven FirmwareDriver keys built on RibbonPrinterPropertiesGroupKey, all matched with
        /// MatchMethodType.Standard. Remaining stock appears here as mils and percent, matching the
        /// substrate keys of the same names further down.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverRibbonAvailableInchesPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "EDA248E8-17DC-4340-88C3-DBA33AA682C8", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonColorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "44AB42C3-3804-4D41-805A-F7D59E3C9982", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonInterPanelLengthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "A4CF05B8-EF0A-47A6-A657-13357AE38368", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonNumberOfColorsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "49938F6B-4608-48B7-B52E-988BF413F246", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonPanelLengthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "648E89A3-D63E-42D4-92C2-A8E69F92EC57", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonPartNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "349FA937-C9C0-4605-A382-B5FEE4A56C0D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonRemainingMilsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "4769F73D-2362-4351-A163-BFA12DB61FAA", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonRemainingPercentPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "5DA4C82D-C498-4DB2-A87A-D65499E225A0", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonTypePropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "DB18FAF8-65B9-4371-A3FA-4F46C248ECEB", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonWidthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "109CB11B-6C99-4FB2-BFD2-78871FAFB934", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverRibbonYNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RibbonPrinterPropertiesGroupKey, "3CA46968-3332-4DA5-AAFA-4069F9B72BF6", MatchMethodType.Standard);
        /// <summary>
        /// Substrate properties start here. FirmwareDriverFileRevisionYPropertyKey below is built
        /// from exactly the same component, group and identifier string as
        /// LabelLibraryVersionPropertyKey declared later. Changing the identifier of one without
        /// the other would make them differ.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverFileRevisionBPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "943F9834-0DAF-4C44-ABEA-D8ED2C775254", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverFileRevisionYPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "B20821F0-23E6-4B5E-ACE7-95B2DD33B0C4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverFileUpdateNewYBDataPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "CCEAAFBD-9C8F-4A75-89F7-2DF2BA68C0E1", MatchMethodType.Standard);
        /// <summary>
        /// Unlike its neighbours, this key is in UpgradeOperationsGroupGuid rather than
        /// SubstratePrinterPropertiesGroupKey. Its identifier string matches
        /// TriggerFirmwareUpgradePropertyKey's. The two keys differ only in component:
        /// FirmwareDriverComponentKey here, UpgradeOperationsComponentKey there.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverFileUpdatePrinterPropertyKey = new PropertyKey(FirmwareDriverComponentKey, UpgradeOperationsGroupGuid, "32EB2C67-9EA1-4688-9226-15CD88FCA9B8", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverLeadingWhiteSpaceMilsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "EB09C08D-13D7-42D3-9C32-7D12A2B22142", MatchMethodType.Standard);
        /// <summary>
        /// This key is one of two in SubstratePrinterPropertiesGroupKey that use
        /// PerMainAndAppsComponentKey. The other is
        /// PerMainAndAppsSubstrateSecondaryRibbonPropertyKey; the rest of the group uses
        /// FirmwareDriverComponentKey.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsMediaExistsPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, SubstratePrinterPropertiesGroupKey, "E200DAF3-1703-480F-828E-5123DC86776F", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverMediaMismatchPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "FE3AF96A-ADC3-4832-AA5C-C4510AFCBD87", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverNumberOfAreasPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "2270433C-3F11-4328-83AB-D7B439E0125C", MatchMethodType.Standard);
        /// <summary>
        /// This field name has no PropertyKey suffix, and it is the only key built on
        /// AnalyticsGroupKey. It still uses FirmwareDriverComponentKey and MatchMethodType.Standard
        /// like the substrate keys around it.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateROMIdentifier = new PropertyKey(FirmwareDriverComponentKey, AnalyticsGroupKey, "9632B771-F51B-48BC-9B77-CC49203EC385", MatchMethodType.Standard);
        /// <summary>
        /// The long field name is kept as declared. Its arguments follow the same pattern as the
        /// other substrate keys.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateAvailableInTheSubstrateRemainingPropertySUnitsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "075F962C-E253-433A-85DC-1CF74E712E6D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateAvailableInchesPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "66F24997-5BCA-4301-BA5A-B20B8B7104A4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateAvailableRawNumMilsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "DA5C0612-58AF-4D6F-8561-2DEB448805C4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateBNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "F5B177FB-D732-4B12-A2A2-C44FB25D70F7", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateCutPositionPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "CEF71C9B-B16B-4EF5-94AF-D0FA10D410FF", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateCutSpeedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "397D6509-65E9-4FDD-9276-3B1719B1EDBB", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateDieNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "BB145FDF-EA52-4D44-A1C6-F526C883E366", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateFormatPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "5C1087F6-B685-45FD-A75A-3FB1D3DB2CC9", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateHeightPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "0A610815-EE87-45D1-8CC8-1C719C558332", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateHorizontalGapPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "E37D3767-2D08-43AC-B74E-58ADB7EC6E59", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateHorizontalJustifyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "FF76F2BD-7C7A-406E-9E41-7D85A90D4DB4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsCenterNotchedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "E581451B-57FC-436C-9C28-61850CB026D8", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsContinuousPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "1AB35077-D002-403D-899B-C59CFF7D111E", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsCustomPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "3AFAE21B-3C42-4E3D-920C-3EE6DC6CACA3", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsDefaultWireModePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "C572927D-A63E-4A47-BD1E-07F99B848508", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsDiecutPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "1BC6EE50-5F32-4CAA-8D32-D70167E0792D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsEdgeNotchedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "29320F92-4FEF-4269-834F-0B4A2C996F7A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsGapSensedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "8C4BC54C-FB49-4B44-9CA9-4B77929EC8BD", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsPreprintedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "3D4394AA-91FB-4F5B-819B-B56005AD283D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateIsTearoffPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "F9518A79-64DB-470E-A92A-A288FA2BFEC4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateLabelColorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "64D5F9B9-B239-458D-B8B7-20E2979E3E18", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateLabelLinerLeftOffsetPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "86E9EBA1-DF9A-4BC3-9957-E3D6777D6C76", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateLabelRibbonPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "BD6B3CFC-32D3-4420-8F06-BBE114DB13A5", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateLinerWidthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "E2A9DCBF-13A2-4F56-91A1-5A609E7672F1", MatchMethodType.Standard);
        /// <summary>
        /// The three media-energy keys (0To100, FromBToFile and FromTlsToFile) share component and
        /// group and differ only in identifier. The separate MediaEnergyNotFoundUsingDefault key
        /// lives in ErrorGroupKey.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateMediaEnergy0To100PropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "30CDCE6F-F153-47E5-832E-5A68A509564A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateMediaEnergyFromBToFilePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "4BFED87D-63D3-4059-9847-5637FEE4BA7F", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateMediaEnergyFromTlsToFilePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "E7338A26-D4F6-4A51-A1B9-5F986E962930", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateNotchHeightPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "37355C85-8D39-4BF1-BBEF-A51399FA1462", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateNotchToLabelDistancePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "9874B444-5196-4E94-8B3D-CCF2A5030F80", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateNotchToNotchPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "4B8ECC38-87AC-454E-9257-42C5159F43C2", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateParameterBitFieldPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "11F488D1-3366-4915-BBC8-95EC4C23964E", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstratePartNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "1F59F145-04F2-4199-ABC9-4FA9BDEC89EB", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstratePartsAcrossPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "677EDED8-529E-4BAF-A801-4812E5798E87", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstratePrintableHeightPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "FCD0EDDD-3D48-427D-B27C-0D2D7BBC8AC2", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstratePrintableWidthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "921C0E3E-45F4-466E-B748-CA1509E75C9D", MatchMethodType.Standard);
        /// <summary>
        /// Remaining substrate stock is exposed as mils, percent and raw mils through three
        /// separate keys. The available amount has its own inches, raw-mils and SUnits keys above.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSubstrateRemainingMilsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "47A1EBED-A810-428D-826C-0462C3E16C79", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateRemainingPercentPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "946A015D-6FE0-42B8-A194-79994463B4D3", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateRemainingRawNumMilsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "84617BA1-CF55-4291-A2E5-08E74E8205D4", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateRotationPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "9EE85952-7B89-439C-AED1-93732A9BEEDA", MatchMethodType.Standard);
        /// <summary>
        /// The identifier here is longer than a single GUID. It begins with the same text as
        /// FirmwareDriverComponentKey's string and continues with a second GUID-shaped segment, all
        /// passed as one string. The component argument is PerMainAndAppsComponentKey, not
        /// FirmwareDriverComponentKey.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsSubstrateSecondaryRibbonPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, SubstratePrinterPropertiesGroupKey, "B80EB2EA-4F49-423A-875C-8ACB1ACB9734-9840C196-7567-4EFA-8DDB-9B2744CFB286", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateTempProfile1PropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "C2D7B5E1-3510-4CF3-BE7B-FAB8033BF87A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateTempProfile2PropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "0C4F0D08-6614-4D42-B7FB-A4C20F807F1D", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateTemplatePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "CD9E8EDD-0086-47E8-B97F-20906993527A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateVersionPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "A2A3B302-F1BE-45A0-9047-2EF197E587A2", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateVerticalGapPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "0C1E32F1-22F7-4286-92B2-4F2F7D135003", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateVerticalJustifyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "F581B182-63DB-41D6-AB34-1769CE1D1FD0", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateWidthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "DA6D0191-4329-4E8C-9B68-456ACEB4F7DF", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateXOffsetPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "270101D0-75B2-4AF8-AECC-FBF7B6ACDCD6", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateYNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "778B241E-BEA5-4600-8871-D5EAF833B775", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverSubstrateYOffsetPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "6E6246A0-EAFD-4FA9-8359-03C4272D405B", MatchMethodType.Standard);
        /// <summary>
        /// The PerMainAndApps displayed-error body, remedy, severity and title keys share their
        /// identifier strings with the four Apps* keys under EditorComponentKey below. The
        /// component is what separates each pair.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsDisplayedErrorBodyPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "1465C679-31E4-4FE0-8AAE-739B226735EF", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsDisplayedErrorRemedyPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "CDA4804D-E2DB-4645-AB48-36C18F18E3DE", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsDisplayedErrorSeverityPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "78C70C95-068B-4EBA-AC29-9B72246F7D87", MatchMethodType.Standard);
        /// <summary>
        /// The short-title and firmware-errors-settled keys have no EditorComponentKey counterpart
        /// in this class.
        /// </summary>
        public static readonly PropertyKey PerMainAndAppsDisplayedErrorShortTitlePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "ABF1EA80-0162-49F7-ADDA-47763F2BB392", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsDisplayedErrorTitlePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "ACDA858D-A78B-4E3E-B185-ED7D4E8C2D1C", MatchMethodType.Standard);
        public static readonly PropertyKey PerMainAndAppsFirmwareErrorsSettledPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, UserErrorGroupKey, "E92932BE-6825-47FB-A128-C5912AFB097A", MatchMethodType.Standard);
        /// <summary>
        /// Two FirmwareDriver keys sit in UserErrorGroupKey. FirmwareDriverSmartCellReadPropertyKey
        /// is a different key from FirmwareDriverSmartCellReadErrorPropertyKey in ErrorGroupKey;
        /// the two have different groups and identifiers.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverSmartCellReadPropertyKey = new PropertyKey(FirmwareDriverComponentKey, UserErrorGroupKey, "318C1481-DA92-41E4-91CE-FE899C87962A", MatchMethodType.Standard);
        public static readonly PropertyKey FirmwareDriverReportedUserErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, UserErrorGroupKey, "09FCEB4D-B98E-4F3E-B8F7-0D6B087CDA1A", MatchMethodType.Standard);
        /// <summary>
        /// These four Editor-component keys reuse the identifiers of the matching PerMainAndApps
        /// displayed-error keys above. A change to one identifier string must be made in both
        /// places if the pair is to stay aligned.
        /// </summary>
        public static readonly PropertyKey AppsDisplayedErrorBodyPropertyKey = new PropertyKey(EditorComponentKey, UserErrorGroupKey, "1465C679-31E4-4FE0-8AAE-739B226735EF", MatchMethodType.Standard);
        public static readonly PropertyKey AppsDisplayedErrorRemedyPropertyKey = new PropertyKey(EditorComponentKey, UserErrorGroupKey, "CDA4804D-E2DB-4645-AB48-36C18F18E3DE", MatchMethodType.Standard);
        public static readonly PropertyKey AppsDisplayedErrorSeverityPropertyKey = new PropertyKey(EditorComponentKey, UserErrorGroupKey, "78C70C95-068B-4EBA-AC29-9B72246F7D87", MatchMethodType.Standard);
        public static readonly PropertyKey AppsDisplayedErrorTitlePropertyKey = new PropertyKey(EditorComponentKey, UserErrorGroupKey, "ACDA858D-A78B-4E3E-B185-ED7D4E8C2D1C", MatchMethodType.Standard);
        /// <summary>
        /// Seven area keys, all in SubstrateArea0GroupKey and all matched with
        /// MatchMethodType.Identifier. The area group fields for areas 1 to 3 are not used by any
        /// key in this class.
        /// </summary>
        public static readonly PropertyKey FirmwareDriverAreaHeightPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "165A7A98-82D0-44D3-84FA-FB272645E95B", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaHorizontalOffsetPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "EA0869B1-04FD-4B2C-9045-E9A8A0E330AC", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaIsPrintablePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "C08750A3-80E7-4961-833D-580ED41581DD", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaRotationPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "E7CBB620-9556-4979-AEF0-76DAB1FBAC8E", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaShapePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "397C7C34-8B09-4B78-8F0F-2849BD059C99", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaVerticalOffsetPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "E0741817-145E-4CF6-9CAA-FDFAB711CEA1", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareDriverAreaWidthPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstrateArea0GroupKey, "63F071EC-F39C-45B3-AE59-4A1400B7C956", MatchMethodType.Identifier);
        /// <summary>
        /// Within ProductInfoGroupKey, PrintEngineVersionPropertyKey uses
        /// PerMainAndAppsComponentKey and MatchMethodType.Identifier. FirmwareVersionPropertyKey,
        /// SerialNumberPropertyKey and ProductNamePropertyKey use FirmwareDriverComponentKey and
        /// MatchMethodType.Standard.
        /// </summary>
        public static readonly PropertyKey PrintEngineVersionPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, ProductInfoGroupKey, "DEA07F4C-9B55-427E-B2CB-36CEF27957FB", MatchMethodType.Identifier);
        /// <summary>
        /// The supported-fonts key is in GeneralGroupKey, not ProductInfoGroupKey. Like
        /// PrintEngineVersionPropertyKey, it uses PerMainAndAppsComponentKey and
        /// MatchMethodType.Identifier.
        /// </summary>
        public static readonly PropertyKey PrintEngineSupportedFontsPropertyKey = new PropertyKey(PerMainAndAppsComponentKey, GeneralGroupKey, "59483725-DEDB-4276-B715-4F0C6BF89FBC", MatchMethodType.Identifier);
        public static readonly PropertyKey FirmwareVersionPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ProductInfoGroupKey, "ACEB1224-1DAF-42A2-BBAA-4678D5D3C8DA", MatchMethodType.Standard);
        /// <summary>
        /// Built from the same component, group and identifier as
        /// FirmwareDriverFileRevisionYPropertyKey. The S3700-suffixed field below differs from it
        /// only in its identifier string.
        /// </summary>
        public static readonly PropertyKey LabelLibraryVersionPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "B20821F0-23E6-4B5E-ACE7-95B2DD33B0C4", MatchMethodType.Standard);
        public static readonly PropertyKey LabelLibraryVersionPropertyKeyS3700 = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "C2AFA71A-1D52-4AF7-8809-B19A1F239D6A", MatchMethodType.Standard);
        public static readonly PropertyKey SerialNumberPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ProductInfoGroupKey, "AE2955D7-1AE3-4520-BB1C-1DC0C2B5A58B", MatchMethodType.Standard);
        /// <summary>
        /// Bluetooth address under FirmwareDriverComponentKey; this is the only key built on
        /// BluetoothGroupKey.
        /// </summary>
        public static readonly PropertyKey BluetoothMacAddressPropertyKey = new PropertyKey(FirmwareDriverComponentKey, BluetoothGroupKey, "3A4813FC-5893-488A-BF33-9F5878953852", MatchMethodType.Standard);
        /// <summary>
        /// This key and NetworkConfigManagerPropertyLoadingErrorPropertyKey are the only keys built
        /// on NetworkConfigManagerComponentKey. This is the one that uses
        /// MatchMethodType.Identifier.
        /// </summary>
        public static readonly PropertyKey WirelessFwVersionPropertyKey = new PropertyKey(NetworkConfigManagerComponentKey, DynamicAdapterGroupKey, "81E1AA05-FC64-40D4-8936-C54354258CC1", MatchMethodType.Identifier);
        /// <summary>
        /// The current print quality mode and the list of available modes share component and group
        /// and differ only in identifier. PrintOnDemandTogglePropertyKey is also in
        /// PrintingPreferencesGroupKey, but under PerMainAndAppsComponentKey.
        /// </summary>
        public static readonly PropertyKey PrintQualityModePropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintingPreferencesGroupKey, "6886692C-BE30-4EB3-B1DC-93B4190039FC", MatchMethodType.Standard);
        public static readonly PropertyKey AvailablePrintQualityModesPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintingPreferencesGroupKey, "2D649836-24E9-4276-819B-85AADD89A9ED", MatchMethodType.Standard);
        /// <summary>
        /// Several FirmwareDriver keys below share PrintOperationsGroupKey with this one: pause,
        /// current page, resume from page, resume, cancel, and the previous job timestamp and
        /// duration keys. Their identifiers alone distinguish them.
        /// </summary>
        public static readonly PropertyKey JobPrintingCompletePropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "B2E8A7FA-4DFA-4EFF-A293-E19AC7235340", MatchMethodType.Standard);
        /// <summary>
        /// Ink keys come in Mono and Cmy pairs. Part number, remaining percent and printhead serial
        /// number each have one key for Mono and one for Cmy, each with its own identifier.
        /// </summary>
        public static readonly PropertyKey InkPartNumberMonoPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "BD27D02E-2C52-4535-8B3E-C37E8593DD89", MatchMethodType.Standard);
        public static readonly PropertyKey InkPartNumberCmyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "6BA82C20-9A67-41D8-BE0A-86C7151FED95", MatchMethodType.Standard);
        /// <summary>
        /// The two printhead serial number keys are in InkjetPrintheadMemoryGroupKey and use
        /// MatchMethodType.Identifier. The ink part-number and remaining-percent keys use
        /// InkPrinterPropertiesGroupKey with MatchMethodType.Standard.
        /// </summary>
        public static readonly PropertyKey PrintheadSerialNumberMonoPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkjetPrintheadMemoryGroupKey, "CE538AE8-3110-419E-9592-7B32BF2DEE5C", MatchMethodType.Identifier);
        public static readonly PropertyKey PrintheadSerialNumberCmyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkjetPrintheadMemoryGroupKey, "7C9CC426-B16A-403C-95C0-E4D0635DF116", MatchMethodType.Identifier);
        public static readonly PropertyKey ProductNamePropertyKey = new PropertyKey(FirmwareDriverComponentKey, ProductInfoGroupKey, "F2EF2A72-D816-4D36-8F0D-905C3528A5D6", MatchMethodType.Standard);
        /// <summary>
        /// This is the only key built on DisplayPreferencesGroupKey, and its component is
        /// PerMainAndAppsComponentKey.
        /// </summary>
        public static readonly PropertyKey ChangePrinterLanguagePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, DisplayPreferencesGroupKey, "3F851DF0-240F-4B2A-B93B-33B36DD5AE1E", MatchMethodType.Standard);
        /// <summary>
        /// Pause, resume and cancel are separate keys under one component and group, and
        /// ResumePrintingFromPagePropertyKey is distinct from ResumePrintingPropertyKey. Code that
        /// uses the wrong field reaches a different identifier.
        /// </summary>
        public static readonly PropertyKey PausePrintingPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "18B56BBC-DF34-4C29-9D3A-24CE04C757CE", MatchMethodType.Standard);
        public static readonly PropertyKey CurrentPrintingPagePropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "69C345C2-D02A-4517-80EE-359CBFBF13D5", MatchMethodType.Standard);
        public static readonly PropertyKey ResumePrintingFromPagePropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "9EBFD916-7023-4886-9CCB-B23FBF341A8B", MatchMethodType.Standard);
        public static readonly PropertyKey ResumePrintingPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "3EC154E9-9FE5-4D6F-9576-36F1458DD835", MatchMethodType.Standard);
        public static readonly PropertyKey CancelPrintingPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "384575EE-548C-4BD7-9F3C-32100870E609", MatchMethodType.Standard);
        public static readonly PropertyKey PrintOnDemandTogglePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrintingPreferencesGroupKey, "1F884ECB-5158-4E86-9614-9F8A307A65E2", MatchMethodType.Standard);
        /// <summary>
        /// AddPageToPrintPropertyKey shares PrintOperationsGroupKey with the FirmwareDriver
        /// print-control keys, but its component is PrintSpoolerComponentKey.
        /// </summary>
        public static readonly PropertyKey AddPageToPrintPropertyKey = new PropertyKey(PrintSpoolerComponentKey, PrintOperationsGroupKey, "A5C39018-B463-4D15-A195-0B86727733DF", MatchMethodType.Standard);
        /// <summary>
        /// The four colour previous-job keys are in InkPrinterPropertiesGroupKey.
        /// SubstratePreviousJobPropertyKey, which follows them, is in
        /// SubstratePrinterPropertiesGroupKey, so the five previous-job keys do not share one
        /// group.
        /// </summary>
        public static readonly PropertyKey CyanPreviousJobPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "9D159661-988C-4236-9B94-4C6BF9538E64", MatchMethodType.Standard);
        public static readonly PropertyKey MagentaPreviousJobPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "565EDB56-04E5-4C63-838D-DD0500A9D4DF", MatchMethodType.Standard);
        public static readonly PropertyKey YellowPreviousJobPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "9CDAC2BF-0BD3-449D-9458-C70465B0335E", MatchMethodType.Standard);
        public static readonly PropertyKey MonoPreviousJobPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "B345CB7B-7978-4BEB-957B-7CDAC4399023", MatchMethodType.Standard);
        public static readonly PropertyKey SubstratePreviousJobPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "1F5456F4-DEE9-49BB-829E-5FFBC2A267EB", MatchMethodType.Standard);
        /// <summary>
        /// UsagePropertiesUpdatedPropertyKey is in GeneralGroupKey. The previous-job start
        /// timestamp and duration keys after it are in PrintOperationsGroupKey.
        /// </summary>
        public static readonly PropertyKey UsagePropertiesUpdatedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, GeneralGroupKey, "421F0CFC-AEDE-4722-9303-E018FE717BFB", MatchMethodType.Standard);
        public static readonly PropertyKey PreviousJobStartTimestampPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "44942FD7-2889-4CFC-AF69-359C2ED8D077", MatchMethodType.Standard);
        public static readonly PropertyKey PreviousJobDurationPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintOperationsGroupKey, "A4F2C177-2ADF-45EC-AC9F-CC4D66E79212", MatchMethodType.Standard);
        /// <summary>
        /// The cleaning and alignment keys spread across five groups. Clean printhead is in
        /// PrintheadControlSubSystemGroupKey and auto-align completed in CalibrationGroupKey.
        /// Auto-align printheads is in CalibrationRoutineGroupKey, the auto-align process error in
        /// ErrorGroupKey, and clean successful and disable cleaning in PrintMaintenanceGroupKey.
        /// </summary>
        public static readonly PropertyKey CleanPrintheadPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintheadControlSubSystemGroupKey, "58C2DA88-F313-465E-9316-C37DA465C93F", MatchMethodType.Standard);
        public static readonly PropertyKey AutoAlignCompletedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, CalibrationGroupKey, "6B1225BF-6E2D-4219-A3FE-AD329D86FAE6", MatchMethodType.Standard);
        public static readonly PropertyKey AutoAlignPrintheadsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, CalibrationRoutineGroupKey, "7C14F7BE-0A05-4738-9BF0-373AA4663551", MatchMethodType.Standard);
        public static readonly PropertyKey AutoAlignProcessErrorPropertyKey = new PropertyKey(FirmwareDriverComponentKey, ErrorGroupKey, "C9E0410F-04E7-4BC8-BD7A-A6930E6D5EF1", MatchMethodType.Standard);
        public static readonly PropertyKey CleanPrintheadSuccessfulPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintMaintenanceGroupKey, "CCEBF769-533C-45B4-89B2-D1BDF7636D1B", MatchMethodType.Standard);
        public static readonly PropertyKey DisableCleanPrintheadsPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintMaintenanceGroupKey, "230896F0-DF2D-476B-B2DE-50CE204FB06F", MatchMethodType.Standard);
        /// <summary>
        /// The remaining-ink keys come in a Mono and Cmy pair in InkPrinterPropertiesGroupKey,
        /// alongside the ink part-number keys.
        /// </summary>
        public static readonly PropertyKey InkRemainingPercentMonoPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "80C56A0C-4C91-4F02-9CB0-5C20B062477A", MatchMethodType.Standard);
        public static readonly PropertyKey InkRemainingPercentCmyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, InkPrinterPropertiesGroupKey, "7140C3CF-8BA6-4B03-9007-3B649F611AA8", MatchMethodType.Standard);
        /// <summary>
        /// DotsPerInchPropertyKey and UserPrintSpeedInMilsPerSecPropertyKey are in GeneralGroupKey.
        /// The two maximum speed keys are in MaximumPropertiesGroupKey, so user and maximum speeds
        /// sit in different groups.
        /// </summary>
        public static readonly PropertyKey DotsPerInchPropertyKey = new PropertyKey(FirmwareDriverComponentKey, GeneralGroupKey, "890AF444-4F6B-44E9-B3F6-EA0239DE6317", MatchMethodType.Standard);
        /// <summary>
        /// The accessory type key and EndCutterSubAssemblyPropertyKey share
        /// AccessoryPropertiesGroupKey under FirmwareDriverComponentKey.
        /// </summary>
        public static readonly PropertyKey PostPrintAccessoryTypePropertyKey = new PropertyKey(FirmwareDriverComponentKey, AccessoryPropertiesGroupKey, "1CC7C409-31A2-4A09-B864-FCE3A6D15FE2", MatchMethodType.Standard);
        public static readonly PropertyKey MaximumPrinterSupportedPrintSpeedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, MaximumPropertiesGroupKey, "7A8C2A7C-706E-4D23-870C-F0B8917E9F43", MatchMethodType.Standard);
        public static readonly PropertyKey MaximumSmartCellPrintSpeedInMilsPerSecPropertyKey = new PropertyKey(FirmwareDriverComponentKey, MaximumPropertiesGroupKey, "06FD48EA-145A-4AB6-8796-F149AEE95F4F", MatchMethodType.Standard);
        public static readonly PropertyKey UserPrintSpeedInMilsPerSecPropertyKey = new PropertyKey(FirmwareDriverComponentKey, GeneralGroupKey, "86E7AC2A-0B99-408C-997E-038D00AFC02F", MatchMethodType.Standard);
        /// <summary>
        /// This is the only key built on PrintEnergyGroupKey.
        /// </summary>
        public static readonly PropertyKey UserDensityAdjustmentPropertyKey = new PropertyKey(FirmwareDriverComponentKey, PrintEnergyGroupKey, "58FE808A-5318-4399-ABC6-0075D7AAB074", MatchMethodType.Standard);
        /// <summary>
        /// Post-print operation is one of the keys built on JobHandlerComponentKey. It shares
        /// PrintOperationsGroupKey with the FirmwareDriver and PrintSpooler print-operation keys.
        /// </summary>
        public static readonly PropertyKey UserPostPrintOperationPropertyKey = new PropertyKey(JobHandlerComponentKey, PrintOperationsGroupKey, "A07E4AF3-D051-460E-8D9E-D3AEE0D940D0", MatchMethodType.Standard);
        /// <summary>
        /// The two accessory-mode keys are the only ones on PrinterAccessoryOperationsGroupKey, and
        /// both use PerMainAndAppsComponentKey.
        /// </summary>
        public static readonly PropertyKey PrinterAccessoryModePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterAccessoryOperationsGroupKey, "AC3EAA72-C7C4-4E0A-A947-A487DF8A1C11", MatchMethodType.Standard);
        public static readonly PropertyKey PeelAndPresentModePropertyKey = new PropertyKey(PerMainAndAppsComponentKey, PrinterAccessoryOperationsGroupKey, "4188AC94-BE97-4AA6-9063-496D7A5D941B", MatchMethodType.Standard);
        /// <summary>
        /// SubstrateModePropertyKey goes back to the FirmwareDriver substrate group after the
        /// accessory keys.
        /// </summary>
        public static readonly PropertyKey SubstrateModePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "20FFCE20-2E51-4EAD-956B-F45EFB4C3E75", MatchMethodType.Standard);
        /// <summary>
        /// The upgrade process check, header JSON and in-progress keys share
        /// UpgradeOperationsComponentKey and UpgradeOperationsGroupGuid with
        /// TriggerFirmwareUpgradePropertyKey. Only their identifiers differ.
        /// </summary>
        public static readonly PropertyKey UpgradeProcessCheckPropertyKey = new PropertyKey(UpgradeOperationsComponentKey, UpgradeOperationsGroupGuid, "60193EA2-0F62-4F6D-9C50-70A19E3B0403", MatchMethodType.Standard);
        public static readonly PropertyKey UpgradeHeaderJsonPropertyKey = new PropertyKey(UpgradeOperationsComponentKey, UpgradeOperationsGroupGuid, "274F2A7A-56AC-4C24-8989-D2DA6C9AD6C8", MatchMethodType.Standard);
        public static readonly PropertyKey UpgradeInProgressPropertyKey = new PropertyKey(UpgradeOperationsComponentKey, UpgradeOperationsGroupGuid, "7AA5CC2A-C401-4282-8C30-DBC9E5CAB9FC", MatchMethodType.Standard);
        /// <summary>
        /// The two motion-suspended keys are the only ones on TrackOperationGroupKey, and they
        /// differ only in identifier. The Request prefix separates them by name only; nothing in
        /// this class links the two.
        /// </summary>
        public static readonly PropertyKey RequestMotionSuspendedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, TrackOperationGroupKey, "C2A6C4C1-6264-4E64-AB72-C1D0078ED6B7", MatchMethodType.Standard);
        public static readonly PropertyKey MotionSuspendedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, TrackOperationGroupKey, "6D2CBC51-A427-4234-8526-4007544D2A99", MatchMethodType.Standard);
        /// <summary>
        /// Same group and identifier string as FirmwareDriverFileUpdatePrinterPropertyKey, but
        /// built on UpgradeOperationsComponentKey instead of FirmwareDriverComponentKey.
        /// </summary>
        public static readonly PropertyKey TriggerFirmwareUpgradePropertyKey = new PropertyKey(UpgradeOperationsComponentKey, UpgradeOperationsGroupGuid, "32EB2C67-9EA1-4688-9226-15CD88FCA9B8", MatchMethodType.Standard);
        /// <summary>
        /// The two YbPll keys sit in the upgrade group but use FirmwareDriverComponentKey, unlike
        /// the UpgradeOperations keys just above.
        /// </summary>
        public static readonly PropertyKey SetYbPllPackageFileNamePropertyKey = new PropertyKey(FirmwareDriverComponentKey, UpgradeOperationsGroupGuid, "E5DACC5D-1977-4113-96E4-816FC7FB6661", MatchMethodType.Standard);
        public static readonly PropertyKey TriggerYbPllPackageUpgradePropertyKey = new PropertyKey(FirmwareDriverComponentKey, UpgradeOperationsGroupGuid, "16DEA73A-29C3-4D93-8FCD-83B579DE855C", MatchMethodType.Standard);
        public static readonly PropertyKey EndCutterSubAssemblyPropertyKey = new PropertyKey(FirmwareDriverComponentKey, AccessoryPropertiesGroupKey, "8824FB6D-9A7C-4F96-AEB0-D4083096660A", MatchMethodType.Standard);
        /// <summary>
        /// This is the only key built on RfidEncoderOperationsGroupKey. The RFID media keys that
        /// follow are in SubstratePrinterPropertiesGroupKey instead.
        /// </summary>
        public static readonly PropertyKey EncodeRfidDataSupportedPropertyKey = new PropertyKey(FirmwareDriverComponentKey, RfidEncoderOperationsGroupKey, "DD33884E-75EA-40CB-9904-84F5543609AB", MatchMethodType.Standard);
        /// <summary>
        /// Four RFID substrate keys: is-RFID, EPC memory size, user memory size and write-once. All
        /// four use FirmwareDriverComponentKey with MatchMethodType.Standard and differ only in
        /// their identifier strings.
        /// </summary>
        public static readonly PropertyKey SubstrateIsRfidMediaPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "628E5505-7936-4373-99AC-C75B84E910DE", MatchMethodType.Standard);
        public static readonly PropertyKey SubstrateEpcMemorySizePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "F752DFAE-587D-48E6-929F-69F26A3A98FF", MatchMethodType.Standard);
        public static readonly PropertyKey SubstrateUserMemorySizePropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "63B51FC7-F0AD-41D6-AE12-04CAAF0B81BF", MatchMethodType.Standard);
        /// <summary>
        /// This is the last field initialized when the class is set up. A key appended after it may
        /// reference any component or group field above, since all of those are assigned earlier in
        /// the same initialization pass.
        /// </summary>
        public static readonly PropertyKey SubstrateIsWriteOnceMemoryPropertyKey = new PropertyKey(FirmwareDriverComponentKey, SubstratePrinterPropertiesGroupKey, "2E3F4A5B-6A7C-8D9E-0F1A-2B3C4D5E6F70", MatchMethodType.Standard);
    }
    #endregion
}
