using System.IO;


namespace TORVOVO.Common.Components
{
    public static class InkjetPrintQualityFileHelper
    {

        static string _inkjetPrintQualityPath;
        #region Properties
        // ***   ALL PATHS SHOULD BE EXAMINED TO BE EXISTING BEFORE BEING USED   ***
        public static string InkjetPrintQualityPath
        {
            get
            {
                return _inkjetPrintQualityPath;
            }
            set
            {
                // The directory is created before the path is stored. If creation throws, the
                // previous value is kept. A null or empty value throws here.
                OnSetDirectoryPath(value);
                _inkjetPrintQualityPath = value;
            }
        }
        #endregion Properties

        /// <summary>
        /// Creates the new diectory if its not there
        /// </summary>
        /// <param name="value"></param>
        private static void OnSetDirectoryPath(string value)
        {
            Directory.CreateDirectory(value);
        }
    }

}
