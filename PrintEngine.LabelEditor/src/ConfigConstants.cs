/*
 * Holds one string constant, PreviewBuilder, whose value equals its own name.
 */
namespace PrintEngine.LabelEditor
{
    public static class ConfigConstants
    {
        public const string PreviewBuilder = "PreviewBuilder";
    }
}
