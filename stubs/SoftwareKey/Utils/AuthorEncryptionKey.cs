// Stand-in for com.softwarekey.Client.Utils.AuthorEncryptionKey: the author's key that licence
// files, aliases and requests are sealed with. The author's key material is not available here, so
// this key carries none and the stand-in SDK does not encrypt.
namespace com.softwarekey.Client.Utils
{
    public sealed class AuthorEncryptionKey
    {
    }
}
