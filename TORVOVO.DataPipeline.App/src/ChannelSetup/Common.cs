/*
 * Shared option sets for channel setup: two template file extensions written without a leading
 * dot, delimiter and deploy choices, and tile progress states.
 */
namespace TORVOVO.DataPipeline.App.ChannelSetup;

public static class TemplateFileExtensions
{
    public const string L6T = "l6t";
    public const string BWT = "bwt";
}

public enum DelimiterOption
{
    Tab,
    Comma,
    Semicolon,
    UserDefined,
}

public enum DeployOption
{
    SendToPrinter,
    SaveLocally,
}

public enum TileState
{
    Pending,
    Active,
    Completed
}
