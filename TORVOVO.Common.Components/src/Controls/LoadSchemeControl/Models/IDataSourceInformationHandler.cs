namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Models
{
    /// <summary>
    /// Reads the data source a scheme file of one kind names.
    /// </summary>
    public interface IDataSourceInformationHandler
    {
        DataSourceInformationToValidate GetDataSourceInformation(string filePath);
    }
}
