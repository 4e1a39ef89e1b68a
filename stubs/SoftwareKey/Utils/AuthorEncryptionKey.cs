// Stand-in for com.softwarekey.Client.Utils.AuthorEncryptionKey: the author's key that licence
// files, aliases and requests are sealed with. The author's key material is not available here, so
// this key carries none and the stand-in SDK does not encrypt.
namespace com.softwarekey.Client.Utils
{
    public sealed class AuthorEncryptionKey
    {
        public AuthorEncryptionKey()
        {
        }

        /// <summary>
        /// A key given as the author's key id and key data strings. The stand-in keeps no key
        /// material from them, so nothing sealed with the author's key opens with it.
        /// </summary>
        public AuthorEncryptionKey(string encryptionKeyId, string encryptionKeyData, bool isHexEncoded)
        {
        }
    }
}
