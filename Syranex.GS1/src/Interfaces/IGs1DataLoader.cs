using Syranex.GS1.Models;
using System.Collections.Generic;
using System.Globalization;

namespace Syranex.GS1.Interfaces
{
    /// <summary>
    /// Service responsible for loading GS1 data
    /// </summary>
    public interface IGs1DataLoader
    {
        /// <summary>
        /// Gets the maximum application identifier number
        /// </summary>
        int ApplicationIdentifierMax { get; }

        /// <summary>
        /// Gets the file metadata for the loaded GS1 data
        /// </summary>
        Gs1FileMetadata Metadata { get; }

        /// <summary>
        /// Loads application identifiers from the GS1 data file
        /// </summary>
        /// <param name="filePath">Optional path to the GS1 data file. If null, uses the default embedded resource.</param>
        /// <param name="culture">Culture for localization</param>
        /// <returns>List of element string declarations</returns>
        IList<ElementString> LoadApplicationIdentifiers(string filePath = null, CultureInfo culture = null);

        /// <summary>
        /// Loads application identifiers using a CLDR culture name. If the culture is not supported, falls back to the GS1 default data.
        /// </summary>
        /// <param name="filePath">Optional path to the GS1 data file. If null, uses the default embedded resource.</param>
        /// <param name="cultureName">CLDR culture name (e.g., "en", "de", "fr", "zh-CN"). If null or not supported, uses invariant culture.</param>
        /// <returns>List of element string declarations</returns>
        IList<ElementString> LoadApplicationIdentifiersByCultureName(string filePath = null, string cultureName = null);
    }
}
