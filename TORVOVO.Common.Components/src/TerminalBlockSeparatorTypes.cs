// Written for the build: the separator drawn between terminal blocks, and the corner of a block
// that a separator's name refers to (TerminalBlockUtilities, TerminalBlockPartInfoExtensions).
namespace TORVOVO.Common.Components
{
    public enum TerminalBlockSeparatorType
    {
        None,
        Line,
        Tick,
        Fill,
    }

    public enum TerminalBlockSeparatorPositionType
    {
        TopLeft,
        ButtonLeft,
        TopRight,
        ButtonRight,
    }
}
