namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Provides localized application identifier descriptions
    /// </summary>
    public interface IGs1LocalizationProvider
    {
        /// <summary>
        /// Gets the localized description for a given application identifier
        /// </summary>
        /// <param name="applicationIdentifier">The application identifier to get the description for</param>
        /// <returns>The localized description, or null if not available for the current culture</returns>
        string GetLocalizedDescription(string applicationIdentifier);
    }
}
