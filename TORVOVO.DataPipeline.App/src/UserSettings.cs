/*
 * Stores the most recently used configuration file path in the base class key store, returning an
 * empty string when none is stored.
 */
namespace TORVOVO.DataPipeline.App
{
    using Core.Application;

    public class UserSettings : UserSettingsBase
    {
        private const string ConfigPathKey = "ConfigFilePath";

        public string LastConfigFile
        {
            get
            {
                string retVal = GetByKey(ConfigPathKey) as string;

                if (string.IsNullOrEmpty(retVal))
                {
                    retVal = string.Empty;
                }

                return retVal;
            }

            set
            {
                SetByKey(ConfigPathKey, value);
                // Each assignment writes through to storage at once.
                SaveToStorage();
            }
        }
    }
}
