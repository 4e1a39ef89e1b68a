namespace TORVOVO.Enterprise.Contracts
{
    /// <summary>
    /// Provides a base level, key-value cache interface to manage cache items.
    /// </summary>
    public interface ICredentialsCache
    {
        /// <summary>
        /// Key-value store for credentials; T must be a class with a parameterless constructor.
        /// </summary>
        bool Exists(string key);
        void AddOrUpdate<T>(string key, T credentials) where T : class, new();
        T Get<T>(string key) where T : class, new();
        void Remove(string key);
    }
}
