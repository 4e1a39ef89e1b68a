namespace TORVOVO.Common.Components.Properties {
    public partial class Resources {
        
        public static string Group_separator {
            get {
                return ResourceManager.GetString("Group_separator", resourceCulture);
            }
        }
        
        public static string GroupEntity_Groups {
            get {
                return ResourceManager.GetString("GroupEntity_Groups", resourceCulture);
            }
        }
        
        public static string GS1BarcodeApplicationIdentifiersControl_ApplicationIdentifierText {
            get {
                return ResourceManager.GetString("GS1BarcodeApplicationIdentifiersControl_ApplicationIdentifierText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeApplicationIdentifiersControl_DescriptionText {
            get {
                return ResourceManager.GetString("GS1BarcodeApplicationIdentifiersControl_DescriptionText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeApplicationIdentifiersControl_SearchText {
            get {
                return ResourceManager.GetString("GS1BarcodeApplicationIdentifiersControl_SearchText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeBuilder_CombinedValidationErrors_Tooltip {
            get {
                return ResourceManager.GetString("GS1BarcodeBuilder_CombinedValidationErrors_Tooltip", resourceCulture);
            }
        }
        
        public static string GS1BarcodeBuilder_DataSources_DefaultSubText {
            get {
                return ResourceManager.GetString("GS1BarcodeBuilder_DataSources_DefaultSubText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeBuilder_DataSources_DefaultText {
            get {
                return ResourceManager.GetString("GS1BarcodeBuilder_DataSources_DefaultText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeBuilder_Extensions_DropTooLongSequenceError {
            get {
                return ResourceManager.GetString("GS1BarcodeBuilder_Extensions_DropTooLongSequenceError", resourceCulture);
            }
        }
        
        public static string Gs1BarcodeBuilder_MapElementStrings {
            get {
                return ResourceManager.GetString("Gs1BarcodeBuilder_MapElementStrings", resourceCulture);
            }
        }
        
        public static string Gs1BarcodeBuilder_Symbology {
            get {
                return ResourceManager.GetString("Gs1BarcodeBuilder_Symbology", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_AboveHint {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_AboveHint", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_BelowHint {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_BelowHint", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_CheckDigit_Button {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_CheckDigit_Button", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_CheckDigit_Tooltip {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_CheckDigit_Tooltip", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_DragDropToolTip {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_DragDropToolTip", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringControl_ValueLabel {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringControl_ValueLabel", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsControl_AddElementStringValueText {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsControl_AddElementStringValueText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsControl_ClearAllText {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsControl_ClearAllText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsDialog_ApplyButton {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsDialog_ApplyButton", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsDialog_DialogTitle {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsDialog_DialogTitle", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsDialog_SelectedElementStrings {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsDialog_SelectedElementStrings", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_BarcodeTextTitle {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_BarcodeTextTitle", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_CloseButton {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_CloseButton", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_HriSelectStringFormatHeader {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_HriSelectStringFormatHeader", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_HumanReadableInterpretationHeader {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_HumanReadableInterpretationHeader", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_IdentifierInParentheses {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_IdentifierInParentheses", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_IdentifierNameInParentheses {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_IdentifierNameInParentheses", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_IdentifierNameInParenthesesWithSpace {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_IdentifierNameInParenthesesWithSpace", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_IdentifierParenthesesWithSpace {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_IdentifierParenthesesWithSpace", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_None {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_None", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_SingleStringCheckBox {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_SingleStringCheckBox", resourceCulture);
            }
        }
        
        public static string GS1BarcodeElementStringsFormat_StringWithIdentifierLineBreaksCheckBox {
            get {
                return ResourceManager.GetString("GS1BarcodeElementStringsFormat_StringWithIdentifierLineBreaksCheckBox", resourceCulture);
            }
        }
        
        public static string GS1BarcodeMandatoryAssociationsExcludesText {
            get {
                return ResourceManager.GetString("GS1BarcodeMandatoryAssociationsExcludesText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeMandatoryAssociationsNoneText {
            get {
                return ResourceManager.GetString("GS1BarcodeMandatoryAssociationsNoneText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeMandatoryAssociationsOverallTooltipText {
            get {
                return ResourceManager.GetString("GS1BarcodeMandatoryAssociationsOverallTooltipText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeMandatoryAssociationsRequiresText {
            get {
                return ResourceManager.GetString("GS1BarcodeMandatoryAssociationsRequiresText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeValueValidation_AlphaNumericFormatText {
            get {
                return ResourceManager.GetString("GS1BarcodeValueValidation_AlphaNumericFormatText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeValueValidation_CharactersText {
            get {
                return ResourceManager.GetString("GS1BarcodeValueValidation_CharactersText", resourceCulture);
            }
        }
        
        public static string GS1BarcodeValueValidation_NumericFormatText {
            get {
                return ResourceManager.GetString("GS1BarcodeValueValidation_NumericFormatText", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_ClickDrag {
            get {
                return ResourceManager.GetString("Gs1DataSources_ClickDrag", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_CombineFields {
            get {
                return ResourceManager.GetString("Gs1DataSources_CombineFields", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_CalculateButton {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_CalculateButton", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_Instruction {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_Instruction", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_Opened {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_Opened", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_Printed {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_Printed", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_RefreshLabel {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_RefreshLabel", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_DateTime_Title {
            get {
                return ResourceManager.GetString("Gs1DataSources_DateTime_Title", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_ExcelImport {
            get {
                return ResourceManager.GetString("Gs1DataSources_ExcelImport", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_Finish {
            get {
                return ResourceManager.GetString("Gs1DataSources_Finish", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_GenerateCombineFields {
            get {
                return ResourceManager.GetString("Gs1DataSources_GenerateCombineFields", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_GenerateDateTime {
            get {
                return ResourceManager.GetString("Gs1DataSources_GenerateDateTime", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_GenerateSequence {
            get {
                return ResourceManager.GetString("Gs1DataSources_GenerateSequence", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_ImportFromExcel {
            get {
                return ResourceManager.GetString("Gs1DataSources_ImportFromExcel", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_LinkObjects {
            get {
                return ResourceManager.GetString("Gs1DataSources_LinkObjects", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_MapObjects {
            get {
                return ResourceManager.GetString("Gs1DataSources_MapObjects", resourceCulture);
            }
        }
        
        public static string Gs1DataSources_MapObjects_Info {
            get {
                return ResourceManager.GetString("Gs1DataSources_MapObjects_Info", resourceCulture);
            }
        }
        
        public static string GS1FormatElementStringsDialog_ShowIdentifiersInParentheses {
            get {
                return ResourceManager.GetString("GS1FormatElementStringsDialog_ShowIdentifiersInParentheses", resourceCulture);
            }
        }
        
        public static string GS1SideNav_DataSources {
            get {
                return ResourceManager.GetString("GS1SideNav_DataSources", resourceCulture);
            }
        }
        
        public static string GS1SideNav_DefineTheStructure {
            get {
                return ResourceManager.GetString("GS1SideNav_DefineTheStructure", resourceCulture);
            }
        }
        
        public static string HelpDialog_Header {
            get {
                return ResourceManager.GetString("HelpDialog_Header", resourceCulture);
            }
        }
        
        public static string Horizontal_tab_move_to_next_tab_stop {
            get {
                return ResourceManager.GetString("Horizontal_tab_move_to_next_tab_stop", resourceCulture);
            }
        }
        
        public static string IncorrectPartDetected {
            get {
                return ResourceManager.GetString("IncorrectPartDetected", resourceCulture);
            }
        }
        
        public static string InfoIconForPrinterListTooltip {
            get {
                return ResourceManager.GetString("InfoIconForPrinterListTooltip", resourceCulture);
            }
        }
        
        public static string InfoPopUpForPrinterList_Additional_information_Title {
            get {
                return ResourceManager.GetString("InfoPopUpForPrinterList_Additional_information_Title", resourceCulture);
            }
        }
        
        public static string InfoPopupForPrinterList_CannotFindPrinter_Description {
            get {
                return ResourceManager.GetString("InfoPopupForPrinterList_CannotFindPrinter_Description", resourceCulture);
            }
        }
        
        public static string InfoPopupForPrinterList_CannotFindPrinter_Title {
            get {
                return ResourceManager.GetString("InfoPopupForPrinterList_CannotFindPrinter_Title", resourceCulture);
            }
        }
        
        public static string InfoPopupForPrinterList_OtherSyranexPrinter_Description {
            get {
                return ResourceManager.GetString("InfoPopupForPrinterList_OtherSyranexPrinter_Description", resourceCulture);
            }
        }
        
        public static string InfoPopupForPrinterList_ReadyForUse_Description {
            get {
                return ResourceManager.GetString("InfoPopupForPrinterList_ReadyForUse_Description", resourceCulture);
            }
        }
        
        public static string InfoPopupForPrintPage_PrinterInfiormationText {
            get {
                return ResourceManager.GetString("InfoPopupForPrintPage_PrinterInfiormationText", resourceCulture);
            }
        }
        
        public static string InkCartridge_BiDiErrorTitle {
            get {
                return ResourceManager.GetString("InkCartridge_BiDiErrorTitle", resourceCulture);
            }
        }
        
        public static string InkCartridge_ColorModeErrorTitle {
            get {
                return ResourceManager.GetString("InkCartridge_ColorModeErrorTitle", resourceCulture);
            }
        }
        
        public static string InkCartridge_FullColorModeMismatchErrorMessage {
            get {
                return ResourceManager.GetString("InkCartridge_FullColorModeMismatchErrorMessage", resourceCulture);
            }
        }
        
        public static string InkCartridge_MulticolorModeMismatchErrorMessage {
            get {
                return ResourceManager.GetString("InkCartridge_MulticolorModeMismatchErrorMessage", resourceCulture);
            }
        }
        
        public static string InkCartridge_MultiFilePrintJobWarning {
            get {
                return ResourceManager.GetString("InkCartridge_MultiFilePrintJobWarning", resourceCulture);
            }
        }
        
        public static string InkCartridge_PrintJobWarning {
            get {
                return ResourceManager.GetString("InkCartridge_PrintJobWarning", resourceCulture);
            }
        }
        
        public static string InkCartridge_UnknownInkCartridgeMessage {
            get {
                return ResourceManager.GetString("InkCartridge_UnknownInkCartridgeMessage", resourceCulture);
            }
        }
        
        public static string InkCartridgeColors_Colors_SkittlesRYK {
            get {
                return ResourceManager.GetString("InkCartridgeColors_Colors_SkittlesRYK", resourceCulture);
            }
        }
        
        public static string InkCartridgeColors_Colors_StandardSyranex {
            get {
                return ResourceManager.GetString("InkCartridgeColors_Colors_StandardSyranex", resourceCulture);
            }
        }
        
        public static string InkCartridgeControl_Title {
            get {
                return ResourceManager.GetString("InkCartridgeControl_Title", resourceCulture);
            }
        }
        
        public static string InkCartridgeError_OnPrintClick {
            get {
                return ResourceManager.GetString("InkCartridgeError_OnPrintClick", resourceCulture);
            }
        }
        
        public static string InkCartridgeWarningControl_MismatchedColorMode {
            get {
                return ResourceManager.GetString("InkCartridgeWarningControl_MismatchedColorMode", resourceCulture);
            }
        }
        
        public static string InkCartridgeWarningControl_UnknownCartridge {
            get {
                return ResourceManager.GetString("InkCartridgeWarningControl_UnknownCartridge", resourceCulture);
            }
        }
        
        public static string InkCartridgeWarningControlBatch_IncorrectColorMode {
            get {
                return ResourceManager.GetString("InkCartridgeWarningControlBatch_IncorrectColorMode", resourceCulture);
            }
        }
        
        public static string InvalidFileFormat {
            get {
                return ResourceManager.GetString("InvalidFileFormat", resourceCulture);
            }
        }
        
        public static string LabalPatterCountControl_Count {
            get {
                return ResourceManager.GetString("LabalPatterCountControl_Count", resourceCulture);
            }
        }
        
        public static string LabelEditor_AlreadyExistsAndReplace {
            get {
                return ResourceManager.GetString("LabelEditor_AlreadyExistsAndReplace", resourceCulture);
            }
        }
        
        public static string LabelEditor_AlreadyExistsAndReplace1 {
            get {
                return ResourceManager.GetString("LabelEditor_AlreadyExistsAndReplace1", resourceCulture);
            }
        }
        
        public static string LabelEditor_CloseQuestion {
            get {
                return ResourceManager.GetString("LabelEditor_CloseQuestion", resourceCulture);
            }
        }
        
        public static string LabelEditor_CloseQuestion1 {
            get {
                return ResourceManager.GetString("LabelEditor_CloseQuestion1", resourceCulture);
            }
        }
        
        public static string LabelEditor_Error_NoDataApplied {
            get {
                return ResourceManager.GetString("LabelEditor_Error_NoDataApplied", resourceCulture);
            }
        }
        
        public static string LabelEditor_WantToSaveDialogQuestion {
            get {
                return ResourceManager.GetString("LabelEditor_WantToSaveDialogQuestion", resourceCulture);
            }
        }
        
        public static string LabelEditorBase_UnlinkDescription {
            get {
                return ResourceManager.GetString("LabelEditorBase_UnlinkDescription", resourceCulture);
            }
        }
        
        public static string LabelEditorBase_UnlinkTitle {
            get {
                return ResourceManager.GetString("LabelEditorBase_UnlinkTitle", resourceCulture);
            }
        }
        
        public static string LabelFileFormatMarker {
            get {
                return ResourceManager.GetString("LabelFileFormatMarker", resourceCulture);
            }
        }
        
        public static string LabelingExtras_LabelIsOpenTooltip {
            get {
                return ResourceManager.GetString("LabelingExtras_LabelIsOpenTooltip", resourceCulture);
            }
        }
        
        public static string LabelingExtras_TemplateIsOpenTooltip {
            get {
                return ResourceManager.GetString("LabelingExtras_TemplateIsOpenTooltip", resourceCulture);
            }
        }
        
        public static string LabelOrderTypeToStringConverter_DownOver {
            get {
                return ResourceManager.GetString("LabelOrderTypeToStringConverter_DownOver", resourceCulture);
            }
        }
        
        public static string LabelPartControl_CurrentlyInstalled {
            get {
                return ResourceManager.GetString("LabelPartControl_CurrentlyInstalled", resourceCulture);
            }
        }
        
        public static string LabelPartControl_InstalledSupply {
            get {
                return ResourceManager.GetString("LabelPartControl_InstalledSupply", resourceCulture);
            }
        }
        
        public static string LabelPartControl_LabelPart {
            get {
                return ResourceManager.GetString("LabelPartControl_LabelPart", resourceCulture);
            }
        }
        
        public static string LabelPartControl_Ribbon {
            get {
                return ResourceManager.GetString("LabelPartControl_Ribbon", resourceCulture);
            }
        }
        
        public static string LabelPartControl_RobbonMonochrome {
            get {
                return ResourceManager.GetString("LabelPartControl_RobbonMonochrome", resourceCulture);
            }
        }
        
        public static string LabelPartControl_RobbonPanel {
            get {
                return ResourceManager.GetString("LabelPartControl_RobbonPanel", resourceCulture);
            }
        }
        
        public static string LabelPartControl_Supply {
            get {
                return ResourceManager.GetString("LabelPartControl_Supply", resourceCulture);
            }
        }
        
        public static string LabelPartRequiresMirrorPrint {
            get {
                return ResourceManager.GetString("LabelPartRequiresMirrorPrint", resourceCulture);
            }
        }
        
        public static string LabelPatterDisplayControl_LabelRepeats {
            get {
                return ResourceManager.GetString("LabelPatterDisplayControl_LabelRepeats", resourceCulture);
            }
        }
        
        public static string LabelPatterLabelOrderControl_Example {
            get {
                return ResourceManager.GetString("LabelPatterLabelOrderControl_Example", resourceCulture);
            }
        }
        
        public static string LabelPatternCountControl_DefineNumOfEachDataAppear {
            get {
                return ResourceManager.GetString("LabelPatternCountControl_DefineNumOfEachDataAppear", resourceCulture);
            }
        }
        
        public static string LabelPatternCountControl_LabelRepeats {
            get {
                return ResourceManager.GetString("LabelPatternCountControl_LabelRepeats", resourceCulture);
            }
        }
        
        public static string LabelPatternCountControl_RepeatSequence_Description {
            get {
                return ResourceManager.GetString("LabelPatternCountControl_RepeatSequence_Description", resourceCulture);
            }
        }
        
        public static string LabelPatternCountControl_SequenceRepeats {
            get {
                return ResourceManager.GetString("LabelPatternCountControl_SequenceRepeats", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_AffectMorethan10000Labels_Description {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_AffectMorethan10000Labels_Description", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_ChangeLabelPattern {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_ChangeLabelPattern", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_Error {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_Error", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_LabelOrder {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_LabelOrder", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_LabelPattern {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_LabelPattern", resourceCulture);
            }
        }
        
        public static string LabelPatternDisplayControl_Placement {
            get {
                return ResourceManager.GetString("LabelPatternDisplayControl_Placement", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrderControl_DownOver {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrderControl_DownOver", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrderControl_LabelOrder {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrderControl_LabelOrder", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrderControl_LabelOrder_Description {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrderControl_LabelOrder_Description", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrderControl_OverDown {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrderControl_OverDown", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrderControl_VerticalLabelsDown {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrderControl_VerticalLabelsDown", resourceCulture);
            }
        }
        
        public static string LabelPatternLabelOrdertControl_PlaceDataOnLabels {
            get {
                return ResourceManager.GetString("LabelPatternLabelOrdertControl_PlaceDataOnLabels", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_ApplyToLabels {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_ApplyToLabels", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_EveryLabel {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_EveryLabel", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_EveryOtherLabel {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_EveryOtherLabel", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_Example {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_Example", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_Other {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_Other", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_SequencePlacement {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_SequencePlacement", resourceCulture);
            }
        }
        
        public static string LabelPatternSequencePlacementControl_SequencePlacement_Description {
            get {
                return ResourceManager.GetString("LabelPatternSequencePlacementControl_SequencePlacement_Description", resourceCulture);
            }
        }
        
        public static string LabelPatternSettingsControl_Cancel {
            get {
                return ResourceManager.GetString("LabelPatternSettingsControl_Cancel", resourceCulture);
            }
        }
        
        public static string LabelPatternSettingsControl_Error_LimitOfLabelsExceeded {
            get {
                return ResourceManager.GetString("LabelPatternSettingsControl_Error_LimitOfLabelsExceeded", resourceCulture);
            }
        }
        
        public static string LabelPatternSettingsControl_LabelPattern {
            get {
                return ResourceManager.GetString("LabelPatternSettingsControl_LabelPattern", resourceCulture);
            }
        }
        
        public static string LabelPatternSettingsControl_SaveSettings {
            get {
                return ResourceManager.GetString("LabelPatternSettingsControl_SaveSettings", resourceCulture);
            }
        }

        public static string LabelSaverOptionsControl_Column {
            get {
                return ResourceManager.GetString("LabelSaverOptionsControl_Column", resourceCulture);
            }
        }
        
        public static string LabelSaverOptionsControl_HaveMissLabels {
            get {
                return ResourceManager.GetString("LabelSaverOptionsControl_HaveMissLabels", resourceCulture);
            }
        }
        
        public static string LabelSaverOptionsControl_LabelSaver {
            get {
                return ResourceManager.GetString("LabelSaverOptionsControl_LabelSaver", resourceCulture);
            }
        }
        
        public static string LabelSaverOptionsControl_LabelStartPrinting {
            get {
                return ResourceManager.GetString("LabelSaverOptionsControl_LabelStartPrinting", resourceCulture);
            }
        }
        
        public static string LabelSaverOptionsControl_Row {
            get {
                return ResourceManager.GetString("LabelSaverOptionsControl_Row", resourceCulture);
            }
        }
        
        public static string LabelsToPrint_EverythingDescription {
            get {
                return ResourceManager.GetString("LabelsToPrint_EverythingDescription", resourceCulture);
            }
        }
        
        public static string LabelsToPrint_EverythingTitle {
            get {
                return ResourceManager.GetString("LabelsToPrint_EverythingTitle", resourceCulture);
            }
        }
        
        public static string LabelsToPrint_RangeDescription {
            get {
                return ResourceManager.GetString("LabelsToPrint_RangeDescription", resourceCulture);
            }
        }
        
        public static string LabelsToPrint_RangeTitle {
            get {
                return ResourceManager.GetString("LabelsToPrint_RangeTitle", resourceCulture);
            }
        }
        
        public static string LabelsToPrint_SelectionTitle {
            get {
                return ResourceManager.GetString("LabelsToPrint_SelectionTitle", resourceCulture);
            }
        }
        
        public static string LabelsToPrintControl_EndLabel {
            get {
                return ResourceManager.GetString("LabelsToPrintControl_EndLabel", resourceCulture);
            }
        }

        public static string LabelsToPrintControl_LabelsToPrint {
            get {
                return ResourceManager.GetString("LabelsToPrintControl_LabelsToPrint", resourceCulture);
            }
        }
        
        public static string LabelsToPrintControl_StartLabel {
            get {
                return ResourceManager.GetString("LabelsToPrintControl_StartLabel", resourceCulture);
            }
        }
        
        public static string LabelToPrintControl_Apply {
            get {
                return ResourceManager.GetString("LabelToPrintControl_Apply", resourceCulture);
            }
        }
        
        public static string LabelToPrintRangeErrorMessage {
            get {
                return ResourceManager.GetString("LabelToPrintRangeErrorMessage", resourceCulture);
            }
        }

        public static string LabelToPrintRangeInfo {
            get {
                return ResourceManager.GetString("LabelToPrintRangeInfo", resourceCulture);
            }
        }
        
        public static string LabelToPrintRangeLabelTitle {
            get {
                return ResourceManager.GetString("LabelToPrintRangeLabelTitle", resourceCulture);
            }
        }
        
        public static string LabelToPrintRangeWatermarkText {
            get {
                return ResourceManager.GetString("LabelToPrintRangeWatermarkText", resourceCulture);
            }
        }

        public static string LicenseIdPaid {
            get {
                return ResourceManager.GetString("LicenseIdPaid", resourceCulture);
            }
        }
        
        public static string Line_Feed {
            get {
                return ResourceManager.GetString("Line_Feed", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Add {
            get {
                return ResourceManager.GetString("LoadSchemes_Add", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Browse {
            get {
                return ResourceManager.GetString("LoadSchemes_Browse", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Cancel {
            get {
                return ResourceManager.GetString("LoadSchemes_Cancel", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Display {
            get {
                return ResourceManager.GetString("LoadSchemes_Display", resourceCulture);
            }
        }
        
        public static string LoadSchemes_FileType_VELMENIX {
            get {
                return ResourceManager.GetString("LoadSchemes_FileType_VELMENIX", resourceCulture);
            }
        }
        
        public static string LoadSchemes_FileType_LM {
            get {
                return ResourceManager.GetString("LoadSchemes_FileType_LM", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Filter_All {
            get {
                return ResourceManager.GetString("LoadSchemes_Filter_All", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Filter_ImportSchemes {
            get {
                return ResourceManager.GetString("LoadSchemes_Filter_ImportSchemes", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Filter_SequenceSchemes {
            get {
                return ResourceManager.GetString("LoadSchemes_Filter_SequenceSchemes", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Import {
            get {
                return ResourceManager.GetString("LoadSchemes_Import", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Recent {
            get {
                return ResourceManager.GetString("LoadSchemes_Recent", resourceCulture);
            }
        }
        
        public static string LoadSchemes_SavedSchemes {
            get {
                return ResourceManager.GetString("LoadSchemes_SavedSchemes", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Schemes {
            get {
                return ResourceManager.GetString("LoadSchemes_Schemes", resourceCulture);
            }
        }
        
        public static string LoadSchemes_Search {
            get {
                return ResourceManager.GetString("LoadSchemes_Search", resourceCulture);
            }
        }
        
        public static string LoadSchemes_SearchHintText {
            get {
                return ResourceManager.GetString("LoadSchemes_SearchHintText", resourceCulture);
            }
        }
        
        public static string LoadSchemes_SearchText {
            get {
                return ResourceManager.GetString("LoadSchemes_SearchText", resourceCulture);
            }
        }
        
        public static string LockFileChangedWarning {
            get {
                return ResourceManager.GetString("LockFileChangedWarning", resourceCulture);
            }
        }
        
        public static string LockFileChangedWarning1 {
            get {
                return ResourceManager.GetString("LockFileChangedWarning1", resourceCulture);
            }
        }
    }
}
