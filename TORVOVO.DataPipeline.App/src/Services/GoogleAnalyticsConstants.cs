/*
 * Fixed strings naming analytics events and their category for the Data Pipeline app. Most names
 * carry an area prefix such as "Data.", "Template.", "Mapping." or "Printer.". Because each value
 * is const, it is copied into the code that uses it, so changing a text requires rebuilding those
 * callers.
 */
namespace TORVOVO.DataPipeline.App.Services;

public static class GoogleAnalyticsConstants
{
    /// <summary>
    /// The app name and the action category share the text "Data Pipeline" but are separate
    /// constants, so either one can change on its own.
    /// </summary>
    public const string DataPipelineAppName = "Data Pipeline";

    public const string ActionCategoryDataPipeline = "Data Pipeline";

    /// <summary>
    /// Channel-level events, with no area prefix.
    /// </summary>
    public const string NumberOfChannelsDefined = "Number of configured channels";
    public const string NewChannelStarted = "New channel started";
    public const string ChannelRemoved = "Channel removed";
    
    public const string PrintJobHistoryDisplayed = "Print job history displayed";
    
    // Data
    public const string ExtensionDataUsed = "Data. Extension used";
    public const string PostProcessingActionSelected = "Data. Post processing action";
    public const string ReprintAllowed = "Data. Reprint allowed";
    
    // Template
    public const string TemplateTypeUsed = "Template. Type used";
    public const string TemplateLabelPartUsed = "Template. Label Part used";
    public const string TemplateCombinedFieldIncluded = "Template. Combined field included";
    
    // Mapping
    public const string MappingDelimiterUsed = "Mapping. Delimiter used";
    public const string MappingEncapsulationUsed = "Mapping. Encapsulation used";
    public const string MappingObjectMapping = "Mapping. Object mapping";
    public const string MappingOptionalControlFieldsUsed = "Mapping. Optional control fields";
    
    // Printer Options
    public const string Printer_PrinterSelected = "Printer. Printer selected";
    public const string Printer_PrintReverse = "Printer. Print labels in reverse order selected";
    public const string Printer_VerifyInstalledPart = "Printer. Verify installed part before printing selected";
    public const string Printer_JobSeparatorsBeginning = "Printer. Job separators at beginning of job";
    public const string Printer_JobSeparatorsEnd = "Printer. Job separators at end of job";
    public const string Printer_PortSelected = "Printer. Port selected";
    public const string Printer_FileTypeSelected = "Printer. File type selected";

    /// <summary>
    /// Label for a configuration's GUID, outside the prefixed groups.
    /// </summary>
    public const string ConfigGUID = "Config GUID";

    /// <summary>
    /// The export method and design-only use labels carry a "Data Pipeline." prefix; the job
    /// reprint label has none.
    /// </summary>
    public const string Data_Pipeline_Export_Method = "Data Pipeline. Export method";
    public const string JobHistory_ReprintJob = "Print job is reprinted";
    public const string DesignOnlyFileUseAttempt = "Data Pipeline. Design only file use attempt";
}
