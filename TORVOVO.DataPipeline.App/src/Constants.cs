using System;


namespace TORVOVO.DataPipeline.App
{
    /// <summary>
    /// Static class with constants used in BW4 pipeline Add-ins
    /// </summary>
    public static class Constants
    {
        #region Contract types

        /// <summary>
        /// Contract type for drag and drop tab content
        /// </summary>       
        public const string CONTRACT_TYPE_TAB_CONTENT_DRAG_AND_DROP = "DragAndDropTabContent";

        /// <summary>
        /// Contract type for tab content
        /// </summary>     
        public const string CONTRACT_TYPE_TAB_CONTENT = "TabContent";

        /// <summary>
        /// Contract type for file operations
        /// </summary>     
        public const string CONTRACT_TYPE_FILE_OPERATIONS = "FileOperations";

        /// <summary>
        /// Contract type for a shared ToolItem collection
        /// </summary>  
        public const string CONTRACT_TYPE_TOOLITEM_COLLECTION = "ToolItemCollection";

        #endregion
        #region Print Related Constants

        /// <summary>
        /// Constant used to ask per file prompt when printing on Files tab
        /// </summary>
        public const string IsFilePromptAtPrint = "IsFilePromptAtPrint";

        #endregion

        #region Template Mapping Related Constants

        /// <summary>
        /// Used for layout across terminal strip zones
        /// </summary>    
        public const string LAYOUT_ACROSS_TERMINAL_STRIP_ZONES = "LayoutAcrossTerminalStripZones";

        /// <summary>
        /// Used for layout across standard Part zones
        /// </summary>    
        public const string LAYOUT_ACROSS_STANDARD_PART_ZONES = "LayoutAcrossStandardPartZones";
        

        /// <summary>
        /// Used for passing pipeline order of the label
        /// </summary>    
        public const string LABEL_ORDER_ON_DRAG_AND_DROP = "LabelOrder";

        /// <summary>
        /// Used for passing udfDataSchemeId when switching the UI
        /// from the browsestep to the edit step 
        /// </summary>
        public const string UDFDATASCHEMEID_TO_UPDATE_UI_TO = "UdfDataSchemeToUpdateUI";

        /// <summary>
        /// Used for passing bool flag if entities should be generated on new BarcodeZones and DataBoundTextZones and delete intersecting objects 
        /// while dragging from data source on terminal strip zones and standard part zones
        /// </summary>
        public const string SHOULD_GENERATE_ENTITIES_ON_NEW_ZONES_AND_DELETE_INTERSECTING_OBJECTS = "ShouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects";

        /// <summary>
        /// Used for checking if to show validation when overwriting data on drag and drop or match field
        /// </summary>    
        public const string SHOULD_VALIDATE_OVERWRITE_DATA = "ShouldValidateOverwriteData";

        /// <summary>
        /// Used for passing overwrite data question
        /// </summary>    
        public const string OVERWRITE_DATA_QUESTION = "OverwriteDataQuestion";

        /// <summary>
        /// Used for passing flag for whether or not to limit the text pattern to legal values
        /// for this zone.
        /// </summary>    
        public const string SHOULD_LIMIT_LABEL_PATTERN = "ShouldLimitLabelPattern";

        #endregion

        #region Graphic Monochromize Related Constants

        /// <summary>
        /// Used for alternate color set id
        /// </summary>    
        public const string ALTERNATE_COLOR_SET_ID = "AlternateColorSetId";

        /// <summary>
        /// Used for passing color type
        /// </summary>    
        public const string COLOR_TYPE = "ColorType";

        /// <summary>
        /// Used for controlling whether or not we post a warning
        /// </summary>    
        public const string SHOULD_SHOW_EDIT_GRAPHIC_WARNING = "ShouldShowEditGraphicWarning";

        /// <summary>
        /// Used for remembering the monochromization settings last used
        /// </summary>    
        public const string MONOCHROMIZATION_DEFAULTS = "MonochromizationDefaults";

        #endregion

        #region Print Constants
        /// <summary>
        /// Used for passing printer driver name
        /// </summary>    
        public const string PRINTER_DRIVER_NAME = "PrinterDriverName";

        /// <summary>
        /// Used for passing print channel
        /// </summary>    
        public const string PRINT_CHANNEL = "PrintChannel";

        #endregion
        #region Analytics
        /// <summary>
        /// Keys and values below are analytics event names and property values; renaming them
        /// splits the reported data.
        /// </summary>
        public const string NUMBER_OF_TEMPLATES = "Template. Number of templates";
        /// <summary>
        /// Value reported for NUMBER_OF_TEMPLATES when one template is used; TEMPLATE_FOLDER is
        /// reported instead when a folder is used.
        /// </summary>
        public const string SINGLE_TEMPLATE = "1";
        public const string TEMPLATE_FOLDER = "Folder";

        public const string TEMPLATE_TYPE_USED = "Template. Type used";
        /// <summary>
        /// Joins several template type names into one analytics value, for example "A, B".
        /// </summary>
        public const string TEMPLATE_TYPE_SEPARATOR = ", ";

        public const string LABEL_PART_USED = "Template. Label Part used";
        public const string LABEL_PART_USED_SUPEREVENT = "Multiple Label Parts Superevent";

        public const string PIPELINE_PRINTER_SUPEREVENT = "Pipeline Printer Super Event";
        public const string PIPELINE_MAPPING_COMPLETE_SUPEREVENT = "Pipeline Mapping Complete Super Event";
        public const string PIPELINE_CONFIG_SENT_SUPEREVENT = "Pipeline Config Sent Super Event";

        public const string MAPPING_SINGLE_TEMPLATE = "Mapping method single template";
        public const string MAPPING_MULTIPLE_TEMPLATES = "Mapping method multiple templates";

        public const string MAPPING_METHOD_COMBINATION = "Combination";
        public const string MAPPING_METHOD_DRAG_DROP = "Drag and drop";
        public const string MAPPING_METHOD_MATCH_FIELDS = "Match fields";

        public const string MAPPING_OPTIONAL_CONTROL_FIELDS = "Mapping. Optional control fields";
        public const string OPTIONAL_CONTROLS_TEMPLATE = "Template";
        public const string OPTIONAL_CONTROLS_PRINTER = "Printer";
        public const string OPTIONAL_CONTROLS_COPIES = "Copies";
        /// <summary>
        /// Joins the chosen optional controls, for example "Template + Copies";
        /// OPTIONAL_CONTROLS_NONE is reported when none is chosen.
        /// </summary>
        public const string OPTIONAL_CONTROLS_SEPARATOR = " + ";
        public const string OPTIONAL_CONTROLS_NONE = "No controls";

        #endregion

        #region ViewStackNavigation
        /// <summary>
        /// A key string despite sitting in the navigation region; its text has the same form as the
        /// analytics names.
        /// </summary>
        public const string DEFAULT_PRINT_COPIES = "Printer. Default Print Copies";
        #endregion
       
        /// <summary>
        /// These are static fields, not constants, so any code can reassign them at runtime.
        /// </summary>
        public static string EventViewerComponentFolder = "DaEventViewer";
        public static string EventViewerComponentSetupFolder = "DaEventViewerSetup";
        public static string EventViewerMSIFileName = "DaEventViewerSetup.msi";
        public static string EventViewerVersionFileName = "Version.txt";
    }
}
