namespace TORVOVO.Common.Components.Properties {
    
    
    public partial class Resources {
        
        public static string LockNotOwnedWarning {
            get {
                return ResourceManager.GetString("LockNotOwnedWarning", resourceCulture);
            }
        }
        
        public static string LockNotOwnedWarning1 {
            get {
                return ResourceManager.GetString("LockNotOwnedWarning1", resourceCulture);
            }
        }
        
        public static string MessageBox_SendToBatchPrintQuestion {
            get {
                return ResourceManager.GetString("MessageBox_SendToBatchPrintQuestion", resourceCulture);
            }
        }
        
        public static string MessageBox_SendToBatchPrintSaveQuestion {
            get {
                return ResourceManager.GetString("MessageBox_SendToBatchPrintSaveQuestion", resourceCulture);
            }
        }
        
        public static string MinMaxLabelLengthRule_Validation_ContainsInvalidValue {
            get {
                return ResourceManager.GetString("MinMaxLabelLengthRule_Validation_ContainsInvalidValue", resourceCulture);
            }
        }
        
        public static string MinMaxLabelLengthRule_Validation_InvalidValue {
            get {
                return ResourceManager.GetString("MinMaxLabelLengthRule_Validation_InvalidValue", resourceCulture);
            }
        }
        
        public static string MinMaxLabelLengthRule_Validation_MinMaxLength {
            get {
                return ResourceManager.GetString("MinMaxLabelLengthRule_Validation_MinMaxLength", resourceCulture);
            }
        }
        
        public static string MirrorPrint {
            get {
                return ResourceManager.GetString("MirrorPrint", resourceCulture);
            }
        }
        
        public static string MirrorPrintSelected {
            get {
                return ResourceManager.GetString("MirrorPrintSelected", resourceCulture);
            }
        }
        
        public static string NavigateLabel_Label {
            get {
                return ResourceManager.GetString("NavigateLabel_Label", resourceCulture);
            }
        }
        
        public static string NewPage_NewTemplateFile {
            get {
                return ResourceManager.GetString("NewPage_NewTemplateFile", resourceCulture);
            }
        }
        
        public static string NewPage_PrinterDriverWarning {
            get {
                return ResourceManager.GetString("NewPage_PrinterDriverWarning", resourceCulture);
            }
        }
        
        public static string NewPage_PrinterDriverWarning_Alternate {
            get {
                return ResourceManager.GetString("NewPage_PrinterDriverWarning_Alternate", resourceCulture);
            }
        }
        
        public static string NewScreenAuthor {
            get {
                return ResourceManager.GetString("NewScreenAuthor", resourceCulture);
            }
        }
        
        public static string NewScreenComment {
            get {
                return ResourceManager.GetString("NewScreenComment", resourceCulture);
            }
        }
        
        public static string NewScreenDateCreated {
            get {
                return ResourceManager.GetString("NewScreenDateCreated", resourceCulture);
            }
        }
        
        public static string NewScreenFileName {
            get {
                return ResourceManager.GetString("NewScreenFileName", resourceCulture);
            }
        }
        
        public static string NewScreenLastSaved {
            get {
                return ResourceManager.GetString("NewScreenLastSaved", resourceCulture);
            }
        }
        
        public static string NewScreenMoreActions {
            get {
                return ResourceManager.GetString("NewScreenMoreActions", resourceCulture);
            }
        }
        
        public static string NewScreenMoreActions_Delete {
            get {
                return ResourceManager.GetString("NewScreenMoreActions_Delete", resourceCulture);
            }
        }
        
        public static string NewScreenMoreActions_Duplicate {
            get {
                return ResourceManager.GetString("NewScreenMoreActions_Duplicate", resourceCulture);
            }
        }
        
        public static string NewScreenMoreActions_Rename {
            get {
                return ResourceManager.GetString("NewScreenMoreActions_Rename", resourceCulture);
            }
        }
        
        public static string No_Profile {
            get {
                return ResourceManager.GetString("No_Profile", resourceCulture);
            }
        }
        
        public static string NoAvailablePrintersForUse {
            get {
                return ResourceManager.GetString("NoAvailablePrintersForUse", resourceCulture);
            }
        }
        
        public static string OpenControl_LockMessage {
            get {
                return ResourceManager.GetString("OpenControl_LockMessage", resourceCulture);
            }
        }
        
        public static string OpenControl_LockMessage1 {
            get {
                return ResourceManager.GetString("OpenControl_LockMessage1", resourceCulture);
            }
        }
        
        public static string OpenFile_ApplicationRequired {
            get {
                return ResourceManager.GetString("OpenFile_ApplicationRequired", resourceCulture);
            }
        }
        
