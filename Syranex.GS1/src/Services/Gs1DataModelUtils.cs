using Syranex.GS1.Interfaces;
using Syranex.GS1.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Syranex.GS1.Services
{
    public class Gs1DataModelUtils
    {
        #region Constants

        /// <summary>
        /// The loader's ApplicationIdentifierMax property returns this same value.
        /// </summary>
        public const int ApplicationIdentifierMax = 8200;
        private const string FILE_NAME = "ApplicationIdentifiers.json";

        /// <summary>
        /// This loader is created with each instance, so the metadata it holds belongs to this
        /// instance only.
        /// </summary>
        private readonly Gs1DataLoader _dataLoader = new Gs1DataLoader();
        private readonly Gs1AssociationEvaluator _associationEvaluator = new Gs1AssociationEvaluator();

        #endregion

        #region Public Properties

        /// <summary>
        /// The list of GS1 Element Strings (AIs) loaded from the JSON file.
        /// </summary>
        public IList<ElementString> ElementStrings { get; private set; } = new List<ElementString>();

        /// <summary>
        /// The metadata from the last loaded GS1 JSON file (dates, sources, etc.).
        /// </summary>
        public Gs1FileMetadata Gs1FileMetadata { get; private set; } = new Gs1FileMetadata();

        #endregion

        #region Public Methods

        /// <summary>
        /// Loads GS1 ApplicationIdentifiers from a JSON file or embedded resource.
        /// </summary>
        /// <param name="filePath">The absolute path to a .json file. If null or empty, loads from embedded resource.</param>
        /// <param name="baseDirectory">The base directory containing the default JSON file (used when filePath is not specified).</param>
        /// <returns>A list of ElementString objects.</returns>
        /// <exception cref="System.IO.FileNotFoundException">Thrown when specified file doesn't exist.</exception>
        /// <exception cref="System.IO.FileLoadException">Thrown when content is invalid or empty.</exception>
        public IList<ElementString> GetElementStringsFromJson(string filePath = null, string baseDirectory = null)
        {
            // Determine file path
            if (string.IsNullOrWhiteSpace(filePath) && !string.IsNullOrWhiteSpace(baseDirectory))
            {
                // The default file name is used only when no path is given and a base directory
                // is. With neither, the loader falls back to the embedded resource.
                filePath = Path.Combine(baseDirectory, FILE_NAME);
            }

            // Delegate to data loader (no culture - uses English default)
            var elementStrings = _dataLoader.LoadApplicationIdentifiers(filePath, null);
            // These are assigned only after a successful load, so the metadata always matches the
            // list it was loaded with.
            Gs1FileMetadata = _dataLoader.Metadata;
            ElementStrings = elementStrings;

            return ElementStrings;
        }

        /// <summary>
        /// Gets the Issued and Last Modified dates from the specified GS1 JSON content.
        /// </summary>
        /// <param name="jsonContent">JSON string matching the GS1 spec</param>
        /// <returns>The metadata holding the issued and last modified dates</returns>
        public Gs1FileMetadata GetGs1Dates(string jsonContent)
        {
            // This throws FileLoadException for content that is not valid JSON, and returns empty
            // dates when no array entry is present.
            return Gs1DataLoader.ParseMetadata(jsonContent);
        }

        /// <summary>
        /// Determines whether a requires or excludes warning should be shown for the given AI.
        /// </summary>
        public bool ShowRequiresOrExcludesWarning(
            string aiIndex,
            List<string> inputNumbers,
            string logicString,
            bool isRequires)
        {
            return _associationEvaluator.ShouldShowWarning(aiIndex, inputNumbers, logicString, isRequires);
        }

        #endregion
    }
}
