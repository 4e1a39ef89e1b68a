// Written for the build: the add-ins folder helper that the data pipeline's analytics settings use.
using System.IO;

namespace TORVOVO.Common
{
    public static class Utilities
    {
        /// <summary>The data pipeline add-in's folder under the add-ins folder.</summary>
        public const string DATAPIPELINE_APPLICATION_FOLDER = "TORVOVO.DataPipeline.App";

        /// <summary>
        /// The folder base_dir beside the folder of this add-in, that is, under the add-ins folder in
        /// which the shell finds its apps (Addins\&lt;app folder&gt;).
        /// </summary>
        public static string GetAddInsComponentPath(string base_dir)
        {
            var addInFolder = Path.GetDirectoryName(typeof(Utilities).Assembly.Location);
            return Path.Combine(Path.GetDirectoryName(addInFolder), base_dir);
        }
    }
}
