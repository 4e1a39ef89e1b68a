/*
 * Groups one substrate area's offsets, size, rotation, shape and printability, where each nullable
 * field may be absent.
 */
namespace PrintEngine.PrinterServices.PICL
{
    public struct SubstrateArea
    {
        public int? HorizontalOffset;
        public int? VerticalOffset;
        public int? Height;
        public int? Width;
        public int? Rotation;
        public string Shape;
        public bool? IsPrintable;
    }
}
