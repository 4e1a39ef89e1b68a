// Written for the build: this app's per-user settings file, kept where the installer updates the users'
// settings ("<common data>\Users Settings\<user>.ManageParts.Settings.xml").
using TORVOVO.Common.Components;
using TORVOVO.Core.Application;

namespace TORVOVO.ManageParts.App.Services
{
    public class UserSettingsManager : UserSettingsBase
    {
        public UserSettingsManager(ApplicationBase application)
            : base(application.Id, application.Environment.AddinsCommonDataPath)
        {
        }
    }
}
