/*
 * Holds four string constants, each equal to its own name, for the bitmap and PDF renderers, plain
 * and outline.
 */
namespace ExportUDF
{
    public static class ConfigConstants
    {
        public const string BitmapRenderer = "BitmapRenderer";
        public const string BitmapOutlineRenderer = "BitmapOutlineRenderer";
        public const string PDFRenderer = "PDFRenderer";
        public const string PDFOutlineRenderer = "PDFOutlineRenderer";
    }
}
