// Stand-in for the licence server request classes (com.softwarekey.Client.WebService): each builds
// its request document, sends it to its service and reads the response.
using System;
using System.Globalization;
using System.Xml;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.Utils.Xml;
using com.softwarekey.Client.WebService.XmlLicenseService;

namespace com.softwarekey.Client.WebService
{
    public abstract class WebServiceCall
    {
        public int LicenseID { get; set; }

        public string Password { get; set; }

        public LicenseError LastError { get; protected set; } = new LicenseError(0, string.Empty);

        /// <summary>The request as a document; its root is named after the call.</summary>
        public string GeneratePlainTextRequest()
        {
            var document = new XmlDocument();
            var root = document.CreateElement(RequestName);
            document.AppendChild(root);
            var privateData = document.CreateElement("PrivateData");
            root.AppendChild(privateData);
            XmlValues.Write(privateData, nameof(LicenseID), LicenseID);
            XmlValues.Write(privateData, nameof(Password), Password);
            WriteRequest(privateData);
            XmlValues.Write(privateData, "ClientDateTime", DateTime.UtcNow);
            return document.OuterXml;
        }

        /// <summary>Reads a response: true when its ResultCode is 0, else LastError holds its error.</summary>
        public bool ProcessResponse(ref XmlNode response)
        {
            var privateData = response?.SelectSingleNode("PrivateData");
            if (privateData == null)
            {
                LastError = new LicenseError(9102, "The response of the web service could not be read.");
                return false;
            }

            if (XmlValues.ReadInt(privateData, "ResultCode") != 0)
            {
                LastError = new LicenseError(XmlValues.ReadInt(privateData, "ErrorNumber"), XmlValues.ReadString(privateData, "ErrorMessage"));
                return false;
            }

            ReadResponse(privateData);
            LastError = new LicenseError(0, string.Empty);
            return true;
        }

        protected abstract string RequestName { get; }

        protected virtual void WriteRequest(XmlElement privateData)
        {
        }

        protected virtual void ReadResponse(XmlNode privateData)
        {
        }
    }

    /// <summary>Asks the licence service for the product and registration data of a licence.</summary>
    public class InfoCheck : WebServiceCall
    {
        private readonly XmlLicenseService.XmlLicenseService _service;

        public InfoCheck(XmlLicenseService.XmlLicenseService service)
        {
            _service = service;
        }

        public int ProductID { get; private set; }
        public int ProdOptionID { get; private set; }
        public string Company { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string Address1 { get; private set; }
        public string Address2 { get; private set; }
        public string City { get; private set; }
        public string StateProvince { get; private set; }
        public string PostalCode { get; private set; }
        public string Country { get; private set; }
        public string Phone { get; private set; }
        public string Fax { get; private set; }
        public string Email { get; private set; }

        protected override string RequestName => "InfoCheck";

        public bool CallWebService()
        {
            var response = _service.InfoCheck(GeneratePlainTextRequest());
            return ProcessResponse(ref response);
        }

        protected override void ReadResponse(XmlNode data)
        {
            ProductID = XmlValues.ReadInt(data, nameof(ProductID));
            ProdOptionID = XmlValues.ReadInt(data, nameof(ProdOptionID));
            Company = XmlValues.ReadString(data, nameof(Company)) ?? string.Empty;
            FirstName = XmlValues.ReadString(data, nameof(FirstName)) ?? string.Empty;
            LastName = XmlValues.ReadString(data, nameof(LastName)) ?? string.Empty;
            Address1 = XmlValues.ReadString(data, nameof(Address1)) ?? string.Empty;
            Address2 = XmlValues.ReadString(data, nameof(Address2)) ?? string.Empty;
            City = XmlValues.ReadString(data, nameof(City)) ?? string.Empty;
            StateProvince = XmlValues.ReadString(data, nameof(StateProvince)) ?? string.Empty;
            PostalCode = XmlValues.ReadString(data, nameof(PostalCode)) ?? string.Empty;
            Country = XmlValues.ReadString(data, nameof(Country)) ?? string.Empty;
            Phone = XmlValues.ReadString(data, nameof(Phone)) ?? string.Empty;
            Fax = XmlValues.ReadString(data, nameof(Fax)) ?? string.Empty;
            Email = XmlValues.ReadString(data, nameof(Email)) ?? string.Empty;
        }
    }

    /// <summary>Sends the customer's registration data of a licence to the licence service.</summary>
    public class UpdateRegistration : WebServiceCall
    {
        private readonly XmlLicenseService.XmlLicenseService _service;

        public UpdateRegistration(XmlLicenseService.XmlLicenseService service)
        {
            _service = service;
        }

        public int ProductID { get; set; }
        public string Company { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Country { get; set; }
        public string StateProvince { get; set; }
        public string City { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }

        protected override string RequestName => "UpdateRegistration";

        public bool CallWebService()
        {
            var response = _service.UpdateRegistration(GeneratePlainTextRequest());
            return ProcessResponse(ref response);
        }

        protected override void WriteRequest(XmlElement data)
        {
            XmlValues.Write(data, nameof(ProductID), ProductID);
            XmlValues.Write(data, nameof(Company), Company);
            XmlValues.Write(data, nameof(FirstName), FirstName);
            XmlValues.Write(data, nameof(LastName), LastName);
            XmlValues.Write(data, nameof(Country), Country);
            XmlValues.Write(data, nameof(StateProvince), StateProvince);
            XmlValues.Write(data, nameof(City), City);
            XmlValues.Write(data, nameof(Address1), Address1);
            XmlValues.Write(data, nameof(Address2), Address2);
            XmlValues.Write(data, nameof(PostalCode), PostalCode);
            XmlValues.Write(data, nameof(Phone), Phone);
            XmlValues.Write(data, nameof(Fax), Fax);
            XmlValues.Write(data, nameof(Email), Email);
        }
    }

    /// <summary>
    /// Asks the activation service for a licence file bound to this computer's activation data.
    /// The request is generated here and sent by the caller; ProcessResponse reads the answer.
    /// </summary>
    public class ActivateInstallationLicenseFile : WebServiceCall
    {
        public ActivateInstallationLicenseFile(XmlActivationService.XmlActivationService service, AuthorEncryptionKey key)
        {
        }

        public int ProductID { get; set; }
        public int ProdOptionID { get; set; }
        public string ActivationData { get; set; }

        /// <summary>The licence file the service issued; null until a response is accepted.</summary>
        public string LicenseFileContents { get; private set; }

        protected override string RequestName => "ActivateInstallationLicenseFile";

        protected override void WriteRequest(XmlElement data)
        {
            XmlValues.Write(data, nameof(ProductID), ProductID);
            XmlValues.Write(data, nameof(ProdOptionID), ProdOptionID);
            XmlValues.Write(data, nameof(ActivationData), ActivationData);
        }

        protected override void ReadResponse(XmlNode data)
        {
            LicenseFileContents = XmlValues.ReadString(data, "LicenseFile");
        }
    }
}
