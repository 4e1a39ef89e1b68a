using System;
using System.IO;

// PiclClient imports this namespace; the constants themselves stand in TELRALOR.Common, where
// FileService (which does not import it) finds them too.
namespace TELRALOR.Common.Objects.Constants { }

namespace TELRALOR.Common
{
    /// <summary>
    /// Folders and status values shared by the services and the printer clients.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// FileUploadResponse.ServiceResult values after which the file bytes follow on the stream.
        /// </summary>
        public static readonly string[] FILE_UPLOAD_OK_STATUSES = { "OK", "Success" };

        /// <summary>
        /// Where the printer driver writes its logs.
        /// </summary>
        public static readonly string SOURCE_DRIVER_LOGS_FOLDER =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syranex", "Driver Logs");

        /// <summary>
        /// Where the Syranex communication service writes its logs.
        /// </summary>
        public static readonly string BCS_LOGS_FOLDER_PATH =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syranex", "Syranex Communication Service", "Logs");

        /// <summary>
        /// Log folders on the printer, browsed and uploaded by the printer-log export.
        /// </summary>
        public static readonly string[] PRINTER_ANALYTICS_FOLDERS = { "/analytics/logs", "/analytics/events" };

        /// <summary>
        /// Log folders on printers with a 1.0 firmware.
        /// </summary>
        public static readonly string[] PRINTER_1_0_ANALYTICS_FOLDERS = { "/analytics" };
    }
}
