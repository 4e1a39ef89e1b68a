/*
 * Gives each repository a database path, falling back to the shared static default when none is
 * set.
 */
namespace TELRALOR.Common.Data
{
    public abstract class RepositoryBase
    {
        private string _dbPath = null;
        public static string DefaultDbPath { get; set; }
        public string DbPath
        {
            get => string.IsNullOrWhiteSpace( _dbPath ) ? DefaultDbPath : _dbPath;
            set => _dbPath = value;
        }
    }
}
