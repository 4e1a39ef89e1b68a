namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Application ids (as in each add-in's manifest and AddIn attribute, which also names its
    /// AppDomain), editor ids and keys shared by the shell and its applications.
    /// </summary>
    public static class ApplicationConstants
    {
        public const string PRINTSTATION = "PrintStation";
        public const string TEMPLATE_EDITOR = "TemplateEditor";
        public const string CUSTOM_PRO_APP_NAME = "CustomPro";
        public const string CUSTOM_LITE_APP_NAME = "CustomLite";
        public const string TEXTLABELS = "TextLabels";
        public const string SCANANDPRINT = "ScanAndPrint";
        public const string DATA_AUTOMATION = "DataAutomation";
        public const string COMBINE_FIELDS_TOOL = "CombineFields";
        public const string FLIP_FLOP = "FlipFlop";
        public const string ASSET_APP = "AssetApp";
        public const string TERMINAL_BLOCK_ID = "TerminalBlock";

        public const string EXPRESS_SIGNS_APP_NAME = "SignMarker";
        public const string ARROWTAPE_APP_NAME = "ArrowMarker";
        public const string US_PIPEMARKER_APP_NAME = "USPipeMarker";
        public const string CLP_PIPEMARKER_APP_NAME = "ClpPipeMarker";
        public const string CLPROLLFORM_PIPEMARKER_APP_NAME = "ClpRollformPipeMarker";
        public const string AUSTRALIAN_PIPEMARKER_APP_NAME = "AustralianPipeMarker";

        /// <summary>Applications that run without the shared message service.</summary>
        public static readonly string[] NO_MESSAGE_SERVICE_APP_NAMES = { SCANANDPRINT, DATA_AUTOMATION };

        /// <summary>Suffix of a counter's file name after its scheme id.</summary>
        public const string COUNTER_FILE_NAME = "_Counter.xml";

        /// <summary>Keys of the application properties that the shell hands to the applications.</summary>
        public const string ISGRANDFATHERED_KEY = "IsGrandfathered";
        public const string ForceCloseApplication = "ForceCloseApplication";
    }
}
