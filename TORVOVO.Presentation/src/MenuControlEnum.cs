namespace TORVOVO.Presentation
{
    /// <summary>
    /// Enum representing the menu controls in the TORVOVO Clients application
    /// as defined in the GlobalMenu.xml resource dictionary
    /// </summary>
    public enum MenuControlEnum
    {
        /// <summary>
        /// The button one on the menu controls
        /// </summary>
        NewControl,
        /// <summary>
        /// The button two on the menu controls
        /// </summary>
        OpenControl,
        /// <summary>
        /// The button three on the menu controls
        /// </summary>
        SaveControl,
        /// <summary>
        /// The button four on the menu controls
        /// </summary>
        SaveAsControl,
        /// <summary>
        /// The button five on the menu controls
        /// </summary>
        Print,
        /// <summary>
        /// The button six on the menu controls
        /// </summary>
        Help,
        /// <summary>
        /// The button seven on the menu controls
        /// </summary>
        AboutControl
    };
}
