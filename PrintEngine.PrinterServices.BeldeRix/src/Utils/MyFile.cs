/*
 * Deletes a file if it exists and returns false only when that throws, after logging. A missing
 * file counts as success, which lets GetLEDM, GetLEDMIo and PerformOp proceed.
 */
using System.IO;
using PrintEngine.Logging;

namespace Utils
{
    internal static class MyFile
    {
        /// <summary>
        /// Helper function to delete file.
        /// </summary>
        public static bool Delete(string filename)
        {
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            catch (System.Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                string message = ex.Message;
                return false;
            }
            return true;
        }
    }
}