        public static string OpenFile_BrowseAppError {
            get {
                return ResourceManager.GetString("OpenFile_BrowseAppError", resourceCulture);
            }
        }
        
        public static string OpenFile_BrowseOpenInCustomKnownId {
            get {
                return ResourceManager.GetString("OpenFile_BrowseOpenInCustomKnownId", resourceCulture);
            }
        }
        
        public static string OpenFile_BrowseOpenInCustomUnknownId {
            get {
                return ResourceManager.GetString("OpenFile_BrowseOpenInCustomUnknownId", resourceCulture);
            }
        }
        
        public static string OpenFile_CustomInstallTextLabels {
            get {
                return ResourceManager.GetString("OpenFile_CustomInstallTextLabels", resourceCulture);
            }
        }
        
        public static string OpenFile_Error {
            get {
                return ResourceManager.GetString("OpenFile_Error", resourceCulture);
            }
        }
        
        public static string OpenFile_OpenInPrintPartner {
            get {
                return ResourceManager.GetString("OpenFile_OpenInPrintPartner", resourceCulture);
            }
        }
        
        public static string OpenFile_OpenInPrintPartner1 {
            get {
                return ResourceManager.GetString("OpenFile_OpenInPrintPartner1", resourceCulture);
            }
        }
        
        public static string OpenFile_PrintPartner {
            get {
                return ResourceManager.GetString("OpenFile_PrintPartner", resourceCulture);
            }
        }
        
        public static string OpenFile_PrintPartner1 {
            get {
                return ResourceManager.GetString("OpenFile_PrintPartner1", resourceCulture);
            }
        }
        
        public static string OpenFile_TextLabelsInstallCustom {
            get {
                return ResourceManager.GetString("OpenFile_TextLabelsInstallCustom", resourceCulture);
            }
        }
        
        public static string OpenFileAuthor {
            get {
                return ResourceManager.GetString("OpenFileAuthor", resourceCulture);
            }
        }
        
        public static string OpenFileAuthor1 {
            get {
                return ResourceManager.GetString("OpenFileAuthor1", resourceCulture);
            }
        }
        
        public static string OpenFileCategories {
            get {
                return ResourceManager.GetString("OpenFileCategories", resourceCulture);
            }
        }
        
        public static string OpenFileClassification {
            get {
                return ResourceManager.GetString("OpenFileClassification", resourceCulture);
            }
        }
        
        public static string OpenFileClassification1 {
            get {
                return ResourceManager.GetString("OpenFileClassification1", resourceCulture);
            }
        }
        
        public static string OpenFileControl_ApplicationNotInstalledEnterprise {
            get {
                return ResourceManager.GetString("OpenFileControl_ApplicationNotInstalledEnterprise", resourceCulture);
            }
        }
        
        public static string OpenFileControl_ApplicationNotInstalledEnterprise1 {
            get {
                return ResourceManager.GetString("OpenFileControl_ApplicationNotInstalledEnterprise1", resourceCulture);
            }
        }
        
        public static string OpenFileControl_ApplicationNotInstalledStandard {
            get {
                return ResourceManager.GetString("OpenFileControl_ApplicationNotInstalledStandard", resourceCulture);
            }
        }
        
        public static string OpenFileControl_ApplicationNotInstalledStandard_AppCenter {
            get {
                return ResourceManager.GetString("OpenFileControl_ApplicationNotInstalledStandard_AppCenter", resourceCulture);
            }
        }
        
        public static string OpenFileControl_FileLocation {
            get {
                return ResourceManager.GetString("OpenFileControl_FileLocation", resourceCulture);
            }
        }
        
        public static string OpenFileControl_FileLocation1 {
            get {
                return ResourceManager.GetString("OpenFileControl_FileLocation1", resourceCulture);
            }
        }
        
        public static string OpenFileControl_ImportTooltip {
            get {
                return ResourceManager.GetString("OpenFileControl_ImportTooltip", resourceCulture);
            }
        }
        
        public static string OpenFileControl_LocalDrive {
            get {
                return ResourceManager.GetString("OpenFileControl_LocalDrive", resourceCulture);
            }
        }
        
        public static string OpenFileControl_LocalDrive1 {
            get {
                return ResourceManager.GetString("OpenFileControl_LocalDrive1", resourceCulture);
            }
        }
        
        public static string OpenFileLastsaveDate {
            get {
                return ResourceManager.GetString("OpenFileLastsaveDate", resourceCulture);
            }
        }
        
        public static string OpenFileLastsaveDate1 {
            get {
                return ResourceManager.GetString("OpenFileLastsaveDate1", resourceCulture);
            }
        }
        
