namespace TORVOVO.Common.Components.Properties {
    public partial class Resources {
        
        public static string SaveFileControl_TemplateFileInfo {
            get {
                return ResourceManager.GetString("SaveFileControl_TemplateFileInfo", resourceCulture);
            }
        }
        
        public static string SaveFileControl_TemplateFilesAt {
            get {
                return ResourceManager.GetString("SaveFileControl_TemplateFilesAt", resourceCulture);
            }
        }
        
        public static string SaveFileControl_TemplateInfo {
            get {
                return ResourceManager.GetString("SaveFileControl_TemplateInfo", resourceCulture);
            }
        }
        
        public static string SaveFileControl_ToolTip {
            get {
                return ResourceManager.GetString("SaveFileControl_ToolTip", resourceCulture);
            }
        }
        
        public static string SaveFileControl_ToolTip1 {
            get {
                return ResourceManager.GetString("SaveFileControl_ToolTip1", resourceCulture);
            }
        }
        
        public static string SaveFileControl_UPPERCASE_Save {
            get {
                return ResourceManager.GetString("SaveFileControl_UPPERCASE_Save", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_Author {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_Author", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_Comments {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_Comments", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_DataPreview {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_DataPreview", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_Elements {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_Elements", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderColumn {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderColumn", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderColumn1 {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderColumn1", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderEnd {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderEnd", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderPriority {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderPriority", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderStart {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderStart", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderStep {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderStep", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_HeaderType {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_HeaderType", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_LabelLayout {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_LabelLayout", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_LabelOrder {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_LabelOrder", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_NumberOfCopies {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_NumberOfCopies", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_NumberOfLabels {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_NumberOfLabels", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_ObjectType {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_ObjectType", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_Prefix {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_Prefix", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_SelectedColumns {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_SelectedColumns", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_SelectedTable {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_SelectedTable", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_SourceLocation {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_SourceLocation", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_Suffix {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_Suffix", resourceCulture);
            }
        }
        
        public static string SchemeFileViewControl_VerticalLabelsDown {
            get {
                return ResourceManager.GetString("SchemeFileViewControl_VerticalLabelsDown", resourceCulture);
            }
        }
        
        public static string SelectedFields_NoObjectsSelected {
            get {
                return ResourceManager.GetString("SelectedFields_NoObjectsSelected", resourceCulture);
            }
        }
        
        public static string SelectedFields_Rearrange {
            get {
                return ResourceManager.GetString("SelectedFields_Rearrange", resourceCulture);
            }
        }
        
        public static string SelectedFields_SelectObjectFromLabel {
            get {
                return ResourceManager.GetString("SelectedFields_SelectObjectFromLabel", resourceCulture);
            }
        }
        
        public static string SelectedFields_Title {
            get {
                return ResourceManager.GetString("SelectedFields_Title", resourceCulture);
            }
        }
        
        public static string SelectJobDialog_Cancel {
            get {
                return ResourceManager.GetString("SelectJobDialog_Cancel", resourceCulture);
            }
        }
        
        public static string SelectJobDialog_Header {
            get {
                return ResourceManager.GetString("SelectJobDialog_Header", resourceCulture);
            }
        }
        
        public static string SelectJobDialog_Ok {
            get {
                return ResourceManager.GetString("SelectJobDialog_Ok", resourceCulture);
            }
        }
        
        public static string SelectLabelPartControl_NotAvailableFor {
            get {
                return ResourceManager.GetString("SelectLabelPartControl_NotAvailableFor", resourceCulture);
            }
        }
        
        public static string SelectLabelPartControl_OneSidedSleeve {
            get {
                return ResourceManager.GetString("SelectLabelPartControl_OneSidedSleeve", resourceCulture);
            }
        }
        
        public static string SelectLabelPartControl_Terminal_Block {
            get {
                return ResourceManager.GetString("SelectLabelPartControl_Terminal_Block", resourceCulture);
            }
        }
        
        public static string SelectLabelPartControl_TwoSidedSleeve {
            get {
                return ResourceManager.GetString("SelectLabelPartControl_TwoSidedSleeve", resourceCulture);
            }
        }
        
        public static string SelectPrinterControl_NoAvailablePrintersForUse {
            get {
                return ResourceManager.GetString("SelectPrinterControl_NoAvailablePrintersForUse", resourceCulture);
            }
        }
        
        public static string SelectPrinterControl_SelectPrinter {
            get {
                return ResourceManager.GetString("SelectPrinterControl_SelectPrinter", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialogTitle {
            get {
                return ResourceManager.GetString("SelectTemplateDialogTitle", resourceCulture);
            }
        }
        
        public static string SelectTemplateDialogTitle1 {
            get {
                return ResourceManager.GetString("SelectTemplateDialogTitle1", resourceCulture);
            }
        }
        
        public static string SelectTemplateFileDialogFilter {
            get {
                return ResourceManager.GetString("SelectTemplateFileDialogFilter", resourceCulture);
            }
        }
        
        public static string SelectTemplateFileDialogFilter1 {
            get {
                return ResourceManager.GetString("SelectTemplateFileDialogFilter1", resourceCulture);
            }
        }
        
        public static string SelectTemplateFileDialogTitle {
            get {
                return ResourceManager.GetString("SelectTemplateFileDialogTitle", resourceCulture);
            }
        }
        
        public static string SelectTemplateFileDialogTitle1 {
            get {
                return ResourceManager.GetString("SelectTemplateFileDialogTitle1", resourceCulture);
            }
        }
        
        public static string SendToBatchPrint_BatchPrint {
            get {
                return ResourceManager.GetString("SendToBatchPrint_BatchPrint", resourceCulture);
            }
        }
        
        public static string SendToBatchPrint_EmptyJobs {
            get {
                return ResourceManager.GetString("SendToBatchPrint_EmptyJobs", resourceCulture);
            }
        }
        
        public static string Sequence_SubType_Description {
            get {
                return ResourceManager.GetString("Sequence_SubType_Description", resourceCulture);
            }
        }
        
        public static string SequenceSettingsControl_StartHeader {
            get {
                return ResourceManager.GetString("SequenceSettingsControl_StartHeader", resourceCulture);
            }
        }
        
        public static string SequenceSettingsControl_StepHeader {
            get {
                return ResourceManager.GetString("SequenceSettingsControl_StepHeader", resourceCulture);
            }
        }
        
        public static string SequenceSettingsControl_TypeHeader {
            get {
                return ResourceManager.GetString("SequenceSettingsControl_TypeHeader", resourceCulture);
            }
        }
        
        public static string SideToPrintControl {
            get {
                return ResourceManager.GetString("SideToPrintControl", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_BothSides {
            get {
                return ResourceManager.GetString("SideToPrintControl_BothSides", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_LowerPrintheadDisabled {
            get {
                return ResourceManager.GetString("SideToPrintControl_LowerPrintheadDisabled", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_LowerPrintheadDisabled_Tooltip {
            get {
                return ResourceManager.GetString("SideToPrintControl_LowerPrintheadDisabled_Tooltip", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side1Description {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side1Description", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side1Title {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side1Title", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side2ReversedDescription {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side2ReversedDescription", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side2ReversedTitle {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side2ReversedTitle", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side2StandartDescription {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side2StandartDescription", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_Side2StandartTitle {
            get {
                return ResourceManager.GetString("SideToPrintControl_Side2StandartTitle", resourceCulture);
            }
        }
        
        public static string SideToPrintControl_SideToPrint {
            get {
                return ResourceManager.GetString("SideToPrintControl_SideToPrint", resourceCulture);
            }
        }
        
        public static string SizeTextConverter_MIllimeterShortForm {
            get {
                return ResourceManager.GetString("SizeTextConverter_MIllimeterShortForm", resourceCulture);
            }
        }
        
        public static string StartEndValueRule_Validateion_ContainsInvalidSequenceChar {
            get {
                return ResourceManager.GetString("StartEndValueRule_Validateion_ContainsInvalidSequenceChar", resourceCulture);
            }
        }
        
        public static string StartEndValueRule_ValueCannotBeNull {
            get {
                return ResourceManager.GetString("StartEndValueRule_ValueCannotBeNull", resourceCulture);
            }
        }
        
        public static string Store_Print_Job_btn {
            get {
                return ResourceManager.GetString("Store_Print_Job_btn", resourceCulture);
            }
        }
        
        public static string Store_Print_Job_btn_lowercase {
            get {
                return ResourceManager.GetString("Store_Print_Job_btn_lowercase", resourceCulture);
            }
        }
        
        public static string Store_Print_Job_CountersNotSupportedOnMultiAcross {
            get {
                return ResourceManager.GetString("Store_Print_Job_CountersNotSupportedOnMultiAcross", resourceCulture);
            }
        }
        
        public static string Store_Print_Job_On_Printer {
            get {
                return ResourceManager.GetString("Store_Print_Job_On_Printer", resourceCulture);
            }
        }
        
        public static string StoreErrors_Barcode {
            get {
                return ResourceManager.GetString("StoreErrors_Barcode", resourceCulture);
            }
        }
        
        public static string StoreErrors_Counter {
            get {
                return ResourceManager.GetString("StoreErrors_Counter", resourceCulture);
            }
        }
        
        public static string StoreErrors_EmbeddedFontsByteSize {
            get {
                return ResourceManager.GetString("StoreErrors_EmbeddedFontsByteSize", resourceCulture);
            }
        }
        
        public static string StoreErrors_FirmwareVersion {
            get {
                return ResourceManager.GetString("StoreErrors_FirmwareVersion", resourceCulture);
            }
        }
        
        public static string StoreErrors_Font {
            get {
                return ResourceManager.GetString("StoreErrors_Font", resourceCulture);
            }
        }
        
        public static string StoreErrors_Graphic {
            get {
                return ResourceManager.GetString("StoreErrors_Graphic", resourceCulture);
            }
        }
        
        public static string StoreErrors_Group {
            get {
                return ResourceManager.GetString("StoreErrors_Group", resourceCulture);
            }
        }
        
        public static string StoreErrors_i4311_DoubleSidedPart_Body {
            get {
                return ResourceManager.GetString("StoreErrors_i4311_DoubleSidedPart_Body", resourceCulture);
            }
        }
        
        public static string StoreErrors_i4311_DoubleSidedPart_Body2 {
            get {
                return ResourceManager.GetString("StoreErrors_i4311_DoubleSidedPart_Body2", resourceCulture);
            }
        }
        
        public static string StoreErrors_i4311_DoubleSidedPart_Title {
            get {
                return ResourceManager.GetString("StoreErrors_i4311_DoubleSidedPart_Title", resourceCulture);
            }
        }
        
        public static string StoreErrors_i4311_TemplateLabelCount {
            get {
                return ResourceManager.GetString("StoreErrors_i4311_TemplateLabelCount", resourceCulture);
            }
        }
        
        public static string StoreErrors_LabelCount {
            get {
                return ResourceManager.GetString("StoreErrors_LabelCount", resourceCulture);
            }
        }
        
        public static string StoreErrors_NoConnectionFound {
            get {
                return ResourceManager.GetString("StoreErrors_NoConnectionFound", resourceCulture);
            }
        }
        
        public static string StoreErrors_PlaceholderImage {
            get {
                return ResourceManager.GetString("StoreErrors_PlaceholderImage", resourceCulture);
            }
        }
        
        public static string StoreErrors_Refresh {
            get {
                return ResourceManager.GetString("StoreErrors_Refresh", resourceCulture);
            }
        }
        
        public static string StoreErrors_Rfid {
            get {
                return ResourceManager.GetString("StoreErrors_Rfid", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_InfoPopup {
            get {
                return ResourceManager.GetString("StoreOnPrinter_InfoPopup", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_LockAllPrintSettings {
            get {
                return ResourceManager.GetString("StoreOnPrinter_LockAllPrintSettings", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_LockPageLayout {
            get {
                return ResourceManager.GetString("StoreOnPrinter_LockPageLayout", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_LockPrintCopies {
            get {
                return ResourceManager.GetString("StoreOnPrinter_LockPrintCopies", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_LockPrintSorting {
            get {
                return ResourceManager.GetString("StoreOnPrinter_LockPrintSorting", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_PrintModeMismatch {
            get {
                return ResourceManager.GetString("StoreOnPrinter_PrintModeMismatch", resourceCulture);
            }
        }
        
        public static string StoreOnPrinter_SelectedRangeNotPreserved {
            get {
                return ResourceManager.GetString("StoreOnPrinter_SelectedRangeNotPreserved", resourceCulture);
            }
        }
        
        public static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        public static string StripWillExceedMaximumSupported {
            get {
                return ResourceManager.GetString("StripWillExceedMaximumSupported", resourceCulture);
            }
        }
        
        public static string StripWillExceedTheCurrentBlocksQuantity {
            get {
                return ResourceManager.GetString("StripWillExceedTheCurrentBlocksQuantity", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_CutWarning {
            get {
                return ResourceManager.GetString("SupplyMismatch_CutWarning", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_FlashManualPartInstalled {
            get {
                return ResourceManager.GetString("SupplyMismatch_FlashManualPartInstalled", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_LabelPartUnknown {
            get {
                return ResourceManager.GetString("SupplyMismatch_LabelPartUnknown", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_Part {
            get {
                return ResourceManager.GetString("SupplyMismatch_Part", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_PrinterNotAvailable {
            get {
                return ResourceManager.GetString("SupplyMismatch_PrinterNotAvailable", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_Ribbon {
            get {
                return ResourceManager.GetString("SupplyMismatch_Ribbon", resourceCulture);
            }
        }
        
        public static string SupplyMismatch_Title {
            get {
                return ResourceManager.GetString("SupplyMismatch_Title", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_Caption {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_Caption", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_Example_Caption {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_Example_Caption", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_Example_SaverOff {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_Example_SaverOff", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_Example_SaverOn {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_Example_SaverOn", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_Note {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_Note", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessMaterial {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessMaterial", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessMaterial_Explained_Cut {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessMaterial_Explained_Cut", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessMaterial_Explained_Outline {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessMaterial_Explained_Outline", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessMaterial_Explained_Stack {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessMaterial_Explained_Stack", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessRibbon {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessRibbon", resourceCulture);
            }
        }
        
        public static string SupplySaverInfoControl_UsesLessRibbon_Explained {
            get {
                return ResourceManager.GetString("SupplySaverInfoControl_UsesLessRibbon_Explained", resourceCulture);
            }
        }
        
        public static string SupplySaverPanelControl_InfoIcon_DialogHeader {
            get {
                return ResourceManager.GetString("SupplySaverPanelControl_InfoIcon_DialogHeader", resourceCulture);
            }
        }
        
        public static string SupplySaverPanelControl_InfoIcon_Tooltip {
            get {
                return ResourceManager.GetString("SupplySaverPanelControl_InfoIcon_Tooltip", resourceCulture);
            }
        }
        
        public static string SupplySaverPanelControl_SupplySaver {
            get {
                return ResourceManager.GetString("SupplySaverPanelControl_SupplySaver", resourceCulture);
            }
        }
        
        public static string SupplySaverPanelControl_SupplySaver_Off {
            get {
                return ResourceManager.GetString("SupplySaverPanelControl_SupplySaver_Off", resourceCulture);
            }
        }
        
        public static string SupplySaverPanelControl_SupplySaver_On {
            get {
                return ResourceManager.GetString("SupplySaverPanelControl_SupplySaver_On", resourceCulture);
            }
        }
        
        public static string TechSuppPage_AmericaHeader {
            get {
                return ResourceManager.GetString("TechSuppPage_AmericaHeader", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Australia {
            get {
                return ResourceManager.GetString("TechSuppPage_Australia", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Australia_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Australia_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Australia_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Australia_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Austria {
            get {
                return ResourceManager.GetString("TechSuppPage_Austria", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Austria_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Austria_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Austria_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Austria_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Belgium {
            get {
                return ResourceManager.GetString("TechSuppPage_Belgium", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Belgium_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Belgium_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Belgium_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Belgium_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Brasil {
            get {
                return ResourceManager.GetString("TechSuppPage_Brasil", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Brasil_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Brasil_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Brasil_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Brasil_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Canada {
            get {
                return ResourceManager.GetString("TechSuppPage_Canada", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Canada_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Canada_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Canada_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Canada_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_China {
            get {
                return ResourceManager.GetString("TechSuppPage_China", resourceCulture);
            }
        }
        
        public static string TechSuppPage_China_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_China_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_China_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_China_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_CzechRepublic {
            get {
                return ResourceManager.GetString("TechSuppPage_CzechRepublic", resourceCulture);
            }
        }
        
        public static string TechSuppPage_CzechRepublic_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_CzechRepublic_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_CzechRepublic_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_CzechRepublic_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Denmark {
            get {
                return ResourceManager.GetString("TechSuppPage_Denmark", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Denmark_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Denmark_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Denmark_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Denmark_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Estonia {
            get {
                return ResourceManager.GetString("TechSuppPage_Estonia", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Estonia_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Estonia_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Estonia_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Estonia_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_EuropeHeader {
            get {
                return ResourceManager.GetString("TechSuppPage_EuropeHeader", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Finland {
            get {
                return ResourceManager.GetString("TechSuppPage_Finland", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Finland_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Finland_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Finland_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Finland_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_France {
            get {
                return ResourceManager.GetString("TechSuppPage_France", resourceCulture);
            }
        }
        
        public static string TechSuppPage_France_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_France_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_France_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_France_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_FullNativeLanguage {
            get {
                return ResourceManager.GetString("TechSuppPage_FullNativeLanguage", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Germans {
            get {
                return ResourceManager.GetString("TechSuppPage_Germans", resourceCulture);
            }
        }
        
        public static string TechSuppPage_GermanS_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_GermanS_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_GermanS_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_GermanS_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_HKTaiwan {
            get {
                return ResourceManager.GetString("TechSuppPage_HKTaiwan", resourceCulture);
            }
        }
        
        public static string TechSuppPage_HKTaiwan_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_HKTaiwan_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_HKTaiwan_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_HKTaiwan_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Hungary {
            get {
                return ResourceManager.GetString("TechSuppPage_Hungary", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Hungary_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Hungary_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Hungary_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Hungary_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Ireland {
            get {
                return ResourceManager.GetString("TechSuppPage_Ireland", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Ireland_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Ireland_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Ireland_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Ireland_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Italy {
            get {
                return ResourceManager.GetString("TechSuppPage_Italy", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Italy_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Italy_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Italy_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Italy_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Korea {
            get {
                return ResourceManager.GetString("TechSuppPage_Korea", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Korea_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Korea_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Korea_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Korea_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Luxembourg {
            get {
                return ResourceManager.GetString("TechSuppPage_Luxembourg", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Luxembourg_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Luxembourg_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Luxembourg_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Luxembourg_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Mexico {
            get {
                return ResourceManager.GetString("TechSuppPage_Mexico", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Mexico_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Mexico_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Mexico_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Mexico_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Nederland {
            get {
                return ResourceManager.GetString("TechSuppPage_Nederland", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Nederland_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Nederland_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Nederland_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Nederland_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Norway {
            get {
                return ResourceManager.GetString("TechSuppPage_Norway", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Norway_Mail {
            get {
                return ResourceManager.GetString("TechSuppPage_Norway_Mail", resourceCulture);
            }
        }
        
        public static string TechSuppPage_Norway_Phone {
            get {
                return ResourceManager.GetString("TechSuppPage_Norway_Phone", resourceCulture);
            }
        }
        
        public static string TechSuppPage_OccasionalNativeLanguage {
            get {
                return ResourceManager.GetString("TechSuppPage_OccasionalNativeLanguage", resourceCulture);
            }
        }
    
        
        public static string AEPP_CannotDetectFirmwareVersion {
            get {
                return ResourceManager.GetString("AEPP_CannotDetectFirmwareVersion", resourceCulture);
            }
        }
        
        public static string AEPP_LatestFirmwareMessage {
            get {
                return ResourceManager.GetString("AEPP_LatestFirmwareMessage", resourceCulture);
            }
        }
        
        public static string AboutPage_CopyRight {
            get {
                return ResourceManager.GetString("AboutPage_CopyRight", resourceCulture);
            }
        }
        
        public static string AboutPage_TechSupport {
            get {
                return ResourceManager.GetString("AboutPage_TechSupport", resourceCulture);
            }
        }
        
        public static string AboutPage_Terms_Conditions {
            get {
                return ResourceManager.GetString("AboutPage_Terms_Conditions", resourceCulture);
            }
        }
        
        public static string AdvancedSettings_Go_To_Advanced_Settings {
            get {
                return ResourceManager.GetString("AdvancedSettings_Go_To_Advanced_Settings", resourceCulture);
            }
        }
        
        public static string AdvancedSettings_Label_Size_Too_Small_Title {
            get {
                return ResourceManager.GetString("AdvancedSettings_Label_Size_Too_Small_Title", resourceCulture);
            }
        }
        
        public static string AdvancedSettings_Proceed_Anyway_Button {
            get {
                return ResourceManager.GetString("AdvancedSettings_Proceed_Anyway_Button", resourceCulture);
            }
        }
        
        public static string AlternatePrintOrientationSelected {
            get {
                return ResourceManager.GetString("AlternatePrintOrientationSelected", resourceCulture);
            }
        }
        
        public static string AutoFitEditorError_CantFixBarcode {
            get {
                return ResourceManager.GetString("AutoFitEditorError_CantFixBarcode", resourceCulture);
            }
        }
        
        public static string AutoFitEditorError_CantFixBarcodeContinuous {
            get {
                return ResourceManager.GetString("AutoFitEditorError_CantFixBarcodeContinuous", resourceCulture);
            }
        }
        
        public static string AutoFitEditorError_FixCaption {
            get {
                return ResourceManager.GetString("AutoFitEditorError_FixCaption", resourceCulture);
            }
        }
        
        public static string AutoSizeCalculatedLabelLengthInch {
            get {
                return ResourceManager.GetString("AutoSizeCalculatedLabelLengthInch", resourceCulture);
            }
        }
        
        public static string AutoSizeCalculatedLabelLengthMM {
            get {
                return ResourceManager.GetString("AutoSizeCalculatedLabelLengthMM", resourceCulture);
            }
        }
        
        public static string AutoSizeMaximumLength {
            get {
                return ResourceManager.GetString("AutoSizeMaximumLength", resourceCulture);
            }
        }
        
        public static string BarcodeAutoFitEditorError_CantFixBarcode {
            get {
                return ResourceManager.GetString("BarcodeAutoFitEditorError_CantFixBarcode", resourceCulture);
            }
        }
        
        public static string BarcodeAutoFitEditorError_CantFixBarcodeContinuous {
            get {
                return ResourceManager.GetString("BarcodeAutoFitEditorError_CantFixBarcodeContinuous", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_BarcodeWidth {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_BarcodeWidth", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_CharsPerCm {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_CharsPerCm", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_CharsPerInch {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_CharsPerInch", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_ErrorState {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_ErrorState", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_Inches {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_Inches", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_MaxXDim {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_MaxXDim", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_Mils {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_Mils", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_MinXDim {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_MinXDim", resourceCulture);
            }
        }
        
        public static string BarcodeMinMaxValues_Mm {
            get {
                return ResourceManager.GetString("BarcodeMinMaxValues_Mm", resourceCulture);
            }
        }
        
        public static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }
        
        public static string CartridgeName_J20_CMY {
            get {
                return ResourceManager.GetString("CartridgeName_J20_CMY", resourceCulture);
            }
        }
        
        public static string CartridgeName_J20_RYK {
            get {
                return ResourceManager.GetString("CartridgeName_J20_RYK", resourceCulture);
            }
        }
        
        public static string CartridgeName_Unknown {
            get {
                return ResourceManager.GetString("CartridgeName_Unknown", resourceCulture);
            }
        }
        
        public static string CategoriesControl_AllCategories {
            get {
                return ResourceManager.GetString("CategoriesControl_AllCategories", resourceCulture);
            }
        }
        
        public static string CategoriesControl_AllClassifications {
            get {
                return ResourceManager.GetString("CategoriesControl_AllClassifications", resourceCulture);
            }
        }
        
        public static string CategoriesControl_Create {
            get {
                return ResourceManager.GetString("CategoriesControl_Create", resourceCulture);
            }
        }
        
        public static string CategoriesControl_Rename {
            get {
                return ResourceManager.GetString("CategoriesControl_Rename", resourceCulture);
            }
        }
        
        public static string CategoryControl_CategoryAlreadyExists {
            get {
                return ResourceManager.GetString("CategoryControl_CategoryAlreadyExists", resourceCulture);
            }
        }
        
        public static string CategoryControl_CategoryInUse {
            get {
                return ResourceManager.GetString("CategoryControl_CategoryInUse", resourceCulture);
            }
        }
        
        public static string CategoryControl_CategoryInvalidCharacters {
            get {
                return ResourceManager.GetString("CategoryControl_CategoryInvalidCharacters", resourceCulture);
            }
        }
        
        public static string CategoryControl_CategoryNameTooLong {
            get {
                return ResourceManager.GetString("CategoryControl_CategoryNameTooLong", resourceCulture);
            }
        }
        
        public static string CategoryControl_DeleteCategoryConfirmation {
            get {
                return ResourceManager.GetString("CategoryControl_DeleteCategoryConfirmation", resourceCulture);
            }
        }
        
        public static string CategoryControl_MyLabelsCategory {
            get {
                return ResourceManager.GetString("CategoryControl_MyLabelsCategory", resourceCulture);
            }
        }
        
        public static string CategoryControl_MyTemplatesCategory {
            get {
                return ResourceManager.GetString("CategoryControl_MyTemplatesCategory", resourceCulture);
            }
        }
        
        public static string ChangeAlternatePrintOrientationSelection {
            get {
                return ResourceManager.GetString("ChangeAlternatePrintOrientationSelection", resourceCulture);
            }
        }
        
        public static string ChangeMirrorPrintSelection {
            get {
                return ResourceManager.GetString("ChangeMirrorPrintSelection", resourceCulture);
            }
        }
        
        public static string ColorQuality_Highest {
            get {
                return ResourceManager.GetString("ColorQuality_Highest", resourceCulture);
            }
        }
        
        public static string ColorQuality_Standart {
            get {
                return ResourceManager.GetString("ColorQuality_Standart", resourceCulture);
            }
        }
        
        public static string Common_ErrorMessages_FileNotFound {
            get {
                return ResourceManager.GetString("Common_ErrorMessages_FileNotFound", resourceCulture);
            }
        }
        
        public static string CounterInTemplateXmlNotExists_Error_Revised {
            get {
                return ResourceManager.GetString("CounterInTemplateXmlNotExists_Error_Revised", resourceCulture);
            }
        }
        
        public static string CounterMaximumPrintableLabelsExceed {
            get {
                return ResourceManager.GetString("CounterMaximumPrintableLabelsExceed", resourceCulture);
            }
        }
        
        public static string CounterNumberOfLabelsLessThanOrEqualZeroError {
            get {
                return ResourceManager.GetString("CounterNumberOfLabelsLessThanOrEqualZeroError", resourceCulture);
            }
        }
        
        public static string CounterPreviouslyPrintedLabelsTitle {
            get {
                return ResourceManager.GetString("CounterPreviouslyPrintedLabelsTitle", resourceCulture);
            }
        }
        
        public static string Counter_Sequence_SubType {
            get {
                return ResourceManager.GetString("Counter_Sequence_SubType", resourceCulture);
            }
        }
        
        public static string Error_PrintJobFailedTwoSidedPrintingMisMatching {
            get {
                return ResourceManager.GetString("Error_PrintJobFailedTwoSidedPrintingMisMatching", resourceCulture);
            }
        }
        
        public static string Error_PrintingFailed {
            get {
                return ResourceManager.GetString("Error_PrintingFailed", resourceCulture);
            }
        }
        
        public static string Error_SyranexPrint {
            get {
                return ResourceManager.GetString("Error_SyranexPrint", resourceCulture);
            }
        }
        
        public static string HighPerformancePrintingFailed_Exception {
            get {
                return ResourceManager.GetString("HighPerformancePrintingFailed_Exception", resourceCulture);
            }
        }
        
        public static string InkCartridge_PrintColorMismatch {
            get {
                return ResourceManager.GetString("InkCartridge_PrintColorMismatch", resourceCulture);
            }
        }
        
        public static string TemplateControls_ObjectName {
            get {
                return ResourceManager.GetString("TemplateControls_ObjectName", resourceCulture);
            }
        }
        
        public static string TemplateFileFormatMarker {
            get {
                return ResourceManager.GetString("TemplateFileFormatMarker", resourceCulture);
            }
        }
        
        public static string Unable_ToRefresh_ADE_Not_Installed {
            get {
                return ResourceManager.GetString("Unable_ToRefresh_ADE_Not_Installed", resourceCulture);
            }
        }
        
        public static string UnitsIndicationLabel_InchesShortForm {
            get {
                return ResourceManager.GetString("UnitsIndicationLabel_InchesShortForm", resourceCulture);
            }
        }
        
        public static string UnitsIndicationLabel_InchesShortFormNoPeriod {
            get {
                return ResourceManager.GetString("UnitsIndicationLabel_InchesShortFormNoPeriod", resourceCulture);
            }
        }
        
        public static string UnitsIndicationLabel_MillimetersShortForm {
            get {
                return ResourceManager.GetString("UnitsIndicationLabel_MillimetersShortForm", resourceCulture);
            }
        }
        
        public static string UnitsIndicationLabel_MillimetersShortFormNoPeriod {
            get {
                return ResourceManager.GetString("UnitsIndicationLabel_MillimetersShortFormNoPeriod", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_EmbedFontsSuggestionMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_EmbedFontsSuggestionMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_FileTooLarge {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_FileTooLarge", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_FixMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_FixMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_HelpMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_HelpMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_ObjectsNotSupportedMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_ObjectsNotSupportedMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_ReduceNumLabels {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_ReduceNumLabels", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_RemoveEmbeddedFonts {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_RemoveEmbeddedFonts", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_SelectIgnore {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_SelectIgnore", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_SimplifyLabelContent {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_SimplifyLabelContent", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_StoreMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_StoreMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_Title {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_Title", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_TooManyLabelsErrorMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_TooManyLabelsErrorMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_TooManyLabelsErrorMessagePart2 {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_TooManyLabelsErrorMessagePart2", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_WarningMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_WarningMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage", resourceCulture);
            }
        }
        
        public static string UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage2 {
            get {
                return ResourceManager.GetString("UnsupportedObjectsDialog_i4311TooManyLabelsErrorMessage2", resourceCulture);
            }
        }
        
        public static string UnsupportedObjects_EmbedFontsSuggestion {
            get {
                return ResourceManager.GetString("UnsupportedObjects_EmbedFontsSuggestion", resourceCulture);
            }
        }
        
        public static string UnsupportedObjects_EnableEmbeddedFontsCaption {
            get {
                return ResourceManager.GetString("UnsupportedObjects_EnableEmbeddedFontsCaption", resourceCulture);
            }
        }
        
        public static string UnsupportedObjects_FontNotSupported_Error {
            get {
                return ResourceManager.GetString("UnsupportedObjects_FontNotSupported_Error", resourceCulture);
            }
        }
        
        public static string UnsupportedObjects_ObjectNotSupported_Error {
            get {
                return ResourceManager.GetString("UnsupportedObjects_ObjectNotSupported_Error", resourceCulture);
            }
        }
        
        public static string UnsupportedObjects_SaveMessage {
            get {
                return ResourceManager.GetString("UnsupportedObjects_SaveMessage", resourceCulture);
            }
        }
        
        public static string Update_Needed_Message {
            get {
                return ResourceManager.GetString("Update_Needed_Message", resourceCulture);
            }
        }
        
        public static string Update_Needed_Title {
            get {
                return ResourceManager.GetString("Update_Needed_Title", resourceCulture);
            }
        }
        
        public static string WantToContinue {
            get {
                return ResourceManager.GetString("WantToContinue", resourceCulture);
            }
        }
        
        public static string WhereToPrintSettingControl_BrowseForFile_InternetPrintingProtocolFilesFilter {
            get {
                return ResourceManager.GetString("WhereToPrintSettingControl_BrowseForFile_InternetPrintingProtocolFilesFilter", resourceCulture);
            }
        }
        
        public static string WhereToPrintSettingControl_BrowseForFile_PrinterFilesFilter {
            get {
                return ResourceManager.GetString("WhereToPrintSettingControl_BrowseForFile_PrinterFilesFilter", resourceCulture);
            }
        }
        
        public static string WinUSB_Installation_Prompt {
            get {
                return ResourceManager.GetString("WinUSB_Installation_Prompt", resourceCulture);
            }
        }
        
        public static string Wizard_CounterType {
            get {
                return ResourceManager.GetString("Wizard_CounterType", resourceCulture);
            }
        }
        
        public static string WraptorPrintPromptTitle {
            get {
                return ResourceManager.GetString("WraptorPrintPromptTitle", resourceCulture);
            }
        }
    
        
        public static string UnitsIndicationTextBlock_InchesLongFormPlural {
            get {
                return ResourceManager.GetString("UnitsIndicationTextBlock_InchesLongFormPlural", resourceCulture);
            }
        }
        
        public static string UnitsIndicationTextBlock_MillimetersLongFormPlural {
            get {
                return ResourceManager.GetString("UnitsIndicationTextBlock_MillimetersLongFormPlural", resourceCulture);
            }
        }
    }
}
