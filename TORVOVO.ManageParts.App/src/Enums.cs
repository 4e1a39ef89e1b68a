// Written for the build: the app's own enums, with the members its files name.
namespace TORVOVO.ManageParts.App
{
    /// <summary>Where a new part's data came from (sent with the analytics of a created part).</summary>
    public enum PartSource
    {
        BlankPart,
        ExistingPart,
        InstalledPartSupply
    }

    /// <summary>The measurement that the user edits, outlined on the part preview.</summary>
    public enum EditingPartType
    {
        None,
        Width,
        Length,
        LinerWidth,
        LeftMargin,
        TopMargin,
        HorizontalGaps,
        VerticalGaps
    }

    /// <summary>Why the installed supply of the selected printer cannot be read.</summary>
    public enum PrinterErrorState
    {
        None,
        NotSmart,
        NotSmartFlash,
        UnknownPart
    }
}
