namespace TORVOVO.ShellAppCommunication.AddInView.V4
{
    /// <summary>The names under which applications offer their services (IApplication.GetService).</summary>
    public static class ApplicationServiceNames
    {
        /// <summary>
        /// Both sides look services up by these exact strings; each value equals its interface's
        /// name.
        /// </summary>
        public const string ApplicationFileService = "IApplicationFileService";
        public const string ApplicationCustomExtensionService = "IApplicationCustomExtensionService";
        public const string ApplicationPrintStationExtensionService = "IApplicationPrintStationExtensionService";
    }
}
