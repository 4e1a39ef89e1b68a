// Stand-in for com.softwarekey.Client.Encryption.XmlRsaDecryption: opens a document sealed with the
// author's key. The stand-in key carries no key material, so decryption always fails: Process
// returns false and OutputDocumentString stays null.
using com.softwarekey.Client.Utils;

namespace com.softwarekey.Client.Encryption
{
    public class XmlRsaDecryption
    {
        private readonly AuthorEncryptionKey _key;
        private readonly string _input;

        public XmlRsaDecryption(AuthorEncryptionKey key, string inputDocument)
        {
            _key = key;
            _input = inputDocument;
        }

        public bool VerifyWithBothKeys { get; set; }

        public string OutputDocumentString { get; private set; }

        public bool Process()
        {
            OutputDocumentString = null;
            return false;
        }
    }
}