        public static string OpenFileLocation {
            get {
                return ResourceManager.GetString("OpenFileLocation", resourceCulture);
            }
        }
        
        public static string OpenFileLockedBy {
            get {
                return ResourceManager.GetString("OpenFileLockedBy", resourceCulture);
            }
        }
        
        public static string OpenFileLockedBy1 {
            get {
                return ResourceManager.GetString("OpenFileLockedBy1", resourceCulture);
            }
        }
        
        public static string OpenFileName {
            get {
                return ResourceManager.GetString("OpenFileName", resourceCulture);
            }
        }
        
        public static string OpenFileSearchResultSingularText {
            get {
                return ResourceManager.GetString("OpenFileSearchResultSingularText", resourceCulture);
            }
        }
        
        public static string OpenFileSearchResultSingularText1 {
            get {
                return ResourceManager.GetString("OpenFileSearchResultSingularText1", resourceCulture);
            }
        }
        
        public static string OpenFileSearchResultText {
            get {
                return ResourceManager.GetString("OpenFileSearchResultText", resourceCulture);
            }
        }
        
        public static string OpenPage_Browse {
            get {
                return ResourceManager.GetString("OpenPage_Browse", resourceCulture);
            }
        }
        
        public static string OpenPage_Categories {
            get {
                return ResourceManager.GetString("OpenPage_Categories", resourceCulture);
            }
        }
        
        public static string OpenPage_Classifications {
            get {
                return ResourceManager.GetString("OpenPage_Classifications", resourceCulture);
            }
        }
        
        public static string OpenPage_Classifications1 {
            get {
                return ResourceManager.GetString("OpenPage_Classifications1", resourceCulture);
            }
        }
        
        public static string OpenPage_Import {
            get {
                return ResourceManager.GetString("OpenPage_Import", resourceCulture);
            }
        }
        
        public static string OpenPage_ImportLM {
            get {
                return ResourceManager.GetString("OpenPage_ImportLM", resourceCulture);
            }
        }
        
        public static string OpenPage_OpenButton {
            get {
                return ResourceManager.GetString("OpenPage_OpenButton", resourceCulture);
            }
        }
        
        public static string OpenPage_OpenTitle {
            get {
                return ResourceManager.GetString("OpenPage_OpenTitle", resourceCulture);
            }
        }
        
        public static string OpenPage_RecentFiles {
            get {
                return ResourceManager.GetString("OpenPage_RecentFiles", resourceCulture);
            }
        }
        
        public static string OpenPage_Search {
            get {
                return ResourceManager.GetString("OpenPage_Search", resourceCulture);
            }
        }
        
        public static string OpenSearch_SearchHintText {
            get {
                return ResourceManager.GetString("OpenSearch_SearchHintText", resourceCulture);
            }
        }
        
