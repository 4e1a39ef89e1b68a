using System.Collections.Generic;

namespace TORVOVO.ShellAppCommunication.HostView
{
    public interface IApplicationManagementService
    {
        /// <summary>
        /// Application id to its properties ("Name", "Type", "Icon", "Installed", ...); the filters
        /// come from GetApplicationPropertiesOutOfBandArguments.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> GetApplicationsProperties();

        void NavigateToApplication(string applicationName);

        void NavigateHome();
    }
}
