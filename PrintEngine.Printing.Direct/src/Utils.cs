// Written for the build: the fill-trim choices that ColorPanel.EndFill compares against.
namespace PrintEngine.Printing.Direct
{
    public static class Utils
    {
        public enum PanelFillType
        {
            FillTrimTrail = 1,
            FillTrimTrailLead = 2,
        }
    }
}
