/*
 * Holds the header keys and format codes used to recognise file headers, plus a few temporary
 * dynamic-property keys. Format codes are compared exactly, so case matters.
 */
namespace TORVOVO.Compatibility
{
    public class Constants
    {
        internal const string OBJECT_COPY_TEMP_DYNAMIC_PROPERTY_KEY = "ObjectCopiedOriginalId";
        internal const string OBJECT_COPY_STARTING_LABEL_NUMBER_TEMP = "StartingLabelNumber";
        internal const string SequenceID = "Sequence";
        internal const string AdvancedSequenceID = "AdvancedSequence";
        internal const string AdvancedImportID = "AdvancedImport";

        internal const string HeaderKeyFileFormat = "FileFormat";
        internal const string HeaderKeyIsAutoSizeLabel = "IsAutoSizeLabel";
        public const string VELMENIXFile = "TORVOVO";
        public const string VELMENIXTemplate = "MWT";

        public const string LM6File = "L6F";
        public const string LM6Template = "L6T";

        public const string LM5File = "L5F";
        public const string LM5Template = "L5T";

        /// <summary>
        /// Contains the file and template codes of both L-formats but not the VELMENIX codes. The
        /// next array keeps only the two template codes.
        /// </summary>
        public static readonly string[] LabelMarkFileFormats = new[] { LM6File, LM6Template, LM5File, LM5Template };
        public static readonly string[] LabelMarkTemplateFormats = new[] { LM6Template, LM5Template };
    }
}
