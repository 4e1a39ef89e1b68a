/*
 * Integer horizontal and vertical offset pair used for one part's layout adjustment.
 */
namespace LayoutAdjustments
{
    public class Offset
    {
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
    }
}
