/*
 * Identifies which of the three curve points a resize handle moves.
 */
namespace LabelEditor.TextOnCurve
{
    public enum ArcHandleType
    {
        First = 0,
        Second = 1,
        Third = 2,
    }
}
