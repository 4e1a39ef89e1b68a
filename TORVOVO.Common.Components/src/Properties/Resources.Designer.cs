namespace TORVOVO.Common.Components.Properties {
    public partial class Resources {
        
        public static string CounterToPrint_ReprintDescription {
            get {
                return ResourceManager.GetString("CounterToPrint_ReprintDescription", resourceCulture);
            }
        }
        
        public static string CounterToPrint_ReprintTitle {
            get {
                return ResourceManager.GetString("CounterToPrint_ReprintTitle", resourceCulture);
            }
        }
        
        public static string Create_Part_Profile {
            get {
                return ResourceManager.GetString("Create_Part_Profile", resourceCulture);
            }
        }
        
        public static string Create_Part_Profile_Description {
            get {
                return ResourceManager.GetString("Create_Part_Profile_Description", resourceCulture);
            }
        }
        
        public static string CustomAppControl_NewLabelDefaultName {
            get {
                return ResourceManager.GetString("CustomAppControl_NewLabelDefaultName", resourceCulture);
            }
        }

        public static string CustomDateFormat_Clear {
            get {
                return ResourceManager.GetString("CustomDateFormat_Clear", resourceCulture);
            }
        }

        public static string CustomDateFormat_Clear1 {
            get {
                return ResourceManager.GetString("CustomDateFormat_Clear1", resourceCulture);
            }
        }

        public static string CustomDateFormat_Date {
            get {
                return ResourceManager.GetString("CustomDateFormat_Date", resourceCulture);
            }
        }

        public static string CustomDateFormat_Date1 {
            get {
                return ResourceManager.GetString("CustomDateFormat_Date1", resourceCulture);
            }
        }

        public static string CustomDateFormat_Save {
            get {
                return ResourceManager.GetString("CustomDateFormat_Save", resourceCulture);
            }
        }

        public static string CustomDateFormat_Save1 {
            get {
                return ResourceManager.GetString("CustomDateFormat_Save1", resourceCulture);
            }
        }

        public static string CustomDateFormat_Time {
            get {
                return ResourceManager.GetString("CustomDateFormat_Time", resourceCulture);
            }
        }

        public static string CustomDateFormat_Time1 {
            get {
                return ResourceManager.GetString("CustomDateFormat_Time1", resourceCulture);
            }
        }
        
        public static string CutCommand_CutAllObjects {
            get {
                return ResourceManager.GetString("CutCommand_CutAllObjects", resourceCulture);
            }
        }
        
        public static string CutCommand_CutSelectedObject {
            get {
                return ResourceManager.GetString("CutCommand_CutSelectedObject", resourceCulture);
            }
        }
        
        public static string CutCommand_Description {
            get {
                return ResourceManager.GetString("CutCommand_Description", resourceCulture);
            }
        }
        
        public static string CutCommand_Title {
            get {
                return ResourceManager.GetString("CutCommand_Title", resourceCulture);
            }
        }
        
        public static string CuttingOptionsSettingControl_CuttingOptionsHeader {
            get {
                return ResourceManager.GetString("CuttingOptionsSettingControl_CuttingOptionsHeader", resourceCulture);
            }
        }
        
        public static string DataBoundObject_SPCButton_Disabled_ToolTip {
            get {
                return ResourceManager.GetString("DataBoundObject_SPCButton_Disabled_ToolTip", resourceCulture);
            }
        }
        
        public static string DataBoundObject_SPCButton_Enabled_ToolTip {
            get {
                return ResourceManager.GetString("DataBoundObject_SPCButton_Enabled_ToolTip", resourceCulture);
            }
        }
        
        public static string DataElementType_Barcode {
            get {
                return ResourceManager.GetString("DataElementType_Barcode", resourceCulture);
            }
        }
        
        public static string DataElementType_Graphic {
            get {
                return ResourceManager.GetString("DataElementType_Graphic", resourceCulture);
            }
        }
        
        public static string DataElementType_Text {
            get {
                return ResourceManager.GetString("DataElementType_Text", resourceCulture);
            }
        }

        public static string DataSourcesControl_Details {
            get {
                return ResourceManager.GetString("DataSourcesControl_Details", resourceCulture);
            }
        }

        public static string DataSourcesControl_End {
            get {
                return ResourceManager.GetString("DataSourcesControl_End", resourceCulture);
            }
        }

        public static string DataSourcesControl_Objects {
            get {
                return ResourceManager.GetString("DataSourcesControl_Objects", resourceCulture);
            }
        }

        public static string DataSourcesControl_Source {
            get {
                return ResourceManager.GetString("DataSourcesControl_Source", resourceCulture);
            }
        }

        public static string DataSourcesTab_AdvancedSequence {
            get {
                return ResourceManager.GetString("DataSourcesTab_AdvancedSequence", resourceCulture);
            }
        }

        public static string DataSourcesTab_Sequence {
            get {
                return ResourceManager.GetString("DataSourcesTab_Sequence", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_DataSourceFileNotFound {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_DataSourceFileNotFound", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_DataSourceIsNotAvailable {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_DataSourceIsNotAvailable", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_InvalidDataSourceFileExtension {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_InvalidDataSourceFileExtension", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_InvalidDataSourceFileFormat {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_InvalidDataSourceFileFormat", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_ValueCannotBeEmpty {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_ValueCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string DataSourceValidator_Validate_ValueCannotBeNull {
            get {
                return ResourceManager.GetString("DataSourceValidator_Validate_ValueCannotBeNull", resourceCulture);
            }
        }
        
        public static string DefaultLabelFileExtension {
            get {
                return ResourceManager.GetString("DefaultLabelFileExtension", resourceCulture);
            }
        }
        
        public static string DeleteButton {
            get {
                return ResourceManager.GetString("DeleteButton", resourceCulture);
            }
        }
        
        public static string DeleteCategoriesTooltip {
            get {
                return ResourceManager.GetString("DeleteCategoriesTooltip", resourceCulture);
            }
        }
        
        public static string DeleteCommand_Cancel {
            get {
                return ResourceManager.GetString("DeleteCommand_Cancel", resourceCulture);
            }
        }
        
        public static string DeleteCommand_DeleteAllObjects {
            get {
                return ResourceManager.GetString("DeleteCommand_DeleteAllObjects", resourceCulture);
            }
        }
        
        public static string DeleteCommand_DeleteSelectedObjects {
            get {
                return ResourceManager.GetString("DeleteCommand_DeleteSelectedObjects", resourceCulture);
            }
        }
        
        public static string DeleteCommand_Description {
            get {
                return ResourceManager.GetString("DeleteCommand_Description", resourceCulture);
            }
        }
        
        public static string DeleteCommand_Description_AllOrNothing {
            get {
                return ResourceManager.GetString("DeleteCommand_Description_AllOrNothing", resourceCulture);
            }
        }

        public static string DeleteCommand_HR_Description {
            get {
                return ResourceManager.GetString("DeleteCommand_HR_Description", resourceCulture);
            }
        }

        public static string DeleteCommand_Title {
            get {
                return ResourceManager.GetString("DeleteCommand_Title", resourceCulture);
            }
        }
        
        public static string DeleteFileConfirmation {
            get {
                return ResourceManager.GetString("DeleteFileConfirmation", resourceCulture);
            }
        }
        
        public static string DeleteFilesConfirmation {
            get {
                return ResourceManager.GetString("DeleteFilesConfirmation", resourceCulture);
            }
        }
        
        public static string DesignOnlyPrinter_OpenTemplateFileWarningMessage {
            get {
                return ResourceManager.GetString("DesignOnlyPrinter_OpenTemplateFileWarningMessage", resourceCulture);
            }
        }
        
        public static string DesignOnlyPrinter_WarningMessage {
            get {
                return ResourceManager.GetString("DesignOnlyPrinter_WarningMessage", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_CutLabel {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_CutLabel", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_DirectPrintSettings {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_DirectPrintSettings", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_EndJob {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_EndJob", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_EndLabel {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_EndLabel", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_Never {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_Never", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_PrintToFile {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_PrintToFile", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_PrintToPrinter {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_PrintToPrinter", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_SendToBatchPrint {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_SendToBatchPrint", resourceCulture);
            }
        }

        public static string DirectPrintSettingsControl_WhereToPrint {
            get {
                return ResourceManager.GetString("DirectPrintSettingsControl_WhereToPrint", resourceCulture);
            }
        }

        public static string DuplicateFiles_CopyOf {
            get {
                return ResourceManager.GetString("DuplicateFiles_CopyOf", resourceCulture);
            }
        }

        public static string EditGraphic_SettingsApplied {
            get {
                return ResourceManager.GetString("EditGraphic_SettingsApplied", resourceCulture);
            }
        }

        public static string EditGraphic_SettingsReverted {
            get {
                return ResourceManager.GetString("EditGraphic_SettingsReverted", resourceCulture);
            }
        }

        public static string EditGraphic_TemplateTooltip {
            get {
                return ResourceManager.GetString("EditGraphic_TemplateTooltip", resourceCulture);
            }
        }

        public static string EditGraphicDialog_AdditionalSettings {
            get {
                return ResourceManager.GetString("EditGraphicDialog_AdditionalSettings", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_AdditionalSettings_BlackWhite {
            get {
                return ResourceManager.GetString("EditGraphicDialog_AdditionalSettings_BlackWhite", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_AdditionalSettings_Brightness {
            get {
                return ResourceManager.GetString("EditGraphicDialog_AdditionalSettings_Brightness", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_AdditionalSettings_Contrast {
            get {
                return ResourceManager.GetString("EditGraphicDialog_AdditionalSettings_Contrast", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_EditGraphicsWarning {
            get {
                return ResourceManager.GetString("EditGraphicDialog_EditGraphicsWarning", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_EditGraphicTitle {
            get {
                return ResourceManager.GetString("EditGraphicDialog_EditGraphicTitle", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_PhotoMode {
            get {
                return ResourceManager.GetString("EditGraphicDialog_PhotoMode", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_PhotoModeDescription {
            get {
                return ResourceManager.GetString("EditGraphicDialog_PhotoModeDescription", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_Reset {
            get {
                return ResourceManager.GetString("EditGraphicDialog_Reset", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_SelectEditMode {
            get {
                return ResourceManager.GetString("EditGraphicDialog_SelectEditMode", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_SimpleMode {
            get {
                return ResourceManager.GetString("EditGraphicDialog_SimpleMode", resourceCulture);
            }
        }
        
        public static string EditGraphicDialog_SimpleModeDescription {
            get {
                return ResourceManager.GetString("EditGraphicDialog_SimpleModeDescription", resourceCulture);
            }
        }
        
        public static string EditorError_Barcode {
            get {
                return ResourceManager.GetString("EditorError_Barcode", resourceCulture);
            }
        }
        
        public static string EditorError_Barcode1 {
            get {
                return ResourceManager.GetString("EditorError_Barcode1", resourceCulture);
            }
        }
        
        public static string EditorError_FilePathNotFoundOrInvalid {
            get {
                return ResourceManager.GetString("EditorError_FilePathNotFoundOrInvalid", resourceCulture);
            }
        }
        
        public static string EditorError_GraphicCorruptOrInvalid {
            get {
                return ResourceManager.GetString("EditorError_GraphicCorruptOrInvalid", resourceCulture);
            }
        }
        
        public static string EditorError_GraphicNotFound {
            get {
                return ResourceManager.GetString("EditorError_GraphicNotFound", resourceCulture);
            }
        }
        
        public static string EditorError_Image {
            get {
                return ResourceManager.GetString("EditorError_Image", resourceCulture);
            }
        }
        
        public static string EditorError_Image1 {
            get {
                return ResourceManager.GetString("EditorError_Image1", resourceCulture);
            }
        }
        
        public static string EditorError_InvalidBarcodeData {
            get {
                return ResourceManager.GetString("EditorError_InvalidBarcodeData", resourceCulture);
            }
        }
        
        public static string EditorError_InvalidBarcodeData1 {
            get {
                return ResourceManager.GetString("EditorError_InvalidBarcodeData1", resourceCulture);
            }
        }
        
        public static string EditorError_Line {
            get {
                return ResourceManager.GetString("EditorError_Line", resourceCulture);
            }
        }
        
        public static string EditorError_Line1 {
            get {
                return ResourceManager.GetString("EditorError_Line1", resourceCulture);
            }
        }
        
        public static string EditorError_NotInPrintableZone {
            get {
                return ResourceManager.GetString("EditorError_NotInPrintableZone", resourceCulture);
            }
        }
        
        public static string EditorError_NotInPrintableZone1 {
            get {
                return ResourceManager.GetString("EditorError_NotInPrintableZone1", resourceCulture);
            }
        }
        
        public static string EditorError_Polyline {
            get {
                return ResourceManager.GetString("EditorError_Polyline", resourceCulture);
            }
        }
        
        public static string EditorError_Polyline1 {
            get {
                return ResourceManager.GetString("EditorError_Polyline1", resourceCulture);
            }
        }
        
        public static string EditorError_Rectangle {
            get {
                return ResourceManager.GetString("EditorError_Rectangle", resourceCulture);
            }
        }
        
        public static string EditorError_Rectangle1 {
            get {
                return ResourceManager.GetString("EditorError_Rectangle1", resourceCulture);
            }
        }
        
        public static string EditorError_Text {
            get {
                return ResourceManager.GetString("EditorError_Text", resourceCulture);
            }
        }
        
        public static string EditorError_Text1 {
            get {
                return ResourceManager.GetString("EditorError_Text1", resourceCulture);
            }
        }
        
        public static string End_of_transmission_not_the_same_as_ETB {
            get {
                return ResourceManager.GetString("End_of_transmission_not_the_same_as_ETB", resourceCulture);
            }
        }
        
        public static string ErrFileInUseTitle {
            get {
                return ResourceManager.GetString("ErrFileInUseTitle", resourceCulture);
            }
        }
        
        public static string ErrFileIsCorrupt {
            get {
                return ResourceManager.GetString("ErrFileIsCorrupt", resourceCulture);
            }
        }
        
        public static string ErrFileIsCorruptTitle {
            get {
                return ResourceManager.GetString("ErrFileIsCorruptTitle", resourceCulture);
            }
        }
        
        public static string ErrFileIsLocked {
            get {
                return ResourceManager.GetString("ErrFileIsLocked", resourceCulture);
            }
        }
        
        public static string ErrFileNotSupported {
            get {
                return ResourceManager.GetString("ErrFileNotSupported", resourceCulture);
            }
        }
        
        public static string errGraphicsModeNotSupported {
            get {
                return ResourceManager.GetString("errGraphicsModeNotSupported", resourceCulture);
            }
        }
        
        public static string ErrInvalidFilePartNotFound {
            get {
                return ResourceManager.GetString("ErrInvalidFilePartNotFound", resourceCulture);
            }
        }
        
        public static string errLineModeNotSupported {
            get {
                return ResourceManager.GetString("errLineModeNotSupported", resourceCulture);
            }
        }
        
        public static string ErrOpenLabelFile {
            get {
                return ResourceManager.GetString("ErrOpenLabelFile", resourceCulture);
            }
        }
        
        public static string Error_ContactSupport {
            get {
                return ResourceManager.GetString("Error_ContactSupport", resourceCulture);
            }
        }
        
        public static string Error_FileCouldNotBeRead {
            get {
                return ResourceManager.GetString("Error_FileCouldNotBeRead", resourceCulture);
            }
        }
        
        public static string Error_JsonData {
            get {
                return ResourceManager.GetString("Error_JsonData", resourceCulture);
            }
        }
        
        public static string Error_NoDataObjectInJson {
            get {
                return ResourceManager.GetString("Error_NoDataObjectInJson", resourceCulture);
            }
        }
        
        public static string Error_RestoreFile {
            get {
                return ResourceManager.GetString("Error_RestoreFile", resourceCulture);
            }
        }
        
        public static string ErrSavingFile {
            get {
                return ResourceManager.GetString("ErrSavingFile", resourceCulture);
            }
        }
        
        public static string ErrSavingFile1 {
            get {
                return ResourceManager.GetString("ErrSavingFile1", resourceCulture);
            }
        }
        
        public static string ExcelImportOptionsControl_Error_InvalidFileFormat {
            get {
                return ResourceManager.GetString("ExcelImportOptionsControl_Error_InvalidFileFormat", resourceCulture);
            }
        }
        
        public static string ExtensionManipulateDesign_ApplyingData {
            get {
                return ResourceManager.GetString("ExtensionManipulateDesign_ApplyingData", resourceCulture);
            }
        }
        
        public static string ExtensionManipulateDesign_EvaluatingData {
            get {
                return ResourceManager.GetString("ExtensionManipulateDesign_EvaluatingData", resourceCulture);
            }
        }
        
        public static string ExtensionManipulateDesign_UpdatingData {
            get {
                return ResourceManager.GetString("ExtensionManipulateDesign_UpdatingData", resourceCulture);
            }
        }
        
        public static string ExtensionSequenceText {
            get {
                return ResourceManager.GetString("ExtensionSequenceText", resourceCulture);
            }
        }
        
        public static string ExtrasToolbar_GetExtrasButton {
            get {
                return ResourceManager.GetString("ExtrasToolbar_GetExtrasButton", resourceCulture);
            }
        }
        
        public static string ExtrasToolbar_GetInTheAppCenterTitle {
            get {
                return ResourceManager.GetString("ExtrasToolbar_GetInTheAppCenterTitle", resourceCulture);
            }
        }
        
        public static string ExtrasToolbar_GetInTheAppStoreTitle {
            get {
                return ResourceManager.GetString("ExtrasToolbar_GetInTheAppStoreTitle", resourceCulture);
            }
        }
        
        public static string ExtrasToolbar_LabelingExtrasSubtitle {
            get {
                return ResourceManager.GetString("ExtrasToolbar_LabelingExtrasSubtitle", resourceCulture);
            }
        }
        
        public static string ExtrasToolbar_LabelingExtrasTemplateEditorSubtitle {
            get {
                return ResourceManager.GetString("ExtrasToolbar_LabelingExtrasTemplateEditorSubtitle", resourceCulture);
            }
        }
        
        public static string EyedropperTooltip {
            get {
                return ResourceManager.GetString("EyedropperTooltip", resourceCulture);
            }
        }
        
        public static string FileDataManager_DefaultLocationTitle {
            get {
                return ResourceManager.GetString("FileDataManager_DefaultLocationTitle", resourceCulture);
            }
        }
        
        public static string FileDIalogFilter_AllFiles {
            get {
                return ResourceManager.GetString("FileDIalogFilter_AllFiles", resourceCulture);
            }
        }
        
        public static string FileDIalogFilter_AllFiles1 {
            get {
                return ResourceManager.GetString("FileDIalogFilter_AllFiles1", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFiles", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFiles_LabelMark5And6 {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFiles_LabelMark5And6", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFiles_LabelMarkFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFiles_LabelMarkFiles", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFiles_LabelMarkFilesIncludingTemplateFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFiles_LabelMarkFilesIncludingTemplateFiles" +
                        "", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFilesTemplates {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFilesTemplates", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_SyranexWorkstationFilesTemplates1 {
            get {
                return ResourceManager.GetString("FileDialogFilter_SyranexWorkstationFilesTemplates1", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_LabelMarkFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_LabelMarkFiles", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_LabelMarkFilesTemplates {
            get {
                return ResourceManager.GetString("FileDialogFilter_LabelMarkFilesTemplates", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_LabelMarkFilesTemplates1 {
            get {
                return ResourceManager.GetString("FileDialogFilter_LabelMarkFilesTemplates1", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_MarkwareFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_MarkwareFiles", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_MarkwareTemplateFiles {
            get {
                return ResourceManager.GetString("FileDialogFilter_MarkwareTemplateFiles", resourceCulture);
            }
        }
        
        public static string FileDialogFilter_TextDocuments {
            get {
                return ResourceManager.GetString("FileDialogFilter_TextDocuments", resourceCulture);
            }
        }
        
        public static string FileExtension_BWP {
            get {
                return ResourceManager.GetString("FileExtension_BWP", resourceCulture);
            }
        }
        
        public static string FileExtension_VELMENIX {
            get {
                return ResourceManager.GetString("FileExtension_VELMENIX", resourceCulture);
            }
        }
        
        public static string FileExtension_BWT {
            get {
                return ResourceManager.GetString("FileExtension_BWT", resourceCulture);
            }
        }
        
        public static string FileExtension_IPP {
            get {
                return ResourceManager.GetString("FileExtension_IPP", resourceCulture);
            }
        }
        
        public static string FileExtension_JPG {
            get {
                return ResourceManager.GetString("FileExtension_JPG", resourceCulture);
            }
        }
        
        public static string FileExtension_JPG1 {
            get {
                return ResourceManager.GetString("FileExtension_JPG1", resourceCulture);
            }
        }
        
        public static string FileExtension_L6F {
            get {
                return ResourceManager.GetString("FileExtension_L6F", resourceCulture);
            }
        }
        
        public static string FileExtension_MW {
            get {
                return ResourceManager.GetString("FileExtension_MW", resourceCulture);
            }
        }
        
        public static string FileExtension_PRN {
            get {
                return ResourceManager.GetString("FileExtension_PRN", resourceCulture);
            }
        }
        
        public static string FileExtension_TXT {
            get {
                return ResourceManager.GetString("FileExtension_TXT", resourceCulture);
            }
        }
        
        public static string FileFilter_AllFiles {
            get {
                return ResourceManager.GetString("FileFilter_AllFiles", resourceCulture);
            }
        }
        
        public static string FileFilter_AllSupportedFormats {
            get {
                return ResourceManager.GetString("FileFilter_AllSupportedFormats", resourceCulture);
            }
        }
        
        public static string FindAndReplace_CaseSensitive {
            get {
                return ResourceManager.GetString("FindAndReplace_CaseSensitive", resourceCulture);
            }
        }
        
        public static string FindAndReplace_Find {
            get {
                return ResourceManager.GetString("FindAndReplace_Find", resourceCulture);
            }
        }
        
        public static string FindAndReplace_FindNext {
            get {
                return ResourceManager.GetString("FindAndReplace_FindNext", resourceCulture);
            }
        }
        
        public static string FindAndReplace_FindPrevious {
            get {
                return ResourceManager.GetString("FindAndReplace_FindPrevious", resourceCulture);
            }
        }
        
        public static string FindAndReplace_Replace {
            get {
                return ResourceManager.GetString("FindAndReplace_Replace", resourceCulture);
            }
        }
        
        public static string FindAndReplace_ReplaceAll {
            get {
                return ResourceManager.GetString("FindAndReplace_ReplaceAll", resourceCulture);
            }
        }
        
        public static string FindAndReplace_ReplaceNext {
            get {
                return ResourceManager.GetString("FindAndReplace_ReplaceNext", resourceCulture);
            }
        }
        
        public static string FindAndReplace_ReplacePrevious {
            get {
                return ResourceManager.GetString("FindAndReplace_ReplacePrevious", resourceCulture);
            }
        }
        
        public static string FindAndReplace_Title {
            get {
                return ResourceManager.GetString("FindAndReplace_Title", resourceCulture);
            }
        }
        
        public static string Full_Color_Not_Supported {
            get {
                return ResourceManager.GetString("Full_Color_Not_Supported", resourceCulture);
            }
        }
        
        public static string GenerateDesignFileStep_TemplateOverridePartInfoMismatchErrorMessage {
            get {
                return ResourceManager.GetString("GenerateDesignFileStep_TemplateOverridePartInfoMismatchErrorMessage", resourceCulture);
            }
        }
        
        public static string GenerateName_Barcode {
            get {
                return ResourceManager.GetString("GenerateName_Barcode", resourceCulture);
            }
        }
        
        public static string GenerateName_DateTime {
            get {
                return ResourceManager.GetString("GenerateName_DateTime", resourceCulture);
            }
        }
        
        public static string GenerateName_Graphic {
            get {
                return ResourceManager.GetString("GenerateName_Graphic", resourceCulture);
            }
        }
        
        public static string GenerateName_MustBeUnique {
            get {
                return ResourceManager.GetString("GenerateName_MustBeUnique", resourceCulture);
            }
        }
        
        public static string GenerateName_Text {
            get {
                return ResourceManager.GetString("GenerateName_Text", resourceCulture);
            }
        }
        
        public static string GeometryOutsideOfBoundsEditorError_CantFixCaption {
            get {
                return ResourceManager.GetString("GeometryOutsideOfBoundsEditorError_CantFixCaption", resourceCulture);
            }
        }
        
        public static string GeometryOutsideOfBoundsEditorError_CantFixCaption1 {
            get {
                return ResourceManager.GetString("GeometryOutsideOfBoundsEditorError_CantFixCaption1", resourceCulture);
            }
        }
        
        public static string GeometryOutsideOfBoundsEditorError_FixCaption {
            get {
                return ResourceManager.GetString("GeometryOutsideOfBoundsEditorError_FixCaption", resourceCulture);
            }
        }
        
        public static string GeometryOutsideOfBoundsEditorError_FixCaption1 {
            get {
                return ResourceManager.GetString("GeometryOutsideOfBoundsEditorError_FixCaption1", resourceCulture);
            }
        }
        
        public static string GraphicControl_AllRegulatoryStandards {
            get {
                return ResourceManager.GetString("GraphicControl_AllRegulatoryStandards", resourceCulture);
            }
        }
        
        public static string GraphicDialog_Graphics {
            get {
                return ResourceManager.GetString("GraphicDialog_Graphics", resourceCulture);
            }
        }
        
        public static string GraphicDialog_ImageFilter {
            get {
                return ResourceManager.GetString("GraphicDialog_ImageFilter", resourceCulture);
            }
        }
        
        public static string GraphicDialog_ImageFilter_NoVectorGraphics {
            get {
                return ResourceManager.GetString("GraphicDialog_ImageFilter_NoVectorGraphics", resourceCulture);
            }
        }
        
        public static string GraphicPropertiesTab_EditGraphic {
            get {
                return ResourceManager.GetString("GraphicPropertiesTab_EditGraphic", resourceCulture);
            }
        }
        
        public static string GraphicsControl_Browse {
            get {
                return ResourceManager.GetString("GraphicsControl_Browse", resourceCulture);
            }
        }
        
        public static string GraphicsControl_Cancel {
            get {
                return ResourceManager.GetString("GraphicsControl_Cancel", resourceCulture);
            }
        }
        
        public static string GraphicsControl_Categories {
            get {
                return ResourceManager.GetString("GraphicsControl_Categories", resourceCulture);
            }
        }
        
        public static string GraphicsControl_CategoryHeader {
            get {
                return ResourceManager.GetString("GraphicsControl_CategoryHeader", resourceCulture);
            }
        }
        
        public static string GraphicsControl_CollapseAll {
            get {
                return ResourceManager.GetString("GraphicsControl_CollapseAll", resourceCulture);
            }
        }
        
        public static string GraphicsControl_DisabledCategoriesTooltipMessage {
            get {
                return ResourceManager.GetString("GraphicsControl_DisabledCategoriesTooltipMessage", resourceCulture);
            }
        }
        
        public static string GraphicsControl_ExpandAll {
            get {
                return ResourceManager.GetString("GraphicsControl_ExpandAll", resourceCulture);
            }
        }
        
        public static string GraphicsControl_FilterAllSubCategories {
            get {
                return ResourceManager.GetString("GraphicsControl_FilterAllSubCategories", resourceCulture);
            }
        }
        
        public static string GraphicsControl_Header {
            get {
                return ResourceManager.GetString("GraphicsControl_Header", resourceCulture);
            }
        }
        
        public static string GraphicsControl_LanguageFilterBy {
            get {
                return ResourceManager.GetString("GraphicsControl_LanguageFilterBy", resourceCulture);
            }
        }
        
        public static string GraphicsControl_LargeFile_Warning {
            get {
                return ResourceManager.GetString("GraphicsControl_LargeFile_Warning", resourceCulture);
            }
        }
        
        public static string GraphicsControl_NoRegulatoryStandardResults {
            get {
                return ResourceManager.GetString("GraphicsControl_NoRegulatoryStandardResults", resourceCulture);
            }
        }
        
        public static string GraphicsControl_NoSearchResults {
            get {
                return ResourceManager.GetString("GraphicsControl_NoSearchResults", resourceCulture);
            }
        }
        
        public static string GraphicsControl_RecentGraphics {
            get {
                return ResourceManager.GetString("GraphicsControl_RecentGraphics", resourceCulture);
            }
        }
        
        public static string GraphicsControl_SearchHeader {
            get {
                return ResourceManager.GetString("GraphicsControl_SearchHeader", resourceCulture);
            }
        }
        
        public static string GraphicsControl_ShowGraphics_CheckBox {
            get {
                return ResourceManager.GetString("GraphicsControl_ShowGraphics_CheckBox", resourceCulture);
            }
        }
        
        public static string GraphicSubcategoryDropDown_Subcategory {
            get {
                return ResourceManager.GetString("GraphicSubcategoryDropDown_Subcategory", resourceCulture);
            }
        }
    }
}
