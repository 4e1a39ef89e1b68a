/*
 * Provides string constants used as configuration keys and values, plus a URI scheme prefix.
 */
namespace PrintEngine.UDF
{
    public static class ConfigConstants
    {
        public const string Entry = "Entry";
        public const string Description = "Description";
        public const string TypeId = "TypeId";
        public const string Assembly = "Assembly";
        public const string ClassName = "ClassName";
        public const string Tool = "Tool";
        public const string Entity = "Entity";
        public const string Renderer = "Renderer";
        public const string Shape = "Shape";
        public const string ShapePreview = "ShapePreview";
        public const string PrintRenderer = "PrintRenderer";
        /// <summary>
        /// The pack URI scheme prefix, including the colon and both slashes.
        /// </summary>
        public const string PackUriSyntax = "pack://";
    }
}
