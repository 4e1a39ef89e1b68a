namespace TORVOVO.ShellAppCommunication.AddInView.V4.DataStructures
{
    /// <summary>
    /// Keys of one application's entry in IApplicationManagementService.GetApplicationsProperties.
    /// </summary>
    public static class ApplicationPropertyNames
    {
        /// <summary>
        /// GetApplicationsIcons looks up the literal "Icon", not this constant, so the two must
        /// stay equal.
        /// </summary>
        public const string Icon = "Icon";
        /// <summary>
        /// These strings are dictionary keys shared by shell and applications, so renaming one
        /// hides the entry from the other side.
        /// </summary>
        public const string Type = "Type";
        public const string DataPath = "DataPath";
        public const string Description = "Description";
        public const string Services = "Services";
        public const string Tooltip = "Tooltip";
        public const string Installed = "Installed";
        public const string Name = "Name";
        public const string Version = "Version";
        public const string ReleaseDate = "ReleaseDate";
        public const string LicenseId = "LicenseId";
    }
}
