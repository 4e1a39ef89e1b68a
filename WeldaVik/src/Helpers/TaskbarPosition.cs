/*
 * Taskbar edge whose values match ABE; Unknown (-1) means undetermined.
 */
namespace TORVOVO.Shell.Helpers
{
    public enum TaskbarPosition
    {
        Unknown = -1,
        Left,
        Top,
        Right,
        Bottom
    }
}
