// ReSharper disable CheckNamespace
namespace PrintEngine.LabelShapePropertiesControl
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Tells the factory and the holder which corner of the shape a panel is anchored to; the
    /// controller uses only TopLeft and BottomLeft.
    /// </summary>
    public enum PlacementPoint
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Floating
    }
}
