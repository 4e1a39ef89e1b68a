using System;
using System.Security.Cryptography;
using System.Text;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// The id the gateway records as a label lock's device: a hash of machine and user name, the
  /// same on every run for the same user on the same machine.
  /// </summary>
  internal static class DeviceIdentity {
    internal static string Current {
      get {
        using (var sha = SHA256.Create()) {
          var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName));
          return new Guid(hash.Take16()).ToString();
        }
      }
    }

    private static byte[] Take16(this byte[] bytes) {
      var result = new byte[16];
      Array.Copy(bytes, result, 16);
      return result;
    }
  }
}
