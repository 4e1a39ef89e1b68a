using System.IO;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Models;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    /// <summary>
    /// Tells whether the data source a scheme names can still be reached: a file source while its
    /// file exists; a source without a file (a sequence, a server) is taken as reachable.
    /// </summary>
    public class DataSourceAvailableService
    {
        public bool IsDataSourceAvailable(DataSourceInformationToValidate dataSourceInformation)
        {
            if (dataSourceInformation == null || !dataSourceInformation.IsValid)
            {
                return false;
            }

            if (string.IsNullOrEmpty(dataSourceInformation.Database))
            {
                return true;
            }

            return File.Exists(dataSourceInformation.Database);
        }
    }
}
