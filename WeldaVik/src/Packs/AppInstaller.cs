using System.IO;

namespace TORVOVO.Shell.Packs
{
    /// <summary>
    /// Installs an application pack entry: its Binaries folder goes to the add-in binaries folder
    /// and its Data folder to the add-in data folder, each under the application's name, where
    /// AddInManager and PackManager's backups look for them; a Documents folder, if any, is merged
    /// into the user's documents folder. New installs and updates both replace the binaries and data.
    /// </summary>
    public class AppInstaller : IInstaller
    {
        private const string BinariesEntry = "Binaries";
        private const string DataEntry = "Data";
        private const string DocumentsEntry = "Documents";

        private readonly string _addinsDataPath;
        private readonly string _addinsBinariesPath;
        private readonly string _documentsPath;

        public AppInstaller(string addinsDataPath, string addinsBinariesPath, string documentsPath)
        {
            _addinsDataPath = addinsDataPath;
            _addinsBinariesPath = addinsBinariesPath;
            _documentsPath = documentsPath;
        }

        public InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType)
        {
            string separator = pack.GetEntrySeparator();
            pack.ExtractFiles(entry + separator + BinariesEntry, Path.Combine(_addinsBinariesPath, name));
            pack.ExtractFiles(entry + separator + DataEntry, Path.Combine(_addinsDataPath, name));
            if (!string.IsNullOrEmpty(_documentsPath))
            {
                pack.ExtractFiles(entry + separator + DocumentsEntry, _documentsPath, false);
            }

            return InstallationResult.Succeeded;
        }
    }
}
