/*
 * Treats any file that parses as XML as a valid data source of type "Text". No database or
 * connection string is filled in, and any read or parse error leaves IsValid false.
 */
using System;
using System.Xml.Linq;
using System.Resources;
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Models;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    public class LabelMarkSchemeDataSourceInformation : IDataSourceInformationHandler
    {
        public DataSourceInformationToValidate GetDataSourceInformation(string filePath)
        {
            DataSourceInformationToValidate dataSourceInformation = new DataSourceInformationToValidate();
            dataSourceInformation.IsValid = false;
            try
            {
                // Load throws on unreadable or malformed files rather than returning null, so only
                // the catch sets the failure.
                if (XDocument.Load(filePath) != null)
                {
                    // Database and ConnectionString stay at their defaults.
                    dataSourceInformation.Type = "Text";
                    dataSourceInformation.IsValid = true;
                }
            }
            catch
            {
                dataSourceInformation.IsValid = false;
            }

            return dataSourceInformation;
        }
    }
}
