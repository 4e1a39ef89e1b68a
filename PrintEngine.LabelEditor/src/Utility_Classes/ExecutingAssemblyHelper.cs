using System;
using System.IO;
using System.Reflection;

namespace PrintEngine.LabelEditor.Utility_Classes
{
    internal static class ExecutingAssemblyHelper
    {
        /// <summary>
        /// Helper to get the executing path of the .exe.
        /// </summary>
        /// <returns>The path the .exe is located.</returns>
        internal static String GetExecutingPath()
        {
            // CodeBase is a file URI; LocalPath turns it into a plain file system path.
            Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            return System.IO.Path.GetDirectoryName(uri.LocalPath);
        }
    }
}
