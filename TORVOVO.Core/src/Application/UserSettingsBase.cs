using System;
using System.IO;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Settings of one Windows user for one application, kept in
    /// "&lt;common data&gt;\Users Settings\&lt;user&gt;.&lt;application id&gt;.Settings.xml" (the installer
    /// updates every "*.Settings.xml" file of that folder).
    /// </summary>
    public abstract class UserSettingsBase : SettingsBase
    {
        public const string UsersSettingsFolderName = "Users Settings";

        /// <summary>
        /// Settings of the running application (named by its AppDomain) under the user's roaming
        /// application data; the stored values are loaded at once.
        /// </summary>
        protected UserSettingsBase()
            : this(AppDomain.CurrentDomain.FriendlyName, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
        {
            LoadFromStorage();
        }

        /// <summary>
        /// The caller sets its defaults and then calls LoadFromStorage, so stored values win.
        /// </summary>
        protected UserSettingsBase(string applicationId, string commonDataPath)
            : base(applicationId)
        {
            StoragePath = Path.Combine(commonDataPath, UsersSettingsFolderName,
                string.Format("{0}.{1}.Settings.xml", Environment.UserName, applicationId));
        }
    }
}
