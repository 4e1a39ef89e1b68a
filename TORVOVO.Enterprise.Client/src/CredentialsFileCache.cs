using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TORVOVO.Enterprise.Contracts;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// Keeps credentials as JSON files, one per key, in a "CredentialsCache" folder under the given
  /// folder; file names are hashes of the keys, so any key is safe to use.
  /// </summary>
  public sealed class CredentialsFileCache : ICredentialsCache {
    private readonly string _folder;

    public CredentialsFileCache(string folder) {
      if (string.IsNullOrWhiteSpace(folder)) throw new ArgumentNullException(nameof(folder));
      _folder = Path.Combine(folder, "CredentialsCache");
    }

    public bool Exists(string key) => File.Exists(PathOf(key));

    public void AddOrUpdate<T>(string key, T credentials) where T : class, new() {
      Directory.CreateDirectory(_folder);
      File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(credentials), Encoding.UTF8);
    }

    /// <summary>Null when nothing is stored under the key.</summary>
    public T Get<T>(string key) where T : class, new() {
      var path = PathOf(key);
      return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path, Encoding.UTF8)) : null;
    }

    public void Remove(string key) {
      var path = PathOf(key);
      if (File.Exists(path)) File.Delete(path);
    }

    private string PathOf(string key) {
      if (key == null) throw new ArgumentNullException(nameof(key));
      using (var sha = SHA256.Create()) {
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        return Path.Combine(_folder, BitConverter.ToString(hash).Replace("-", string.Empty) + ".json");
      }
    }
  }
}
