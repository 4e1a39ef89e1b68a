namespace TORVOVO.Common.Components.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Resources {
        
        public static string PrintControl_TotalLabels {
            get {
                return ResourceManager.GetString("PrintControl_TotalLabels", resourceCulture);
            }
        }
        
        public static string PrintControl_UnprintableBackgroundColor {
            get {
                return ResourceManager.GetString("PrintControl_UnprintableBackgroundColor", resourceCulture);
            }
        }
        
        public static string PrintControl_UPPERCASE_Print {
            get {
                return ResourceManager.GetString("PrintControl_UPPERCASE_Print", resourceCulture);
            }
        }
        
        public static string PrintControl_WarningMessageTitle {
            get {
                return ResourceManager.GetString("PrintControl_WarningMessageTitle", resourceCulture);
            }
        }
        
        public static string PrintControll_Range {
            get {
                return ResourceManager.GetString("PrintControll_Range", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_CollatedDescription {
            get {
                return ResourceManager.GetString("PrintCopiesControl_CollatedDescription", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_CollatedTitle {
            get {
                return ResourceManager.GetString("PrintCopiesControl_CollatedTitle", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_CutAtEndOfJobErrorMessage {
            get {
                return ResourceManager.GetString("PrintCopiesControl_CutAtEndOfJobErrorMessage", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_CutAtEndOfLabelErrorMessage {
            get {
                return ResourceManager.GetString("PrintCopiesControl_CutAtEndOfLabelErrorMessage", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500 {
            get {
                return ResourceManager.GetString("PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_PrintCopies {
            get {
                return ResourceManager.GetString("PrintCopiesControl_PrintCopies", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_SortedDescription {
            get {
                return ResourceManager.GetString("PrintCopiesControl_SortedDescription", resourceCulture);
            }
        }
        
        public static string PrintCopiesControl_SortedTitle {
            get {
                return ResourceManager.GetString("PrintCopiesControl_SortedTitle", resourceCulture);
            }
        }
        
        public static string Printer_DesignOnly {
            get {
                return ResourceManager.GetString("Printer_DesignOnly", resourceCulture);
            }
        }
        
        public static string PrinterComboBoxGroup_NotCurrentlyInstalled {
            get {
                return ResourceManager.GetString("PrinterComboBoxGroup_NotCurrentlyInstalled", resourceCulture);
            }
        }
        
        public static string PrinterCommunicationTooltipMessage {
            get {
                return ResourceManager.GetString("PrinterCommunicationTooltipMessage", resourceCulture);
            }
        }
        
        public static string PrinterControl_Comment {
            get {
                return ResourceManager.GetString("PrinterControl_Comment", resourceCulture);
            }
        }
        
        public static string PrinterControl_Printer {
            get {
                return ResourceManager.GetString("PrinterControl_Printer", resourceCulture);
            }
        }
        
        public static string PrinterControl_PrinterDriverWarning_Alternate {
            get {
                return ResourceManager.GetString("PrinterControl_PrinterDriverWarning_Alternate", resourceCulture);
            }
        }
        
        public static string PrinterControl_Status {
            get {
                return ResourceManager.GetString("PrinterControl_Status", resourceCulture);
            }
        }
        
        public static string PrinterControl_Type {
            get {
                return ResourceManager.GetString("PrinterControl_Type", resourceCulture);
            }
        }
        
        public static string PrinterControl_ViewProperties {
            get {
                return ResourceManager.GetString("PrinterControl_ViewProperties", resourceCulture);
            }
        }
        
        public static string PrinterControl_Where {
            get {
                return ResourceManager.GetString("PrinterControl_Where", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_BatteryLow {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_BatteryLow", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_BatteryTooLowForPrint {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_BatteryTooLowForPrint", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_CutterJam {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_CutterJam", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_CutterJamPressCut {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_CutterJamPressCut", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_HeadOpenCover {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_HeadOpenCover", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_HeadOpenLock {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_HeadOpenLock", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_InvalidMedia {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_InvalidMedia", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_InvalidMediaWithAuthenticParts {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_InvalidMediaWithAuthenticParts", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_LeadingEdgeError {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_LeadingEdgeError", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_MediaRibbonMismatch {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_MediaRibbonMismatch", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_NoMediaInstalled {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_NoMediaInstalled", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_NoRibbonInstalled {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_NoRibbonInstalled", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_OutOfMedia {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_OutOfMedia", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_OutOFRibbon {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_OutOFRibbon", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_SubstrateRemainingOut {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_SubstrateRemainingOut", resourceCulture);
            }
        }
        
        public static string PrinterErrorStatus_SubstrateStallError {
            get {
                return ResourceManager.GetString("PrinterErrorStatus_SubstrateStallError", resourceCulture);
            }
        }
        
        public static string PrinterInfoDialog_Title {
            get {
                return ResourceManager.GetString("PrinterInfoDialog_Title", resourceCulture);
            }
        }
        
        public static string PrinterInfoDialogButton_Tooltip {
            get {
                return ResourceManager.GetString("PrinterInfoDialogButton_Tooltip", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_NameColumn {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_NameColumn", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_NumberOfLabelsColumn {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_NumberOfLabelsColumn", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_OwnerColumn {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_OwnerColumn", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_StatusColumn {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_StatusColumn", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_SubmittedColumn {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_SubmittedColumn", resourceCulture);
            }
        }
        
        public static string PrinterInfoQueueTab_Title {
            get {
                return ResourceManager.GetString("PrinterInfoQueueTab_Title", resourceCulture);
            }
        }
        
        public static string PrinterInfoStatusTab_Title {
            get {
                return ResourceManager.GetString("PrinterInfoStatusTab_Title", resourceCulture);
            }
        }
        
        public static string PrinterMismatch_DoYouWantToProceed {
            get {
                return ResourceManager.GetString("PrinterMismatch_DoYouWantToProceed", resourceCulture);
            }
        }
        
        public static string PrinterMismatch_PrinterInJobAndSelectedMismatch {
            get {
                return ResourceManager.GetString("PrinterMismatch_PrinterInJobAndSelectedMismatch", resourceCulture);
            }
        }
        
        public static string PrinterMismatch_PrinterMismatch {
            get {
                return ResourceManager.GetString("PrinterMismatch_PrinterMismatch", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_ABC {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_ABC", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_AlignmentIssues {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_AlignmentIssues", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_By {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_By", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Down {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Down", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Horizontal {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Horizontal", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Inches {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Inches", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Left {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Left", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_PrinterPosition {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_PrinterPosition", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Right {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Right", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_ShiftHorizontal {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_ShiftHorizontal", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_ShiftLabel {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_ShiftLabel", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_ShiftVertical {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_ShiftVertical", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Up {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Up", resourceCulture);
            }
        }
        
        public static string PrinterPositionAdjustmentControl_Vertical {
            get {
                return ResourceManager.GetString("PrinterPositionAdjustmentControl_Vertical", resourceCulture);
            }
        }
        
        public static string PrinterStatus_ContinuousPartAbbrevation {
            get {
                return ResourceManager.GetString("PrinterStatus_ContinuousPartAbbrevation", resourceCulture);
            }
        }
        
        public static string PrinterStatus_InchAbbrevation {
            get {
                return ResourceManager.GetString("PrinterStatus_InchAbbrevation", resourceCulture);
            }
        }
        
        public static string PrinterStatus_LostConnection {
            get {
                return ResourceManager.GetString("PrinterStatus_LostConnection", resourceCulture);
            }
        }
        
        public static string PrinterStatus_MillimeterAbbrevation {
            get {
                return ResourceManager.GetString("PrinterStatus_MillimeterAbbrevation", resourceCulture);
            }
        }
        
        public static string PrinterStatus_Offline {
            get {
                return ResourceManager.GetString("PrinterStatus_Offline", resourceCulture);
            }
        }
        
        public static string PrinterStatus_Online {
            get {
                return ResourceManager.GetString("PrinterStatus_Online", resourceCulture);
            }
        }
        
        public static string PrinterStatus_Ready {
            get {
                return ResourceManager.GetString("PrinterStatus_Ready", resourceCulture);
            }
        }
        
        public static string PrinterStatus_Unknown {
            get {
                return ResourceManager.GetString("PrinterStatus_Unknown", resourceCulture);
            }
        }
        
        public static string PrintInfoButton_AutoDetectedPrinterInfo {
            get {
                return ResourceManager.GetString("PrintInfoButton_AutoDetectedPrinterInfo", resourceCulture);
            }
        }
        
        public static string PrintingPopup_PreparingFileForPrinter {
            get {
                return ResourceManager.GetString("PrintingPopup_PreparingFileForPrinter", resourceCulture);
            }
        }
        
        public static string PrintMode_Default {
            get {
                return ResourceManager.GetString("PrintMode_Default", resourceCulture);
            }
        }
        
        public static string PrintMode_Default_Description {
            get {
                return ResourceManager.GetString("PrintMode_Default_Description", resourceCulture);
            }
        }
        
        public static string PrintMode_Draft {
            get {
                return ResourceManager.GetString("PrintMode_Draft", resourceCulture);
            }
        }
        
        public static string PrintMode_Draft_Description {
            get {
                return ResourceManager.GetString("PrintMode_Draft_Description", resourceCulture);
            }
        }
        
        public static string PrintMode_Photo {
            get {
                return ResourceManager.GetString("PrintMode_Photo", resourceCulture);
            }
        }
        
        public static string PrintMode_Photo_Description {
            get {
                return ResourceManager.GetString("PrintMode_Photo_Description", resourceCulture);
            }
        }
        
        public static string PrintMode_Precision {
            get {
                return ResourceManager.GetString("PrintMode_Precision", resourceCulture);
            }
        }
        
        public static string PrintMode_Precision_Description {
            get {
                return ResourceManager.GetString("PrintMode_Precision_Description", resourceCulture);
            }
        }
        
        public static string PrintMode_Vibrant {
            get {
                return ResourceManager.GetString("PrintMode_Vibrant", resourceCulture);
            }
        }
        
        public static string PrintMode_Vibrant_Description {
            get {
                return ResourceManager.GetString("PrintMode_Vibrant_Description", resourceCulture);
            }
        }
        
        public static string PrintModeTitle {
            get {
                return ResourceManager.GetString("PrintModeTitle", resourceCulture);
            }
        }
        
        public static string PrintPage_CheckDriverFailedToPrintMessage {
            get {
                return ResourceManager.GetString("PrintPage_CheckDriverFailedToPrintMessage", resourceCulture);
            }
        }
        
        public static string PrintPage_CheckDriverFailedToPrintMessage1 {
            get {
                return ResourceManager.GetString("PrintPage_CheckDriverFailedToPrintMessage1", resourceCulture);
            }
        }
        
        public static string PrintPage_FailedToPrint {
            get {
                return ResourceManager.GetString("PrintPage_FailedToPrint", resourceCulture);
            }
        }
        
        public static string PrintPage_FailedToPrint1 {
            get {
                return ResourceManager.GetString("PrintPage_FailedToPrint1", resourceCulture);
            }
        }
        
        public static string PrintPage_GenericFailedToPrintMessage {
            get {
                return ResourceManager.GetString("PrintPage_GenericFailedToPrintMessage", resourceCulture);
            }
        }
        
        public static string PrintPage_GenericFailedToPrintMessage1 {
            get {
                return ResourceManager.GetString("PrintPage_GenericFailedToPrintMessage1", resourceCulture);
            }
        }
        
        public static string PrintPage_PrinterLowMemoryThresholdExceeded {
            get {
                return ResourceManager.GetString("PrintPage_PrinterLowMemoryThresholdExceeded", resourceCulture);
            }
        }
        
        public static string PrintPage_PrintQualityDefaultValue {
            get {
                return ResourceManager.GetString("PrintPage_PrintQualityDefaultValue", resourceCulture);
            }
        }
        
        public static string PrintPage_ViewLogFiles {
            get {
                return ResourceManager.GetString("PrintPage_ViewLogFiles", resourceCulture);
            }
        }
        
        public static string PrintPreview_LabelLengthWarningMessage {
            get {
                return ResourceManager.GetString("PrintPreview_LabelLengthWarningMessage", resourceCulture);
            }
        }
        
        public static string PrintPreview_OutputWillBeTiled {
            get {
                return ResourceManager.GetString("PrintPreview_OutputWillBeTiled", resourceCulture);
            }
        }
        
        public static string PrintQualityTitle {
            get {
                return ResourceManager.GetString("PrintQualityTitle", resourceCulture);
            }
        }
        
        public static string PrintQueueStatus_Completed {
            get {
                return ResourceManager.GetString("PrintQueueStatus_Completed", resourceCulture);
            }
        }
        
        public static string PrintQueueStatus_Printing {
            get {
                return ResourceManager.GetString("PrintQueueStatus_Printing", resourceCulture);
            }
        }
        
        public static string PrintToFile_PrinterName {
            get {
                return ResourceManager.GetString("PrintToFile_PrinterName", resourceCulture);
            }
        }
        
        public static string ProductDefault {
            get {
                return ResourceManager.GetString("ProductDefault", resourceCulture);
            }
        }
        
        public static string Profile_Error_ConflictingChanges {
            get {
                return ResourceManager.GetString("Profile_Error_ConflictingChanges", resourceCulture);
            }
        }
        
        public static string Profile_Error_IncompatibleParts {
            get {
                return ResourceManager.GetString("Profile_Error_IncompatibleParts", resourceCulture);
            }
        }
        
        public static string Profile_Error_SelectAnother {
            get {
                return ResourceManager.GetString("Profile_Error_SelectAnother", resourceCulture);
            }
        }
        
        public static string Profile_Name {
            get {
                return ResourceManager.GetString("Profile_Name", resourceCulture);
            }
        }
        
        public static string Profile_Name_AlreadyExists {
            get {
                return ResourceManager.GetString("Profile_Name_AlreadyExists", resourceCulture);
            }
        }
        
        public static string Profile_Name_InvalidCharacters {
            get {
                return ResourceManager.GetString("Profile_Name_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string ProfileName_PlaceHolder {
            get {
                return ResourceManager.GetString("ProfileName_PlaceHolder", resourceCulture);
            }
        }
        
        public static string Profiles_BlankLabelWarning {
            get {
                return ResourceManager.GetString("Profiles_BlankLabelWarning", resourceCulture);
            }
        }
        
        public static string Profiles_BlankLabelWarning_Title {
            get {
                return ResourceManager.GetString("Profiles_BlankLabelWarning_Title", resourceCulture);
            }
        }
        
        public static string Profiles_ChangePart_Continue_Button {
            get {
                return ResourceManager.GetString("Profiles_ChangePart_Continue_Button", resourceCulture);
            }
        }
        
        public static string Profiles_Do_Not_Show_Text {
            get {
                return ResourceManager.GetString("Profiles_Do_Not_Show_Text", resourceCulture);
            }
        }
        
        public static string Profiles_Error_DoesNotFitError {
            get {
                return ResourceManager.GetString("Profiles_Error_DoesNotFitError", resourceCulture);
            }
        }
        
        public static string Profiles_Error_DoesNotFitWarning {
            get {
                return ResourceManager.GetString("Profiles_Error_DoesNotFitWarning", resourceCulture);
            }
        }
        
        public static string Profiles_Error_LineCountChange {
            get {
                return ResourceManager.GetString("Profiles_Error_LineCountChange", resourceCulture);
            }
        }
        
        public static string Profiles_Error_UniqueLabels {
            get {
                return ResourceManager.GetString("Profiles_Error_UniqueLabels", resourceCulture);
            }
        }
        
        public static string Profiles_MatchingZones_Save_Warning {
            get {
                return ResourceManager.GetString("Profiles_MatchingZones_Save_Warning", resourceCulture);
            }
        }
        
        public static string Profiles_UniqueFormatting_Save_Warning {
            get {
                return ResourceManager.GetString("Profiles_UniqueFormatting_Save_Warning", resourceCulture);
            }
        }
        
        public static string Profiles_UniqueFormatting_Save_Warning_Continuation {
            get {
                return ResourceManager.GetString("Profiles_UniqueFormatting_Save_Warning_Continuation", resourceCulture);
            }
        }
        
        public static string ProfilesToolbar_ApplyingProfile {
            get {
                return ResourceManager.GetString("ProfilesToolbar_ApplyingProfile", resourceCulture);
            }
        }
        
        public static string QRErrorCorrectionLevel_H {
            get {
                return ResourceManager.GetString("QRErrorCorrectionLevel_H", resourceCulture);
            }
        }
        
        public static string QRErrorCorrectionLevel_L {
            get {
                return ResourceManager.GetString("QRErrorCorrectionLevel_L", resourceCulture);
            }
        }
        
        public static string QRErrorCorrectionLevel_M {
            get {
                return ResourceManager.GetString("QRErrorCorrectionLevel_M", resourceCulture);
            }
        }
        
        public static string QRErrorCorrectionLevel_Q {
            get {
                return ResourceManager.GetString("QRErrorCorrectionLevel_Q", resourceCulture);
            }
        }
        
        public static string Record_separator_block_mode_terminator {
            get {
                return ResourceManager.GetString("Record_separator_block-mode_terminator", resourceCulture);
            }
        }
        
        public static string RenameCategoryTooltip {
            get {
                return ResourceManager.GetString("RenameCategoryTooltip", resourceCulture);
            }
        }
        
        public static string RenameFilesConfirmation_FileAlreadyExists {
            get {
                return ResourceManager.GetString("RenameFilesConfirmation_FileAlreadyExists", resourceCulture);
            }
        }
        
        public static string RenameFilesConfirmation_InvalidExtension {
            get {
                return ResourceManager.GetString("RenameFilesConfirmation_InvalidExtension", resourceCulture);
            }
        }
        
        public static string ReplaceContentQuestion {
            get {
                return ResourceManager.GetString("ReplaceContentQuestion", resourceCulture);
            }
        }
        
        public static string Resources_ar_DZ {
            get {
                return ResourceManager.GetString("Resources_ar_DZ", resourceCulture);
            }
        }
        
        public static string Resources_bg {
            get {
                return ResourceManager.GetString("Resources_bg", resourceCulture);
            }
        }
        
        public static string Resources_cs {
            get {
                return ResourceManager.GetString("Resources_cs", resourceCulture);
            }
        }
        
        public static string Resources_da {
            get {
                return ResourceManager.GetString("Resources_da", resourceCulture);
            }
        }
        
        public static string Resources_de {
            get {
                return ResourceManager.GetString("Resources_de", resourceCulture);
            }
        }
        
        public static string Resources_en_GB {
            get {
                return ResourceManager.GetString("Resources_en_GB", resourceCulture);
            }
        }
        
        public static string Resources_es_ES {
            get {
                return ResourceManager.GetString("Resources_es_ES", resourceCulture);
            }
        }
        
        public static string Resources_et {
            get {
                return ResourceManager.GetString("Resources_et", resourceCulture);
            }
        }
        
        public static string Resources_fi {
            get {
                return ResourceManager.GetString("Resources_fi", resourceCulture);
            }
        }
        
        public static string Resources_fr_CA {
            get {
                return ResourceManager.GetString("Resources_fr_CA", resourceCulture);
            }
        }
        
        public static string Resources_fr_FR {
            get {
                return ResourceManager.GetString("Resources_fr_FR", resourceCulture);
            }
        }
        
        public static string Resources_gl_ES {
            get {
                return ResourceManager.GetString("Resources_gl_ES", resourceCulture);
            }
        }
        
        public static string Resources_hr {
            get {
                return ResourceManager.GetString("Resources_hr", resourceCulture);
            }
        }
        
        public static string Resources_hu {
            get {
                return ResourceManager.GetString("Resources_hu", resourceCulture);
            }
        }
        
        public static string Resources_it {
            get {
                return ResourceManager.GetString("Resources_it", resourceCulture);
            }
        }
        
        public static string Resources_ja {
            get {
                return ResourceManager.GetString("Resources_ja", resourceCulture);
            }
        }
        
        public static string Resources_ko {
            get {
                return ResourceManager.GetString("Resources_ko", resourceCulture);
            }
        }
        
        public static string Resources_nl {
            get {
                return ResourceManager.GetString("Resources_nl", resourceCulture);
            }
        }
        
        public static string Resources_no {
            get {
                return ResourceManager.GetString("Resources_no", resourceCulture);
            }
        }
        
        public static string Resources_pl {
            get {
                return ResourceManager.GetString("Resources_pl", resourceCulture);
            }
        }
        
        public static string Resources_pt_BR {
            get {
                return ResourceManager.GetString("Resources_pt_BR", resourceCulture);
            }
        }
        
        public static string Resources_pt_PT {
            get {
                return ResourceManager.GetString("Resources_pt_PT", resourceCulture);
            }
        }
        
        public static string Resources_ro {
            get {
                return ResourceManager.GetString("Resources_ro", resourceCulture);
            }
        }
        
        public static string Resources_ru {
            get {
                return ResourceManager.GetString("Resources_ru", resourceCulture);
            }
        }
        
        public static string Resources_sk {
            get {
                return ResourceManager.GetString("Resources_sk", resourceCulture);
            }
        }
        
        public static string Resources_sl {
            get {
                return ResourceManager.GetString("Resources_sl", resourceCulture);
            }
        }
        
        public static string Resources_sv {
            get {
                return ResourceManager.GetString("Resources_sv", resourceCulture);
            }
        }
        
        public static string Resources_tr {
            get {
                return ResourceManager.GetString("Resources_tr", resourceCulture);
            }
        }
        
        public static string Resources_vi {
            get {
                return ResourceManager.GetString("Resources_vi", resourceCulture);
            }
        }
        
        public static string Resources_zh_CN {
            get {
                return ResourceManager.GetString("Resources_zh_CN", resourceCulture);
            }
        }
        
        public static string Resources_zh_TW {
            get {
                return ResourceManager.GetString("Resources_zh_TW", resourceCulture);
            }
        }
        
        public static string ReversePrintingTooltip {
            get {
                return ResourceManager.GetString("ReversePrintingTooltip", resourceCulture);
            }
        }
        
        public static string RFID_Encoder {
            get {
                return ResourceManager.GetString("RFID_Encoder", resourceCulture);
            }
        }
        
        public static string RfidPartMismatch_Line1 {
            get {
                return ResourceManager.GetString("RfidPartMismatch_Line1", resourceCulture);
            }
        }
        
        public static string RfidPartMismatch_Line2 {
            get {
                return ResourceManager.GetString("RfidPartMismatch_Line2", resourceCulture);
            }
        }
        
        public static string RfidPartMismatch_Line3 {
            get {
                return ResourceManager.GetString("RfidPartMismatch_Line3", resourceCulture);
            }
        }
        
        public static string Save_InvalidName {
            get {
                return ResourceManager.GetString("Save_InvalidName", resourceCulture);
            }
        }
        
        public static string SaveControl_InvalidCharacters {
            get {
                return ResourceManager.GetString("SaveControl_InvalidCharacters", resourceCulture);
            }
        }
        
        public static string SaveControl_InvalidCharactersCloud {
            get {
                return ResourceManager.GetString("SaveControl_InvalidCharactersCloud", resourceCulture);
            }
        }
        
        public static string SaveControl_InvalidCharactersCloud1 {
            get {
                return ResourceManager.GetString("SaveControl_InvalidCharactersCloud1", resourceCulture);
            }
        }
        
        public static string SaveControl_LocationNotAvailable {
            get {
                return ResourceManager.GetString("SaveControl_LocationNotAvailable", resourceCulture);
            }
        }
        
        public static string SaveControl_NameCantBeSpaces {
            get {
                return ResourceManager.GetString("SaveControl_NameCantBeSpaces", resourceCulture);
            }
        }
        
        public static string SaveControl_NameTooLong {
            get {
                return ResourceManager.GetString("SaveControl_NameTooLong", resourceCulture);
            }
        }
        
        public static string SaveFileControl_AdditionalInformation {
            get {
                return ResourceManager.GetString("SaveFileControl_AdditionalInformation", resourceCulture);
            }
        }
        
        public static string SaveFileControl_AdditionalInformation_Template {
            get {
                return ResourceManager.GetString("SaveFileControl_AdditionalInformation_Template", resourceCulture);
            }
        }
        
        public static string SaveFileControl_AddLocation {
            get {
                return ResourceManager.GetString("SaveFileControl_AddLocation", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Area {
            get {
                return ResourceManager.GetString("SaveFileControl_Area", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Author {
            get {
                return ResourceManager.GetString("SaveFileControl_Author", resourceCulture);
            }
        }
        
        public static string SaveFileControl_SyranexCloud {
            get {
                return ResourceManager.GetString("SaveFileControl_SyranexCloud", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Categories {
            get {
                return ResourceManager.GetString("SaveFileControl_Categories", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Classifications {
            get {
                return ResourceManager.GetString("SaveFileControl_Classifications", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Classifications1 {
            get {
                return ResourceManager.GetString("SaveFileControl_Classifications1", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Equipment {
            get {
                return ResourceManager.GetString("SaveFileControl_Equipment", resourceCulture);
            }
        }
        
        public static string SaveFileControl_FileInfo {
            get {
                return ResourceManager.GetString("SaveFileControl_FileInfo", resourceCulture);
            }
        }
        
        public static string SaveFileControl_FileLocation {
            get {
                return ResourceManager.GetString("SaveFileControl_FileLocation", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Keywords {
            get {
                return ResourceManager.GetString("SaveFileControl_Keywords", resourceCulture);
            }
        }
        
        public static string SaveFileControl_LabelFilesAt {
            get {
                return ResourceManager.GetString("SaveFileControl_LabelFilesAt", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Name {
            get {
                return ResourceManager.GetString("SaveFileControl_Name", resourceCulture);
            }
        }
        
        public static string SaveFileControl_OnAddFileLocationClick_SelectLocationDescription {
            get {
                return ResourceManager.GetString("SaveFileControl_OnAddFileLocationClick_SelectLocationDescription", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Required {
            get {
                return ResourceManager.GetString("SaveFileControl_Required", resourceCulture);
            }
        }
        
        public static string SaveFileControl_SaveAs {
            get {
                return ResourceManager.GetString("SaveFileControl_SaveAs", resourceCulture);
            }
        }
        
        public static string SaveFileControl_SaveYourFileQuestion {
            get {
                return ResourceManager.GetString("SaveFileControl_SaveYourFileQuestion", resourceCulture);
            }
        }
        
        public static string SaveFileControl_SelectEquipment {
            get {
                return ResourceManager.GetString("SaveFileControl_SelectEquipment", resourceCulture);
            }
        }
        
        public static string SaveFileControl_SelectTemplate {
            get {
                return ResourceManager.GetString("SaveFileControl_SelectTemplate", resourceCulture);
            }
        }
        
        public static string SaveFileControl_Site {
            get {
                return ResourceManager.GetString("SaveFileControl_Site", resourceCulture);
            }
        }
        
        public static string SaveFileControl_TemplateFile {
            get {
                return ResourceManager.GetString("SaveFileControl_TemplateFile", resourceCulture);
            }
        }
    }
}
