// Written for the build: the print page's collection of a printer's analytics files. It copies the
// files from the printer into the user's temporary folder through the printer services wrapper. The
// analytics upload service is outside this code base: this stand-in uploads nothing, and logs what it
// would hand on.
using System.IO;
using System.Threading.Tasks;
using log4net;

namespace TORVOVO.Common.Components.Controls.PrintControl
{
    public class PrinterAnalytics
    {
        private readonly CommonUserSettingsManager _commonSettings;
        private readonly PrinterServicesWrapper _printerServices;
        private readonly string _clientId;
        private readonly string _licenseId;
        private readonly string _printerName;
        private readonly string _printerFriendlyName;
        private readonly string _printerSerial;
        private readonly string _driverName;

        public PrinterAnalytics(CommonUserSettingsManager commonSettings, PrinterServicesWrapper printerServices, string clientId, string licenseId,
            string printerName, string printerFriendlyName, string printerSerial, string driverName)
        {
            _commonSettings = commonSettings;
            _printerServices = printerServices;
            _clientId = clientId;
            _licenseId = licenseId;
            _printerName = printerName;
            _printerFriendlyName = printerFriendlyName;
            _printerSerial = printerSerial;
            _driverName = driverName;
        }

        /// <summary>
        /// Copies the printer's analytics files into a temporary folder of this printer, then hands
        /// them to the upload service at uploadBaseUrl (not part of this code base: logged only).
        /// </summary>
        public Task GetPrinterAnalyticsUploadedAsync(string uploadBaseUrl, ILog logger)
        {
            return Task.Run(() =>
            {
                string folder = Path.Combine(Path.GetTempPath(), "PrinterAnalytics", string.IsNullOrEmpty(_printerSerial) ? _driverName : _printerSerial);
                _printerServices.GetPrinterAnalyticsFiles(_printerName, _driverName, folder);
                int frequency = _commonSettings != null ? _commonSettings.PrinterAnalyticsFileUploadFrequencyMinutes : 0;
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
                logger.Debug($"Printer Analytics - {files.Length} file(s) of {_printerFriendlyName} ({_printerSerial}) for client {_clientId}, license {_licenseId}, every {frequency} minutes; upload service {uploadBaseUrl} not available, nothing uploaded.");
            });
        }
    }
}
