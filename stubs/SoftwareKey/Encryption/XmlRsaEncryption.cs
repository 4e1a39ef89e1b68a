// Stand-in for com.softwarekey.Client.Encryption.XmlRsaEncryption: seals a request document with
// the author's key before it is sent. The stand-in key carries no key material, so the document
// is passed on as it is (after checking it is well formed).
using System.Xml;
using com.softwarekey.Client.Utils;

namespace com.softwarekey.Client.Encryption
{
    public enum XmlRsaEncryptionOptions
    {
        None,
        DocumentNodes
    }

    public enum XmlRsaSignatureOptions
    {
        None,
        Signature
    }

    public class XmlRsaEncryption
    {
        private readonly AuthorEncryptionKey _key;
        private readonly string _input;

        public XmlRsaEncryption(AuthorEncryptionKey key, string inputDocument)
        {
            _key = key;
            _input = inputDocument;
        }

        public XmlRsaEncryptionOptions EncryptionOptions { get; set; }

        public XmlRsaSignatureOptions SignatureOptions { get; set; }

        public string OutputDocumentString { get; private set; }

        public bool Process()
        {
            var document = new XmlDocument();
            document.LoadXml(_input);
            OutputDocumentString = document.OuterXml;
            return true;
        }
    }
}
