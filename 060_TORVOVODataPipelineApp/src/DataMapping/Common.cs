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
