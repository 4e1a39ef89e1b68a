/*
 * Holds shared string keys for configuration entries, such as entry, type id, assembly and class
 * name, together with the pack URI scheme prefix.
 */
namespace PrintEngine.UDF.Version1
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

        /// <summary>
        /// The scheme part of a WPF pack URI, including its double slash.
        /// </summary>
        public const string PackUriSyntax = "pack://";
    }
}
