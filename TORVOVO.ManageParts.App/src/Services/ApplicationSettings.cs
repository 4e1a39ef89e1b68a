// Written for the build: the app's settings. The paths, culture and unit come from the shell's
// environment at each start; the flags that record a one-time import of the older products' custom
// parts are kept per user in "<user>.ManageParts.Settings.xml" under the roaming application data.
using System;
using System.Globalization;
using PrintEngine.LabelEditor;
using TORVOVO.Core.Application;

namespace TORVOVO.ManageParts.App.Services
{
    public class ApplicationSettings : UserSettingsBase
    {
        public ApplicationSettings(string applicationId)
            : base(applicationId, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
        {
        }

        /// <summary>When set, each change of a stored value is written at once.</summary>
        public bool AutoSave { get; set; }

        public string SharedImageLibraryComponentPath { get; set; }

        public string SharedPartsComponentPath { get; set; }

        public string SyranexPartsFilePath { get; set; }

        public string UserDocumentsFolder { get; set; }

        public string AppDataDirectory { get; set; }

        public RulerUnit UnitOfMeasure { get; set; }

        public CultureInfo CurrentCulture { get; set; }

        public CultureInfo HelpCulture { get; set; }

        public bool HasImportedLabelMark5Parts
        {
            get { return GetByKeyBool(nameof(HasImportedLabelMark5Parts)); }
            set { SetStored(nameof(HasImportedLabelMark5Parts), value); }
        }

        public bool HasImportedLabelMark6Parts
        {
            get { return GetByKeyBool(nameof(HasImportedLabelMark6Parts)); }
            set { SetStored(nameof(HasImportedLabelMark6Parts), value); }
        }

        public void Load()
        {
            LoadFromStorage();
        }

        private void SetStored(string key, object value)
        {
            SetByKey(key, value);
            if (AutoSave)
            {
                SaveToStorage();
            }
        }
    }
}
