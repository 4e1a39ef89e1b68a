using System.ComponentModel;
using System.Globalization;
using TELRALOR.Common.Properties;

namespace TELRALOR.Common.Services
{
    /// <summary>
    /// Translated texts by key, read from the assembly's resources in the chosen culture. XAML
    /// binds to the indexer; setting Culture refreshes every binding.
    /// </summary>
    public class TranslationService : INotifyPropertyChanged
    {
        public static TranslationService Instance { get; } = new TranslationService();

        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value ?? CultureInfo.InvariantCulture;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// The text for the key; null when the resources hold no such key.
        /// </summary>
        public string this[string key] => Resources.ResourceManager.GetString(key, Culture);
    }
}