        public static string OpenSearch_SearchSavedFile {
            get {
                return ResourceManager.GetString("OpenSearch_SearchSavedFile", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingControl_PageLayoutHeader {
            get {
                return ResourceManager.GetString("PageLayoutSettingControl_PageLayoutHeader", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingControl_PageLayoutMirror {
            get {
                return ResourceManager.GetString("PageLayoutSettingControl_PageLayoutMirror", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingControl_PageLayoutNormal {
            get {
                return ResourceManager.GetString("PageLayoutSettingControl_PageLayoutNormal", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingControl_PageLayoutReset {
            get {
                return ResourceManager.GetString("PageLayoutSettingControl_PageLayoutReset", resourceCulture);
            }
        }
        
        public static string PageLayoutSettingControl_PageLayoutRotate {
            get {
                return ResourceManager.GetString("PageLayoutSettingControl_PageLayoutRotate", resourceCulture);
            }
        }
        
        public static string Part_Profile {
            get {
                return ResourceManager.GetString("Part_Profile", resourceCulture);
            }
        }
        
        public static string PlaceAll_MinimumFontSizeMsg {
            get {
                return ResourceManager.GetString("PlaceAll_MinimumFontSizeMsg", resourceCulture);
            }
        }
        
        public static string PolyPolyLine_Graphics {
            get {
                return ResourceManager.GetString("PolyPolyLine_Graphics", resourceCulture);
            }
        }
        
        public static string PolyPolyLine_PolyPolyLines {
            get {
                return ResourceManager.GetString("PolyPolyLine_PolyPolyLines", resourceCulture);
            }
        }
        
        public static string PolyPolyLine_TextArt {
            get {
                return ResourceManager.GetString("PolyPolyLine_TextArt", resourceCulture);
            }
        }
        
        public static string PolyPolyLine_TextOnArc {
            get {
                return ResourceManager.GetString("PolyPolyLine_TextOnArc", resourceCulture);
            }
        }
        
        public static string PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsCaption {
            get {
                return ResourceManager.GetString("PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsCaption", resourceCulture);
            }
        }
        
        public static string PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsMessage {
            get {
                return ResourceManager.GetString("PreprintedGraphics_ConfirmDownloadPrePrintedGraphicsMessage", resourceCulture);
            }
        }
        
        public static string PreprintedGraphics_DownloadPrePrintedGraphicsError {
            get {
                return ResourceManager.GetString("PreprintedGraphics_DownloadPrePrintedGraphicsError", resourceCulture);
            }
        }
        
        public static string PreviouslyPrintLabels_End {
            get {
                return ResourceManager.GetString("PreviouslyPrintLabels_End", resourceCulture);
            }
        }
        
        public static string PreviouslyPrintLabels_Range {
            get {
                return ResourceManager.GetString("PreviouslyPrintLabels_Range", resourceCulture);
            }
        }
        
        public static string PreviouslyPrintLabels_SelectLabels {
            get {
                return ResourceManager.GetString("PreviouslyPrintLabels_SelectLabels", resourceCulture);
            }
        }
        
        public static string PreviouslyPrintLabels_Start {
            get {
                return ResourceManager.GetString("PreviouslyPrintLabels_Start", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettings_InchesText {
            get {
                return ResourceManager.GetString("PrintAdvancedSettings_InchesText", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettings_MillimetersText {
            get {
                return ResourceManager.GetString("PrintAdvancedSettings_MillimetersText", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_AdvancedSettings {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_AdvancedSettings", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintAccessoryInfo {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintAccessoryInfo", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintAccessoryOptions {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintAccessoryOptions", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintAccessorySelectionOptionIndex {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintAccessorySelectionOptionIndex", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintAccessorySelectionPerfOptionIndex {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintAccessorySelectionPerfOptionIndex", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintFullCutterCutAfterSetModeSelection {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintFullCutterCutAfterSetModeSelection", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionAutoCutter {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionAutoCutter", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutAfterSetting {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutAfterSetting", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutAfterSettingDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutAfterSettingDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJob", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutEndOfJobDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabel {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabel", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabelDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutEndOfLabelDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutNever {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutNever", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionCutNeverDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionCutNeverDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionInternaleRewindDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionInternaleRewindDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionInternalRewind {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionInternalRewind", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentAuto {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentAuto", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentManual {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPeelAndPresentManual", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPeelModeAutoDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPeelModeAutoDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPeelModeManualDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPeelModeManualDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerfCutterCutAfterSettingDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerfCutterCutAfterSettingDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerfCutterPerforationAfterSettingDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerfCutterPerforationAfterSettingDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAfterSetting {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAfterSetting", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSetting {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSetting", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSettingDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerforationCutAndFullCutAfterSettingDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerforationCutter {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerforationCutter", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionPerforationEndOfJobDesc {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionPerforationEndOfJobDesc", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionStandardPrint {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionStandardPrint", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintOptionTear {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintOptionTear", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintPerfCutterCutEndOfJobModeSelection {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintPerfCutterCutEndOfJobModeSelection", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintPerfCutterCutMode {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintPerfCutterCutMode", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintPerfCutterPerfAfterSetModeSelection {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintPerfCutterPerfAfterSetModeSelection", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintPerfCutterPerfEndOfJobModeSelection {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintPerfCutterPerfEndOfJobModeSelection", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PostPrintPerfCutterPerfMode {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PostPrintPerfCutterPerfMode", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrinterSettings {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrinterSettings", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettings {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettings", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsEnergy {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsEnergy", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsEnergyDarker {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsEnergyDarker", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsEnergyLighter {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsEnergyLighter", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsSpeed {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsSpeed", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsSpeedFaster {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsSpeedFaster", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_PrintSettingsSpeedSlower {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_PrintSettingsSpeedSlower", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_SaveAdvancedSettingsToVelmenixFile {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_SaveAdvancedSettingsToVelmenixFile", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_UsePrinterSettings {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_UsePrinterSettings", resourceCulture);
            }
        }
        
        public static string PrintAdvancedSettingsControl_UsePrinterSettingsInfo {
            get {
                return ResourceManager.GetString("PrintAdvancedSettingsControl_UsePrinterSettingsInfo", resourceCulture);
            }
        }
        
        public static string PrintControl_Cancel {
            get {
                return ResourceManager.GetString("PrintControl_Cancel", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckForErrorsBeforePrint {
            get {
                return ResourceManager.GetString("PrintControl_CheckForErrorsBeforePrint", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckingSuppliesSplashScreen {
            get {
                return ResourceManager.GetString("PrintControl_CheckingSuppliesSplashScreen", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_DieCutError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_DieCutError", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_NoPrinterError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_NoPrinterError", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_PartAndRibbonSizeError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_PartAndRibbonSizeError", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_PartSizeError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_PartSizeError", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_PreprintedError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_PreprintedError", resourceCulture);
            }
        }
        
        public static string PrintControl_CheckSupplySaver_RibbonSizeError {
            get {
                return ResourceManager.GetString("PrintControl_CheckSupplySaver_RibbonSizeError", resourceCulture);
            }
        }
        
        public static string PrintControl_CutObjectsError_MessageBody {
            get {
                return ResourceManager.GetString("PrintControl_CutObjectsError_MessageBody", resourceCulture);
            }
        }
        
        public static string PrintControl_CutObjectsError_MessageHeader {
            get {
                return ResourceManager.GetString("PrintControl_CutObjectsError_MessageHeader", resourceCulture);
            }
        }
        
        public static string PrintControl_CutObjectsErrorDescription {
            get {
                return ResourceManager.GetString("PrintControl_CutObjectsErrorDescription", resourceCulture);
            }
        }
        
        public static string PrintControl_GettingPrinterInfo {
            get {
                return ResourceManager.GetString("PrintControl_GettingPrinterInfo", resourceCulture);
            }
        }
        
        public static string PrintControl_GS1BarcodeIsTooSmallWarning {
            get {
                return ResourceManager.GetString("PrintControl_GS1BarcodeIsTooSmallWarning", resourceCulture);
            }
        }
        
        public static string PrintControl_MistmachErrorDescription {
            get {
                return ResourceManager.GetString("PrintControl_MistmachErrorDescription", resourceCulture);
            }
        }
        
        public static string PrintControl_OriginalPrinterNotAvailable {
            get {
                return ResourceManager.GetString("PrintControl_OriginalPrinterNotAvailable", resourceCulture);
            }
        }
        
        public static string PrintControl_Print {
            get {
                return ResourceManager.GetString("PrintControl_Print", resourceCulture);
            }
        }
        
        public static string PrintControl_PrinterIsOfflineError {
            get {
                return ResourceManager.GetString("PrintControl_PrinterIsOfflineError", resourceCulture);
            }
        }
        
        public static string PrintControl_PrinterOffline {
            get {
                return ResourceManager.GetString("PrintControl_PrinterOffline", resourceCulture);
            }
        }
        
        public static string PrintControl_PrintSelectionEnabled_JustWhatYouSelected {
            get {
                return ResourceManager.GetString("PrintControl_PrintSelectionEnabled_JustWhatYouSelected", resourceCulture);
            }
        }
        
        public static string PrintControl_PrintSelectionEnabled_NoLabelsSelected {
            get {
                return ResourceManager.GetString("PrintControl_PrintSelectionEnabled_NoLabelsSelected", resourceCulture);
            }
        }
        
        public static string PrintControl_PrintSettings {
            get {
                return ResourceManager.GetString("PrintControl_PrintSettings", resourceCulture);
            }
        }
        
        public static string PrintControl_PrintSpinner_BodyText {
            get {
                return ResourceManager.GetString("PrintControl_PrintSpinner_BodyText", resourceCulture);
            }
        }
        
        public static string PrintControl_PrintSpinner_ProgressText {
            get {
                return ResourceManager.GetString("PrintControl_PrintSpinner_ProgressText", resourceCulture);
            }
        }
        
        public static string PrintControl_RibbonNotInstalled {
            get {
                return ResourceManager.GetString("PrintControl_RibbonNotInstalled", resourceCulture);
            }
        }
        
        public static string PrintControl_SaveSettings {
            get {
                return ResourceManager.GetString("PrintControl_SaveSettings", resourceCulture);
            }
        }
        
        public static string PrintControl_SendToJobQueue {
            get {
                return ResourceManager.GetString("PrintControl_SendToJobQueue", resourceCulture);
            }
        }
        
        public static string PrintControl_SendToSavedJob {
            get {
                return ResourceManager.GetString("PrintControl_SendToSavedJob", resourceCulture);
            }
        }
        
        public static string PrintControl_TiledOutputNotSupported {
            get {
                return ResourceManager.GetString("PrintControl_TiledOutputNotSupported", resourceCulture);
            }
        }
        
        public static string PrintControl_TiledOutputNotSupportedDescription {
            get {
                return ResourceManager.GetString("PrintControl_TiledOutputNotSupportedDescription", resourceCulture);
            }
        }
    }
}
