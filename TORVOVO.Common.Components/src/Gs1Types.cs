// Written for the build: the GS1 barcode builder's sections, the data extensions an element
// string can take its value from, and the human-readable formats offered for element strings.
namespace TORVOVO.Common.Components
{
    /// <summary>The page that the GS1 barcode builder shows.</summary>
    public enum Gs1BarcodeBuilderSection
    {
        DefineStructure,
        DataSources,
    }

    /// <summary>Where an element string's value comes from besides manual entry.</summary>
    public enum Gs1Extensions
    {
        None,
        ExcelImport,
        Sequence,
        DateTime,
        CombineFields,
    }

    /// <summary>How the application identifiers are shown in the human-readable text.</summary>
    public enum Gs1HriFormatOptionTags
    {
        IdentifierParentheses,
        IdentifierParenthesesAndSpaces,
    }
}
