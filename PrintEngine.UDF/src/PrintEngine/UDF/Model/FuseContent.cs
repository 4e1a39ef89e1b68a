using System;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Text of a run of fuse modules on an old fuse bar (FuseBar).
    /// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    class FuseContent
    {
        public FuseContent(string text, int modulesCount)
        {
            Text = text;
            ModulesCount = modulesCount;
        }

        public string Text { get; set; }

        public int ModulesCount { get; set; }
    }
}
