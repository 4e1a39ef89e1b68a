// Written for the build: the names of the entity properties that hold a GS1 barcode's
// human-readable-text options, read by SyranexGS1Service.
namespace TORVOVO.Common.Components
{
    public static class LabelTemplateConstants
    {
        public const string IsGs1HriMultiline = "IsGs1HriMultiline";
        public const string IsGs1HriIncludeSpaces = "IsGs1HriIncludeSpaces";
    }
}
