using System;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Models;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    /// <summary>
    /// Picks the reader of a scheme file's data source by the file's extension (with its dot): a
    /// sequence scheme (.lms) holds its own data; other schemes name a data source.
    /// </summary>
    public class DataSourceInformationFactory
    {
        public IDataSourceInformationHandler GetDataSourceInformationHandler(string extension)
        {
            if (string.Equals(extension, FileMetadataManager.LMSequenceSchemeExtension, StringComparison.OrdinalIgnoreCase))
            {
                return new LabelMarkSchemeDataSourceInformation();
            }

            return new LabelMarkDataSourceInformation();
        }
    }
}
