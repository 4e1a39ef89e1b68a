// Written for the build: the app's query of the App Store's printer upgrade list (firmware and label
// libraries). The client these calls name, TORVOVO.Licensing.Presentation.AppStoreManager, is out of
// that assembly's build (its other methods take the shell's PackItem); this class holds only the member the app calls,
// made the same way: GET <AppStoreServerUrl>printerinfo?useDev=true, read with DataContractSerializer.
// Once TORVOVO.Licensing.Presentation's AppStoreManager builds, this file can go and the app uses that one.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using AppStoreServiceDtos;
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.NetworkPrinters.App
{
    internal class AppStoreManager
    {
        public IEnumerable<PrinterUpgradeInfoDto> GetPrinterUpgradeInfosFromAppStore()
        {
            var appSettings = BWServiceLocator.Current.GetInstance<AppSettingsManager>();
            var webRequest = (HttpWebRequest)WebRequest.Create(appSettings.AppStoreServerUrl + "printerinfo?useDev=true");
            webRequest.Method = "GET";
            webRequest.Accept = "application/xml";
            webRequest.Headers["Language"] = CultureInfo.CurrentCulture.Name;

            using (var response = (HttpWebResponse)webRequest.GetResponse())
            using (Stream responseStream = response.GetResponseStream())
            {
                var serializer = new DataContractSerializer(typeof(IEnumerable<PrinterUpgradeInfoDto>));
                return (IEnumerable<PrinterUpgradeInfoDto>)serializer.ReadObject(responseStream);
            }
        }
    }
}
