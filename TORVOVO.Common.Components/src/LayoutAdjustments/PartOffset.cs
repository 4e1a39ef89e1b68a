/*
 * Names a part and holds its offsets with and without rotation.
 */
namespace LayoutAdjustments
{
    public class PartOffset
    {
        public string PartName { get; set; }

        public Offset WithRotation { get; set; }
        public Offset WithoutRotation { get; set; }
    }
}
