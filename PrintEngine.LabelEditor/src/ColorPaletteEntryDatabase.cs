using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrintEngine.Logging;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Represents a container for the ColorPaletteEntry object.
    /// </summary>
    public class ColorPaletteEntryDatabase
    {
        #region Private objects

        private readonly string FILENAME = "ColorPaletteInfo.json";
        private readonly string ID_NUMBER = "Id";
        private readonly string COLOR_PALETTE_ENTRIES = "ColorPaletteEntries";
        private readonly string COLORS = "Colors";

        /// <summary>
        /// -1 means no hash has been taken yet, so NeedsRefresh reports true until the file has
        /// been saved once.
        /// </summary>
        private int _fileHash = -1;

        #endregion Private objects

        #region Public object

        /// <summary>
        /// Kept out of the JSON so the fixed custom palette Id is not written as data.
        /// </summary>
        [JsonIgnore]
        public static readonly Guid CUSTOMCOLORSPALETTEID = new Guid("01cc3fde-5b6a-4a46-a6bf-87d080cd48be");

        public List<ColorPaletteEntry> ColorPaletteEntries { get; private set; }

        /// <summary>
        /// Excluded from the file so the saved JSON does not depend on the folder it was written
        /// to.
        /// </summary>
        [JsonIgnore]
        public string Filepath { get; set; }

        #endregion Public object

        #region Constructor

        public ColorPaletteEntryDatabase(string folderPath)
        {
            ColorPaletteEntries = new List<ColorPaletteEntry>();
            Filepath = Path.Combine(folderPath, FILENAME);
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Adds a new color palette to the database.
        /// </summary>
        /// <param name="id">Color palette id</param>
        /// <param name="colors">Colors in the palette</param>
        public void AddColorPalette(Guid id, List<System.Windows.Media.Color> colors)
        {
            try
            {
                // Duplicate Ids are not checked; RemoveColorPalette and GetCustomColorPaletteEntry
                // act only on the first match.
                ColorPaletteEntries.Add(new ColorPaletteEntry(id, colors));
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("Failed to add color palette to the database."), ex);
            }
        }

        /// <summary>
        /// Removes a color palette from the database.
        /// </summary>
        /// <param name="id">The color palette ID</param>
        public void RemoveColorPalette(Guid id)
        {
            try
            {
                var entry = ColorPaletteEntries.FirstOrDefault(p => p.Id == id);

                if (entry != null)
                {
                    // Only the first entry with this Id is removed; an unknown Id does nothing.
                    ColorPaletteEntries.Remove(entry);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("Failed to remove color palette from the database."), ex);
            }
        }


        /// <summary>
        /// Gets the custom color palette entry.
        /// </summary>
        /// <returns>The custom color palette entry</returns>
        public ColorPaletteEntry GetCustomColorPaletteEntry()
        {
            
            List<ColorPaletteEntry> colorPaletteEntries = ColorPaletteEntries;

            if (colorPaletteEntries == null)
            {
                return null;
            }
            // Returns null when no custom palette has been added.
            return colorPaletteEntries.FirstOrDefault(e => e.Id == CUSTOMCOLORSPALETTEID);
        }

        /// <summary>
        /// Saves a representation of this object hierarchy to disk.
        /// </summary>
        /// <returns>Whether save succeeded</returns>
        public bool SaveChangesToDisk()
        {
            bool result = false;

            try
            {
                // Serializes the whole object, so public properties without JsonIgnore, such as
                // ColorPaletteEntries, end up in the file.
                string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);

                // The hash is taken from the exact text written, so NeedsRefresh sees no change
                // until another writer alters the file. A string hash is only stable within one
                // process, so it must never be persisted.
                _fileHash = jsonString.GetHashCode();
                File.WriteAllText(Filepath, jsonString);
                result = true;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("An error occurred when attempting to save the color palettes database."), ex);
            }
            return result;
        }

        /// <summary>
        /// Determines whether the settings information matches what is stored in the backing file.
        /// </summary>
        /// <returns>Whether file has changed</returns>
        public bool NeedsRefresh()
        {
            // If we don't have a hash stored for the contents of the file, assume the file has not been inspected yet.
            if (_fileHash == -1)
            {
                return true;
            }
            try
            {
                using (StreamReader strmRead = new StreamReader(Filepath))
                {
                    // Any difference in the text, even whitespace or property order, gives a
                    // different hash and counts as a change.
                    int fileHashNow = strmRead.ReadToEnd().GetHashCode();

                    // Equal hashes are taken as unchanged; a collision between different contents
                    // would be missed.
                    return (fileHashNow != _fileHash);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(string.Format("An error occurred when determining whether the color palette database needed refresh."), ex);

                // Assume it does need refresh in the hope that it will fix the problem.
                return true;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Finds tokens in a jobject hierarchy.
        /// </summary>
        /// <param name="containerToken">The parent token</param>
        /// <param name="name">The name of the token to find</param>
        /// <returns>A list of tokens found</returns>
        private static List<JToken> FindTokens(JToken containerToken, string name)
        {
            List<JToken> matches = new List<JToken>();
            // Walks objects and arrays recursively; a matching property is added before any
            // matches nested inside its value, so outer results come first.
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                    }
                    matches.AddRange(FindTokens(child.Value, name));
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    matches.AddRange(FindTokens(child, name));
                }
            }
            return matches;
        }

        #endregion Private methods
    }
}
