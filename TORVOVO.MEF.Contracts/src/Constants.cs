namespace TORVOVO.MEF.Contracts
{
    /// <summary>
    /// A container for common data keys. These keys are commonly used to identify specialize extensions
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Constant identifying an extension whose designs can influence TabContent and ToolItems
        /// </summary>
        public const string CONTRACT_TYPE_TAB_CONTENT_DRAG_AND_DROP = "DragAndDropTabContent";

        /// <summary>
        /// Constant identifying an extension whose purpose is to influence UI (description tab and tool items)
        /// </summary>
        public const string CONTRACT_TYPE_TAB_CONTENT = "TabContent";

        /// <summary>
        /// Constant identifying an extension whose designs can affect the Open and Save File operations
        /// </summary>
        public const string CONTRACT_TYPE_FILE_OPERATIONS = "FileOperations";

        /// <summary>
        /// Constant identifying an extension with ToolItems that we should add to the specific MWP ToolBar
        /// </summary>
        public const string CONTRACT_TYPE_TOOLITEM_COLLECTION = "ToolItemCollection";

        #region ApplicationSpecificInformation
        /// <summary>
        /// The key text equals the constant's own name, so renaming the constant also changes the
        /// key stored in dictionaries.
        /// </summary>
        public const string IsFilePromptAtPrint = nameof(IsFilePromptAtPrint);

        //LabelEditor
        public const string LAYOUT_ACROSS_TERMINAL_STRIP_ZONES = "LayoutAcrossTerminalStripZones";
        /// <summary>
        /// These keys index the ApplicationSpecificInfo dictionary, so the string values, not the
        /// constant names, must stay the same on both the writing and the reading side.
        /// </summary>
        public const string LAYOUT_ACROSS_STANDARD_PART_ZONES = "LayoutAcrossStandardPartZones";
        /// <summary>
        /// The constant name and its key text differ; match on the string value when searching for
        /// readers of this entry.
        /// </summary>
        public const string LABEL_ORDER_ON_DRAG_AND_DROP = "LabelOrder";
        /// <summary>
        /// The key text differs from the constant name, so match on the string value, not on the
        /// name, when looking for uses.
        /// </summary>
        public const string UDFDATASCHEMEID_TO_UPDATE_UI_TO = "UdfDataSchemeToUpdateUI";
        /// <summary>
        /// The key text repeats the constant name; changing either one alone does not affect
        /// lookups made with the other.
        /// </summary>
        public const string SHOULD_GENERATE_ENTITIES_ON_NEW_ZONES_AND_DELETE_INTERSECTING_OBJECTS = "ShouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects";
        public const string SHOULD_VALIDATE_OVERWRITE_DATA = "ShouldValidateOverwriteData";
        public const string OVERWRITE_DATA_QUESTION = "OverwriteDataQuestion";
        public const string SHOULD_LIMIT_LABEL_PATTERN = "ShouldLimitLabelPattern";
        public const string ALTERNATE_COLOR_SET_ID = "AlternateColorSetId";
        public const string COLOR_TYPE = "ColorType";
        public const string SHOULD_SHOW_EDIT_GRAPHIC_WARNING = "ShouldShowEditGraphicWarning";

        // A constant containing any monochomize defaults
        // We can then pass this around to all the monochromize editors
        public const string MONOCHROMIZATION_DEFAULTS = "MonochromizationDefaults";

        // Print
        public const string PRINTER_DRIVER_NAME = "PrinterDriverName";
        #endregion ApplicationSpecificInformation
    }
}
