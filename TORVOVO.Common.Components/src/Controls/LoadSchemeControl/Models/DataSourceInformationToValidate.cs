namespace TORVOVO.Common.Components.Controls.LoadSchemeControl.Models
{
    /// <summary>
    /// The data source a scheme file names, as read for the check that it is still available.
    /// </summary>
    public class DataSourceInformationToValidate
    {
        public bool IsValid { get; set; }
        public string Type { get; set; }
        public string Database { get; set; }
        public string ConnectionString { get; set; }
    }
}
