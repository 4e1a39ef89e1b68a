namespace TORVOVO.Common.Components.Controls
{
    /// <summary>
    ///     Help file item.
    /// </summary>
    public class HelpFileItem
    {
        /// <summary>
        ///     Gets or sets the application id.
        /// </summary>
        /// <value>The application id.</value>
        public string AppId { get; set; }

        /// <summary>
        ///     Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string ApplicationName { get; set; }
    }
}
