/*
 * Holds three fixed RGB colors as public static fields shared by every caller.
 */
using System.Windows.Media;

namespace LabelEditor.EquipmentVisuals
{
    public static class LeanVisualDefaultColorsShapes
    {
        public static Color RED_COLOR = Color.FromRgb(0xc8,0x1f,0x1f);
        public static Color YELLOW_COLOR = Color.FromRgb(0xff, 0xcd, 0x00);
        public static Color GREEN_COLOR = Color.FromRgb(0x3c, 0x84, 0x34);
    }
}
