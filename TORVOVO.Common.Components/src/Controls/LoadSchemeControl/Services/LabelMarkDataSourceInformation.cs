/*
 * Reads a data source description from an XML file: the root's DataSourceType element supplies the
 * type, database file name and connection string. The result is valid only when that element
 * exists and all three attributes are read without error.
 */
using TORVOVO.Common.Components.Controls.LoadSchemeControl.Models;
using System;
using System.Resources;
using System.Xml.Linq;

namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Services
{
    public class LabelMarkDataSourceInformation : IDataSourceInformationHandler
    {
        public DataSourceInformationToValidate GetDataSourceInformation(string filePath)
        {
            DataSourceInformationToValidate dataSourceInformation = new DataSourceInformationToValidate();
            dataSourceInformation.IsValid = false;
            try
            {
                // A missing file, malformed XML or a null root all throw here and end up in the
                // catch.
                XElement dataSourceType = XDocument.Load(filePath).Root.Element("DataSourceType");
                if (dataSourceType != null)
                {
                    // A missing attribute makes Value throw, so some fields may already be filled
                    // while IsValid stays false.
                    dataSourceInformation.Type = dataSourceType.Attribute("Name").Value;
                    dataSourceInformation.Database = dataSourceType.Attribute("FileName").Value;
                    dataSourceInformation.ConnectionString = dataSourceType.Attribute("ConnectionString").Value;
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
