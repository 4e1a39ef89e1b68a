/*
 * Defines a static class of string constants that name analytics events, grouped under comments by
 * screen or feature, such as the Print page, editor, profiles, RFID and save flows. It has no
 * methods and no state: each member is a compile-time const, so its text is copied into calling
 * code at build time, and a changed value reaches other assemblies only after they are rebuilt.
 * Most values are readable phrases that start with a page name. A few contain a {0}
 * composite-format placeholder, and some are bare words such as Draft or Direct placed next to a
 * related entry. Values compare as exact text, so each string's punctuation, spacing and casing
 * matter.
 */
using System;
using System.Linq;
using TORVOVO.Core.Services;
using Link360.Common.Common.CenterLib.Services;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Being static, the class cannot be instantiated; members are read as
    /// GoogleAnalyticsCommonConstants.Name, and const members are implicitly static.
    /// </summary>
    public static class GoogleAnalyticsCommonConstants
    {
        // Save as events
        public const string CategoryAddedEvent = "Save As page. Category added event";
        /// <summary>
        /// Shares the "Save As page." prefix with its neighbours, but that prefix is only a text
        /// convention: nothing in the class builds, splits or checks it.
        /// </summary>
        public const string CategoryRenamedEvent = "Save As page. Category rename event";
        public const string MetadataUsedEvent = "Save As page. Metadata used event";
        public const string UsedNotDefaultFileLocation = "Save As page. Not default location is used";
        public const string BrowseUsedLocationSaved = "Save As page. Browse action";
        public const string CategoryIncludedInFileName = "Save As page. Category included in file name";

        // Print page
        public const string LabelPartAlertEvent = "Print page. Label Part Alert event";
        /// <summary>
        /// No trailing period here, while the next four Print page values end with one; the period
        /// is part of each value.
        /// </summary>
        public const string RibbonAlertEvent = "Print page. Ribbon Alert event";
        /// <summary>
        /// The final "." belongs to the value, so text built or compared elsewhere must include it
        /// to match this constant.
        /// </summary>
        public const string PositionAdjustmentChangedEvent = "Print page. Printer position adjustment changed event.";
        public const string WhereToPrintChangedEvent = "Print page. Where to print changed event.";
        public const string PageLayoutChangedEvent = "Print page. Page layout changed event.";
        public const string CutOptionsChangedEvent = "Print page. Cut options changed event.";
        /// <summary>
        /// The slash inside the value is ordinary text, not a separator that the class interprets.
        /// </summary>
        public const string File_CartridgeMismatch = "Print page. File/cartridge mismatch error";

        //Printers list refreshed
        public const string DefaultPrinterDisplayed = "Print page. Default printer displayed";
        /// <summary>
        /// The {0} placeholder is filled by string.Format; for example,
        /// string.Format(RefreshPrintersListEventTemplate, FromEditor) gives "From editor. Printers
        /// list refreshed event."
        /// </summary>
        public const string RefreshPrintersListEventTemplate = "{0}. Printers list refreshed event.";
        /// <summary>
        /// Same placeholder rule as the template above: string.Format(PrinterSelectedEventTemplate,
        /// FromPrintPage) yields "From Print page. Printer changed event."
        /// </summary>
        public const string PrinterSelectedEventTemplate = "{0}. Printer changed event.";
        /// <summary>
        /// Only the word "automatically" separates this from PrinterSelectedEventTemplate, so the
        /// two templates produce distinct text for the same argument.
        /// </summary>
        public const string PrinterSelectedAutomaticallyEventTemplate = "{0}. Printer changed automatically event.";
        /// <summary>
        /// Matches the editor-page entries further down except for its "Print page." prefix, so the
        /// prefix alone tells the two sources apart.
        /// </summary>
        public const string PrintPageStatusDialogShown = "Print page. AEPP status shown";
        public const string PrintPagePrintQueueShown = "Print page. AEPP Print queue shown";
        /// <summary>
        /// The value does not repeat the member name, so searching recorded text for the name will
        /// not find it.
        /// </summary>
        public const string SyranexPrintUtilityLaunched = "TELRALOR dialog launched";
        /// <summary>
        /// These source labels have no trailing period because the templates above add ". "
        /// straight after the substituted text.
        /// </summary>
        public const string FromEditor = "From editor";
        public const string FromPrintPage = "From Print page";
        public const string FromUnknown = "From unknown";
        /// <summary>
        /// Shares the "Print page. Unsupported" stem with the next line; only the last words
        /// differ.
        /// </summary>
        public const string PrintPageUnsupportedObjectsFound = "Print page. Unsupported objects found";
        public const string PrintPageUnsupportedFontsFound = "Print page. Unsupported font found";

        //Print label layout event
        public const string PrintLabelLayoutEvent = "Layouts. Layout printed";
        // Printer Info
        public const string PrinterInfoError = "Printer info error";
        /// <summary>
        /// Has no page prefix, unlike most Print page entries around it.
        /// </summary>
        public const string PrinterInfoWarning = "Printer info warning";

        //Store on printer event
        //Print Actions
        public const string StoreOnPrinterSuperEvent = "Store on Printer";
        /// <summary>
        /// Differs from StoreOnPrinterSuperEvent by one letter ("Stored" against "Store"), which
        /// makes it a separate value.
        /// </summary>
        public const string StoredOnPrinterEvent = "Stored on Printer";
        public const string StoreOnPrinterFileTypeEvent = "Store on Printer file type";
        public const string StoreOnPrinterSettingsLocked = "Store on Printer Settings locked";
        public const string PrintActionSuperEvent = "Print Action Super Event";
        public const string UsedPrinterEvent = "Print page. Used printer event";
        /// <summary>
        /// Uses "Print Page." with a capital P, while most neighbours use "Print page."; C# string
        /// equality is ordinal and case-sensitive by default, so these prefixes do not match each
        /// other.
        /// </summary>
        public const string PrinterSerialNumEvent = "Print Page. Printer Serial Number";
        public const string PrinterFirmwareVersionEvent = "Print Page. Firmware Version";
        public const string UsedLabelPartEvent = "Print page. Used part event";
        public const string FullLabelPartNameEvent = "Print Page. Full part name";
        public const string DesignFilePartNameEvent = "Print page. Design file part name";
        /// <summary>
        /// The trailing colon is part of the value, as it is on ManualPartName.
        /// </summary>
        public const string ManualPartSize = "Manual Part. Size:";
        public const string ManualPartName = "Manual Part. Name:";
        public const string SupplySmartCellSerialNumber = "supply smart cell serial number";
        public const string InkheadSerialNumberCmy = "Inkhead Serial Number Cmy";
        public const string InkheadSerialNumberK = "Inkhead Serial Number K";
        /// <summary>
        /// Joins "Print page" and the rest with a colon rather than a period; the next two entries
        /// follow the same pattern.
        /// </summary>
        public const string CardPrintedEvent = "Print page: number of cards printed";
        public const string ChicletsPrinted = "Print page: number of chiclets printed";
        public const string LabelsPrintedEvent = "Print page: number of labels printed";
        public const string LabelInSetVsCopiesEvent = "Print Page. Labels in set vs. copies";
        public const string PrintPageSideToPrintSelected = "Print page. Side to Print selected";
        public const string PrintJobYNumber = "Print page. YNumber";
        public const string PrintJobInstalledYNumber = "Print page. Installed YNumber";
        public const string PrintJobLength = "Print page. Length of print job";
        public const string PrintPath = "Print path";
        public const string PART_IN_PRINTER_RIBBON_NAME = "Part_in_printer_Ribbon_Name";//don't change this name, it is used in Cinepalette: ribbonSelectionflowevent.cs
        public const string PART_IN_PRINTER_RIBBON_COLOR = "Part_in_printer_Ribbon_Color";//don't change this name, it is used in Cinepalette: ribbonSelectionflowevent.cs
        public const string FilePrintedEvent = "Print Page. File Printed";
        public const string PrintMode = "Print mode";
        /// <summary>
        /// Short single-word values without a page prefix, placed beside PrintMode and sharing its
        /// name prefix.
        /// </summary>
        public const string PrintModeDraft = "Draft";
        public const string PrintModeDefault = "Default";
        public const string PrintModeVibrant = "Vibrant";
        public const string PrintModePrecision = "Precision";
        /// <summary>
        /// Single-word values placed beside PrintPath and sharing its name prefix.
        /// </summary>
        public const string PrintPathDirect = "Direct";
        public const string PrintPathDriver = "Driver";

        // Post print options
        public const string PostPrintOptionsSuperEvent = "Post-Print Options Super Event";
        /// <summary>
        /// Entries in this group have no page prefix; each starts with "Printer" or "Use".
        /// </summary>
        public const string PrinterSettingsPrinter = "Printer settings printer";
        public const string UsePrinterSettings = "Use printer settings";
        public const string PrinterPrintSpeed = "Printer print speed";
        public const string PrinterPrintDensity = "Printer print density";
        public const string PrinterPostPrintOption = "Printer post-print option";

        // Printer settings changed options
        public const string PrinterAnalyticsSuperEvent = "Printer Analytics Super Event";
        /// <summary>
        /// The values after this line repeat the post-print group above with "changed" added, so
        /// the two sets stay distinct as text.
        /// </summary>
        public const string PrinterSettingsChangedSuperEvent = "Printer Settings Changed Super Event";
        public const string PrinterSettingsChangedPrinter = "Printer settings changed printer";
        public const string UsePrinterSettingsChanged = "Use printer settings changed";
        public const string PrinterPrintSpeedChanged = "Printer print speed changed";
        public const string PrinterPrintDensityChanged = "Printer print density changed";
        public const string PrinterPostPrintCutOptionChanged = "Printer post-print cut option changed";

        //Editor page
        public const string EditorPageStatusDialogShown = "Editor page. AEPP status shown";
        public const string EditorPagePrintQueueShown = "Editor page. AEPP Print queue shown";
        public const string ImportGraphicsEvent = "Editor. Graphics imported";
        /// <summary>
        /// Has the same text as GraphicSelected below, so the two constants cannot be told apart by
        /// value.
        /// </summary>
        public const string SelectedGraphicEvent = "Editor. Graphic selected from library";
        public const string RemoveShapeFromLabelEvent = "Editor page. Remove shape from label";
        public const string RemoveLabelEvent = "Editor page. Remove label event";
        public const string SearchTermsUsed = "Editor. Graphics search terms used";        
        /// <summary>
        /// Identical in value to SelectedGraphicEvent above.
        /// </summary>
        public const string GraphicSelected = "Editor. Graphic selected from library";
        public const string GraphicSource = "Editor. Graphic source";
        public const string GraphicRegulatoryFilter = "Editor. Graphic regulatory filter";
        public const string GraphicSecondaryFilter = "Editor. Secondary filter";
        public const string ColorGraphicsChanged = "Editor. Show color graphics selection change";
        public const string MonochromizationAdjusted = "Editor. Monochromization adjusted";
        public const string GraphicTypeAdjusted = "Editor. Graphic type adjusted";
        /// <summary>
        /// The value starts with "Main screen." even though it sits among the editor entries; the
        /// grouping comments have no effect on values.
        /// </summary>
        public const string ManagedNetworkPrinterBonjor = "Main screen. Managed network printers - Bonjour";
        public const string GraphicSelectionSuperEvent = "Graphic selection";
        public const string GraphicCatAndSubCat = "Editor. Graphic category & subcategory";

        //layout printed
        public const string LayoutPrintedPrinterPartEvent = "Layout printed with printer/part/qty";
        /// <summary>
        /// Uses the same "Layout printed with" stem as the line above; the endings tell them apart.
        /// </summary>
        public const string LayoutPrintedIdLanguage = "Layout printed with id/language";
        
        // Profiles events
        public const string ProfilesSaved = "Profiles. Profile saved";
        /// <summary>
        /// Bare location words placed beside ProfilesSaved and sharing the ProfilesSavedFrom name
        /// prefix.
        /// </summary>
        public const string ProfilesSavedFromDocTab = "Document Tab";
        public const string ProfilesSavedFromObjectTab = "Object Tab";
        public const string ProfilesSavedFromMenuTab = "Menu";
        public const string ProfileContents = "Profiles. Profile contents";
        public const string ProfileRemoved = "Profiles. Profile removed from label";
        public const string ProfilesErrorInSavingProfile = "Profiles. Errors in applying profile";
        public const string ProfilesErrorInApplyingProfile = "Profiles. Errors in applying profile";

        // Activity report 
        public const string FileCreatedEvent = "File Created";
        /// <summary>
        /// Plain phrases with no page prefix, unlike the Print page groups.
        /// </summary>
        public const string FileLoadedEvent = "File Loaded";
        public const string FileSavedEvent = "File Saved";
        public const string OpenAppEvent = "Open application event";
        public const string BrowseFileEvent = "Open page. Browse file event";
        public const string MobileFileOpenedEvent = "Mobile File Opened";
        public const string HelpOpenedEvent = "Help opened";
        /// <summary>
        /// Ends with a period, while the other activity entries around it do not.
        /// </summary>
        public const string SupplySaverOnEvent = "Supply Saver enabled.";
        /// <summary>
        /// The {0} sits mid-string; string.Format(NavigationToExtensionEvent, "Settings") yields
        /// "Navigated to Settings Event: The parent application".
        /// </summary>
        public const string NavigationToExtensionEvent = "Navigated to {0} Event: The parent application";

        //save file report
        public const string TemplateIncludesCombinedObject = "Template includes combined object";
        /// <summary>
        /// No page prefix here; each value in this group is a short sentence-case phrase.
        /// </summary>
        public const string DataImportIncludesGraphics = "Data import includes graphics";
        public const string PromptAtPrintTemplateCreated = "Prompt at print template created";
        public const string PromptOrderChanged = "Prompt order changed";
        public const string PromptsCombined = "Prompts combined";
        public const string CustomFormatCreated = "Custom format created";
        public const string CounterIsReset = "Counter is reset";
        public const string CounterIsIncremented = "Counter is incremented";

        // load save file report
        public const string LabelIncludesVariableObject = "Label includes variable object";
        /// <summary>
        /// Kept apart from the save group above by its own comment, though the value has the same
        /// plain format.
        /// </summary>
        public const string PromptsInTemplate = "Prompts in template";

        // print report
        
        public const string PreviousLabelsPrinted = "Previous labels printed";
        /// <summary>
        /// The value is shorter than the member name and differs from it in wording.
        /// </summary>
        public const string LabelContainsCombinedFieldWithBarcodeSpecialCharacters = "Combined Fields with Barcode Special Characters";
        public const string CutObjectsPrinted = "Cut Objects Printed";

        // Version mismatch events
        public const string VersionMismatchApplications = "Version Mismatch Applications";
        public const string VersionMismatchUsersAction = "Version Mismatch Users Action";
        /// <summary>
        /// Single-word values placed after VersionMismatchUsersAction.
        /// </summary>
        public const string VersionMismatchInstall = "Install";
        public const string VersionMismatchCancel = "Cancel";
        public const string VersionMismatchContinue = "Continue";

        // In-App Messaging
        public const string InAppTipDismissedEvent = "In-App Tip Dismissed";

        // Renamed printer/part events
        public const string RenamedPartMatchedSuperEvent = "Renamed Part Matched";
        /// <summary>
        /// Each value after "Renamed part match." names either the old or the new printer or part,
        /// and the superevent above uses different casing.
        /// </summary>
        public const string RenamedPartOldPrinterEvent = "Renamed part match. Old printer";
        public const string RenamedPartOldPartEvent = "Renamed part match. Old part";
        public const string RenamedPartNewPrinterEvent = "Renamed part match. New printer";
        public const string RenamedPartNewPartEvent = "Renamed part match. New part";

        // Performance events
        public const string PerformanceDataDropSuperEvent = "Performance - Data Drop";
        /// <summary>
        /// Uses " - " as its separator, unlike the period-separated page entries.
        /// </summary>
        public const string DataDropObjectInfoEvent = "Data Drop - Object Info";
        public const string DataDropObjectLabelEvent = "Data Drop - Label Info";
        public const string DataDropTimeEvent = "Data Drop - Time";
        public const string PrintScreenNavPerfSuperEvent = "Performance - Print Screen Nav";
        public const string PrintScreenNavLabelInfoEvent = "Print Screen Nav - Label Info";
        public const string PrintScreenNavTimeEvent = "Print Screen Nav - Time";

        // counter prints
        public const string CounterPrintedSuperEvent = "Counter Printed superevent";
        /// <summary>
        /// Each value in this group starts with the abbreviation "Ctr:" as written.
        /// </summary>
        public const string CounterQuantity = "Ctr: Quantity";
        public const string CounterPrintFrom = "Ctr: Print from";
        public const string CounterReprinted = "Ctr: Reprinted";
        public const string CounterPrintFileType = "Ctr: Print file type";

        // sor
        public const string PrinterConnectionType = "Printer connection type";
        /// <summary>
        /// Says "Store on Print", which is different text from the "Store on Printer" entries
        /// above.
        /// </summary>
        public const string StoreOnPrintNumberOfLabels = "Store on Print - number of labels";

        // sor printers
        public const string I7500DoubleSidedPrintModeMismatch = "I7500 double-sided print mode mismatch";
   
        // supply remaining
        public const string SupplyRemainingInches = "Supply remaining inches";
        /// <summary>
        /// Same stem as SupplyRemainingInches; only the unit word differs. The ribbon pair below
        /// follows the same pattern.
        /// </summary>
        public const string SupplyRemainingPercentage = "Supply remaining percentage";

        // ribbon remaining
        public const string RibbonRemainingInches = "Ribbon remaining inches";
        public const string RibbonRemainingPercentage = "Ribbon remaining percentage";

        // replay client machine and user name
        public const string UserMachineName = "User machine name"; // analytic service doesn't support dictionary with empty string key. so not using string.empty.
        /// <summary>
        /// Belongs to the group under the empty-key note above; its text, like UserMachineName, is
        /// non-empty.
        /// </summary>
        public const string UsingSyranexDomain = "Using Syranex Domain";
        /// <summary>
        /// The text is shortened to "Lbl", and this value ends in "Inf" rather than "Info"; exact
        /// matches must use it as written.
        /// </summary>
        public const string StoreOnPrinterFirstLabelParagraphInfo = "Store On Printer First Lbl Paragraph Inf";
        public const string StoreOnPrinterFirstLabelFontInfo = "Store On Printer First Lbl Font Info";
        public const string StoreOnPrinterFirstLabelObjectsQty = "Store On Printer First Lbl Objects Qty";
        /// <summary>
        /// The same three items as the StoreOnPrinter entries above, without that prefix.
        /// </summary>
        public const string FirstLabelParagraphInfo = "First Lbl Paragraph Info";
        public const string FirstLabelFontInfo = "First Lbl Font Info";
        public const string FirstLabelObjectsQty = "First Lbl Objects Qty";

        // activity report
        public const string BreadCrumbNavigatedTo = "Navigated To";

        // Page events: Print Barcode (GS1) Element Strings Page
        public const string GS1BarcodeElementStringsSuperEvent = "GS1 Element Strings Dialog";
        /// <summary>
        /// The GS1 values name the dialog and the control they refer to; the superevent value has
        /// no "Barcode" in it.
        /// </summary>
        public const string GS1BarcodeElementStringsCloseButtonClicked = "GS1 Close Button";
        public const string GS1BarcodeElementStringsApplyButtonClicked = "GS1 Barcode Apply Button";
        public const string GS1BarcodeElementStringsSelected = "GS1 Element Strings Selected";
        public const string GS1BarcodeElementStringsFormatCloseClicked = "GS1 Element Strings Format Dialog Close Button";
        public const string GS1BarcodeElementStringsFormatSelected = "GS1 Element Strings Format Selected";
        public const string GS1BarcodeElementStringsBarcodeType = "GS1 Element Strings Barcode Type";
        public const string GS1BarcodeElementStringsExtensionType = "GS1 Element Strings Extension Type";
        public const string GS1BarcodeElementStringsExcelImportRefresh = "GS1 Excel Import Refresh Option Checked";
        // RFID Events
        public const string RfidDataSavedSuperEvent = "RFID Data Saved Super Event";
        /// <summary>
        /// RFID values begin with "RFID" in capitals, except RfidPartMismatch at the end of the
        /// group.
        /// </summary>
        public const string RfidEpcHasData = "RFID EPC Block Has Data";
        public const string RfidUserMemoryHasData = "RFID User Memory Block Has Data";
        public const string RfidPreviewType = "RFID Preview Type";
        public const string RfidInputType = "RFID Input Type";
        public const string RfidDataSourceType = "RFID Data Source";
        public const string RfidLockSettings = "RFID Lock Settings";
        /// <summary>
        /// The three "Applies To All Tags" values differ only in their final abbreviation, kept as
        /// written.
        /// </summary>
        public const string RfidAppliesToAllTagsAccessPW = "RFID Applies To All Tags Access PW";
        public const string RfidAppliesToAllTagsKillPW = "RFID Applies To All Tags Kill PW";
        public const string RfidAppliesToAllTagsPrevPW = "RFID Applies To All Tags Prev PW";
        public const string RfidKillPasswordDisabled = "RFID Kill Password Disabled";
        public const string RfidPasswordUsage = "RFID Password Usage";
        public const string RfidEPCSize = "RFID EPC Size";
        public const string RfidUserMemorySize = "RFID User Memory Size";
        public const string RfidAppLaunched = "RFID App Launched";
        public const string RfidAppClosed = "RFID App Closed";
        /// <summary>
        /// Uses the "Print page." prefix even though it is listed with the RFID entries.
        /// </summary>
        public const string RfidPartMismatch = "Print page. RFID Part Mismatch";

        //Printer Analytics events
        public const string PrinterAnalyticsDeleted = "Printer Analytics Deleted";
        /// <summary>
        /// Deleted/Delete Failed and Uploaded/Upload Failed form pairs of outcome values.
        /// </summary>
        public const string PrinterAnalyticsDeleteFailed = "Printer Analytics Delete Failed";
        public const string PrinterAnalyticsSerialNumber = "Printer Analytics Serial Number";
        public const string PrinterAnalyticsUploaded = "Printer Analytics Uploaded";
        public const string PrinterAnalyticsUploadFailed = "Printer Analytics Upload Failed";

        // Feature adoption during save and save as

        public const string FileSavedProject11FeatureSuperEvent = "Save. Project 11 Feature Super Event";
        /// <summary>
        /// Each value in this group begins with "Save." followed by the feature name.
        /// </summary>
        public const string FileSavedEmbeddedFontsEvent = "Save. Embedded fonts";
        public const string FileSavedEmbeddedFontsIncludedEvent = "Save. Embedded fonts included";
        public const string FileSavedGraphicPicklistEvent = "Save. Graphic picklist";
        public const string FileSavedGraphicPicklistUsesSyranexSVGEvent = "Save. Graphic picklist uses Syranex SVG";
        public const string FileSavedBarcodePicklistEvent = "Save. Barcode picklist";
        public const string FileSavedBarcodePicklistItemCountEvent = "Save. Barcode picklist item count";
        public const string FileSavedLabelQuantityCountEvent = "Save. Label Quantity Count";
        /// <summary>
        /// The last entry; its value extends the "Save. Label Quantity" stem used by the line
        /// above.
        /// </summary>
        public const string FileSavedLabelQuantityPromptAtPrintEvent = "Save. Label Quantity Prompt at Print";

        
    }
}
