namespace TORVOVO.DataPipeline.App.DataMapping;

/// <summary>
/// Mapping's own copy; it is separate from the ChannelSetup enum of the same name.
/// </summary>
public enum DelimiterOption
{
    Tab,
    Comma,
    Semicolon,
    UserDefined,
}

public enum EncapsulatorOption
{
    Auto,
    UserDefined,
    None,
}

public enum DefaultTemplateSelectionMode
{
    FirstAdded,
    HighestMappedFieldsCount,
}

public enum TemplateOverrideMode
{
    All,
    ExplicitListOnly,
}

/// <summary>
/// The file formats that the LabelMark software writes in a template's FileFormat header.
/// </summary>
public enum LabelMarkFileFormat
{
    L6T,
}
