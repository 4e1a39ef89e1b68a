namespace EmfToXaml
{
    /// <summary>
    /// Constant string values used for XAML output.
    /// </summary>
    public class XamlConstants
    {
        /// <summary>
        /// The definition attribute.
        /// </summary>
        public const string XamlDefinition = @"Definition";

        /// <summary>
        /// Gets the XAML namespace.
        /// </summary>
        public const string XamlNamespace = @"http://schemas.microsoft.com/2003/xaml";
    }
}
