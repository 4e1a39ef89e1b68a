// Stand-in for the licence server's web services (com.softwarekey.Client.WebService.*): the
// licence service (InfoCheck, UpdateRegistration) and the activation service. This stand-in server
// knows no licence: it refuses every request with an error, as the real server refuses unknown
// licence ids and passwords. Nothing is sent over the network.
using System.Xml;
using com.softwarekey.Client.Utils.Xml;

namespace com.softwarekey.Client.WebService
{
    internal static class LicenseServer
    {
        /// <summary>The error the stand-in server answers every request with.</summary>
        public const int LicenseNotFoundError = 5008;
        public const string LicenseNotFoundMessage = "The licence ID or password is not valid.";

        /// <summary>A response document in the shape of the request: ResultCode 1 and the error.</summary>
        public static XmlNode Refuse(string requestXml, string responseName)
        {
            var request = new XmlDocument();
            request.LoadXml(requestXml);

            var response = new XmlDocument();
            var root = response.CreateElement(responseName);
            response.AppendChild(root);
            var privateData = response.CreateElement("PrivateData");
            root.AppendChild(privateData);
            XmlValues.Write(privateData, "ResultCode", 1);
            XmlValues.Write(privateData, "ErrorNumber", LicenseNotFoundError);
            XmlValues.Write(privateData, "ErrorMessage", LicenseNotFoundMessage);
            return root;
        }
    }
}

namespace com.softwarekey.Client.WebService.XmlLicenseService
{
    /// <summary>The licence web service at Url (stand-in: refuses every request).</summary>
    public class XmlLicenseService
    {
        public string Url { get; set; }

        public XmlNode InfoCheck(string requestXml) => LicenseServer.Refuse(requestXml, "InfoCheck");

        public XmlNode UpdateRegistration(string requestXml) => LicenseServer.Refuse(requestXml, "UpdateRegistration");
    }
}

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    /// <summary>The activation web service at Url (stand-in: refuses every request).</summary>
    public class XmlActivationService
    {
        public string Url { get; set; }

        public XmlNode ActivateInstallationLicenseFile(string requestXml) => LicenseServer.Refuse(requestXml, "ActivateInstallationLicenseFile");
    }
}
