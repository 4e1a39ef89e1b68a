/*
 * Gives this assembly access to a SettingsBase created with the name "Shell". Each member only
 * forwards to the base implementation, so storage location and value handling are whatever
 * SettingsBase does.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// Saver for settings
    /// in App Data
    /// </summary>
    internal class SettingsHelper : SettingsBase
    {
        internal string StoragePath
        {
            get
            {
                return base.StoragePath;
            }

            set
            {
                base.StoragePath = value;
            }
        }

        /// <summary>
        /// instace TORVOVO.Core.Application.SettingsBase
        /// </summary>
        internal SettingsHelper() : base("Shell")
        {

        }

        internal void SetByKey(string key, object value)
        {
            base.SetByKey(key, value);
        }

        /// <summary>
        /// Returns object, not bool, just as the base call hands it back, so callers must cast the
        /// result.
        /// </summary>
        internal object GetByKeyBool(string key)
        {
            return base.GetByKeyBool(key);
        }
    }
}
