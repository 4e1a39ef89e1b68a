using TORVOVO.Common.Components;
using TORVOVO.Core.Application;

namespace TORVOVO.NetworkPrinters.App
{
    /// <summary>
    /// This class contains the definition of the user settings
    /// of this module.
    /// </summary>
    internal class UserSettingsManager : UserSettingsBase
    {
        public bool ForceShowUpdateForBMP61
        {
            // The cast assumes the stored value under this key is a bool.
            get => (bool)GetByKey(nameof(ForceShowUpdateForBMP61));
            set => SetByKey(nameof(ForceShowUpdateForBMP61), value);
        }

        #region Constructor

        public UserSettingsManager(ApplicationBase application) : base(application.Id, application.Environment.AddinsCommonDataPath)
        {
            // Assigned after the base constructor has run, so every new instance starts with this
            // preference switched on before any caller reads it.
            ForceShowUpdateForBMP61 = true;
        }

        #endregion
    }
}
