#region using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using PrintEngine.Logging;
using WinMediaColor = System.Windows.Media.Color;

#endregion

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    /// Base for tape and ribbon colours. Names live in two shared static caches: Id to English
    /// name, and English name to per-culture translations, so every instance with the same Id
    /// shares one set of names.
    /// </summary>
    [Serializable]
    public abstract class AbstractColor : System.ICloneable
    {
        /// <summary>
        /// Tag written at the start of every binary record; the reader consumes it but does not
        /// check its value.
        /// </summary>
        private const string RecordId = "AC-01";
        private readonly string _xmlElementName;
        private string _englishColorName;

        /// <summary>
        /// The copy constructor should be used to make copies of color objects now.
        /// </summary>
        [Obsolete("The AbstractColor Clone() method is obsolete, use the copy constructor instead.")]
        public abstract object Clone();

        /// <summary>
        /// The XML element name used to serialize the color in its derived class.
        /// </summary>
        /// <param name="xmlElementName">The XML element name used to serialize the color in its derived class.</param>
        protected AbstractColor(string xmlElementName)
        {
            _xmlElementName = xmlElementName;
        }

        /// <summary>
        /// Takes the English name from the Id cache; it stays null if no colour with this Id has
        /// been loaded or named yet.
        /// </summary>
        protected AbstractColor(Guid id)
        {
            Id = id;
            _englishColorName = ColorIdCache.Get(Id);
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <remarks>The ID parameter is defaulted based on the Guid passed in</remarks>
        /// <param name="color">The color to copy.</param>
        protected AbstractColor(AbstractColor color) : this(color.Id)
        {
            _xmlElementName = color._xmlElementName;
            // Copies only R, G and B, so the copy is always fully opaque whatever alpha the source
            // had.
            Color = Color.FromArgb(color.Color.R, color.Color.G, color.Color.B);
        }

        public Guid Id { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// Gets the brush color.
        /// </summary>
        /// <value>The brush color.</value>
        public WinMediaColor BrushColor
        {
            // Keeps the alpha of Color, unlike the copy constructor and the loaders, which always
            // produce alpha 255.
            get
            {
                byte red = Color.R;
                byte green = Color.G;
                byte blue = Color.B;
                byte alpha = Color.A;

                return WinMediaColor.FromArgb(alpha, red, green, blue);
            }
        }

        /// <summary>
        /// Never returns null; an unknown Id reads as an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                var englishColorName = GetEnglishName();
                if (!string.IsNullOrWhiteSpace(englishColorName)) return englishColorName;
                return string.Empty;
            }
            set
            {
                // Only the first name given for an Id reaches the caches; a later assignment
                // changes this instance's field alone, while other instances keep the cached name.
                if (ColorIdCache.Get(Id) == null)
                {
                    ColorIdCache.Set(Id, value);
                    // Seeds the English translation with the name itself, so the colour can be
                    // written out before any other culture is added.
                    ColorTranslationsCache.Set(value, "en-us", value);
                }
                _englishColorName = value;
            }
        }

        public bool IsDefaulted { get; set; }

        public string GetLocalizedColor(string languageKey)
        {
            return ColorTranslationsCache.Get(GetEnglishName(), languageKey);
        }

        /// <summary>
        /// The cache keeps the first translation per culture, so calling this again for a culture
        /// that already has one changes nothing.
        /// </summary>
        public void SetLocalizedColor(string languageKey, string colorValue)
        {
            ColorTranslationsCache.Set(GetEnglishName(), languageKey, colorValue);
        }

        /// <summary>
        /// Saves the color as a child element of the parent node.
        /// </summary>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <param name="parentNode">The parent node.</param>
        public void SaveToXml(XmlDocument xmlDoc, XmlNode parentNode)
        {
            // The element name comes from the derived class, so tape and ribbon colours can share
            // this writer.
            var colorElement = xmlDoc.CreateElement(_xmlElementName);

            var idAttribute = xmlDoc.CreateAttribute("ID");
            // Format "B" gives the braced form, e.g. {xxxxxxxx-xxxx-...}, the same form
            // ColorIdCache uses for its keys.
            idAttribute.Value = Id.ToString("B");
            colorElement.Attributes.Append(idAttribute);

            var rgbAttribute = xmlDoc.CreateAttribute("rgb");
            // Invariant culture keeps the list as "255,128,0" whatever the machine's culture;
            // LoadFromXml splits on the comma.
            var rgbValue = Convert.ToString(Color.R, CultureInfo.InvariantCulture) + ",";
            rgbValue += Convert.ToString(Color.G, CultureInfo.InvariantCulture) + ",";
            rgbValue += Convert.ToString(Color.B, CultureInfo.InvariantCulture);
            rgbAttribute.Value = rgbValue;
            colorElement.Attributes.Append(rgbAttribute);

            // write out the localized colors
            if (string.IsNullOrWhiteSpace(_englishColorName))
                throw new Exception($"Missing english color for Guid: {Id.ToString("B")}");
            // Translation keys are upper-case here (e.g. "EN-US"), so the name attribute is
            // written upper-case too.
            var localizedColors = ColorTranslationsCache.Get(GetEnglishName());

            if (localizedColors != null)
            {
                foreach (var item in localizedColors)
                {
                    XmlElement culture;
                    try
                    {
                        //this culture parse will throw if its not listed in the .net framework 4.8 supported cultures
                        CultureInfo.GetCultureInfo(item.Key);
                        culture = xmlDoc.CreateElement("Culture");
                        culture.SetAttribute("name", item.Key);
                    }
                    #region unsupported language logging
                    catch (CultureNotFoundException ex)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Key))
                            ProxyLogger.Instance.Error($"Failed to get culture for: {item.Key}", ex);
                        else ProxyLogger.Instance.Error(ex);
                        // A culture unknown to the framework is logged and left out of the file,
                        // not written.
                        continue;
                        #endregion
                    }
                    culture.InnerText = item.Value;
                    colorElement.AppendChild(culture);
                }
            }
            parentNode.AppendChild(colorElement);
        }

        /// <summary>
        /// Writes the color part database to stream for the optimized database.
        /// </summary>
        /// <param name="binaryWriter">The binary writer.</param>
        public void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter)
        {
            // Field order must match ReadOptimizedPartsDbRecords exactly: tag, 16 Guid bytes, R,
            // G, B, Int16 count, then key/value string pairs.
            binaryWriter.Write(RecordId);
            binaryWriter.Write(Id.ToByteArray());
            binaryWriter.Write(Color.R);
            binaryWriter.Write(Color.G);
            binaryWriter.Write(Color.B);

            if(string.IsNullOrWhiteSpace(_englishColorName)) throw new Exception($"Missing english color for Guid: {Id.ToString("B")}");
            var colorLocalizations = ColorTranslationsCache.Get(GetEnglishName());
            if (colorLocalizations == null)
            {
                // A zero count makes the reader skip the translations, so no English name is set
                // from this record.
                binaryWriter.Write((short)0);
            }
            else
            {
                // Count is cast to Int16; more than 32767 translations would wrap and break the
                // reader.
                binaryWriter.Write((short)colorLocalizations.Keys.Count);
                foreach (var item in colorLocalizations)
                {
                    binaryWriter.Write(item.Key);
                    binaryWriter.Write(item.Value);
                }
            }
            
        }

        public void LoadFromXml(XmlNode node)
        {
            // Missing ID or rgb attributes throw; both are required.
            Id = XmlConvert.ToGuid(node.Attributes["ID"].Value);

            var rgbValues = node.Attributes["rgb"].Value.Split(',');

            var red = Convert.ToInt32(rgbValues[0], CultureInfo.InvariantCulture);
            var green = Convert.ToInt32(rgbValues[1], CultureInfo.InvariantCulture);
            var blue = Convert.ToInt32(rgbValues[2], CultureInfo.InvariantCulture);

            // Values outside 0-255 make Color.FromArgb throw; alpha is always 255.
            Color = Color.FromArgb(red, green, blue);

            // With no child elements the caches are left alone and the English name stays null, so
            // a later save of this colour throws.
            if (node.HasChildNodes)
            {
                var localizedColors = new System.Collections.Generic.Dictionary<string, string>(node.ChildNodes.Count);

                foreach (XmlNode cultureNode in node.ChildNodes)
                {
                    string languageKey = null;
                    // a legacy "ENGLISH" element is mapped to the "EN-US" culture key so both formats are treated equally.
                    if(cultureNode.Name == "Culture") languageKey = cultureNode.Attributes.GetNamedItem("name").Value;
                    else if (string.Compare(cultureNode.Name, "ENGLISH", true) == 0) languageKey = "EN-US";
                    else
                    {
                        continue;
                    }
                    //do not add if there is an entry otherwise it will crash (2 entries of "en-US" for ex).
                    //dictionary needs key to be in upper-case because parts and printers base compare on upper case
                    if (!localizedColors.ContainsKey(languageKey.ToUpperInvariant()))
                        localizedColors.Add(languageKey.ToUpperInvariant(), cultureNode.InnerText);
                }

                // Keys were upper-cased above, so a file with "en-US" still matches here.
                var englishKey = "EN-US".ToUpperInvariant();
                // cache the english color string for faster look-ups
                if (localizedColors.ContainsKey(englishKey)) _englishColorName = localizedColors[englishKey];
                if (string.IsNullOrWhiteSpace(_englishColorName))
                    throw new Exception($"Missing english color for Guid: {Id.ToString("B")}");

                // Set ignores an Id already in the cache, so the first loaded name for an Id wins.
                ColorIdCache.Set(Id, _englishColorName);
                ColorTranslationsCache.Set(_englishColorName, localizedColors);
            }
        }

        public virtual void ReadOptimizedPartsDbRecords(BinaryReader binaryReader)
        {
            var recordId = binaryReader.ReadString();
            // A Guid is always 16 bytes, matching ToByteArray in the writer.
            Id = new System.Guid(binaryReader.ReadBytes(16));

            var red = binaryReader.ReadByte();
            var green = binaryReader.ReadByte();
            var blue = binaryReader.ReadByte();

            Color = Color.FromArgb(red, green, blue);

            var localizedColorCount = binaryReader.ReadInt16();

            if (localizedColorCount > 0)
            {
                var localizedColors = new System.Collections.Generic.Dictionary<string, string>(localizedColorCount);

                for (int i = 0; i < localizedColorCount; i++)
                {
                    var lang = binaryReader.ReadString();
                    var color = binaryReader.ReadString();
                    // Keys are taken as stored; the writer stores the upper-case keys from the
                    // cache.
                    localizedColors[lang] = color;
                }
                var englishKey = "EN-US".ToUpperInvariant();
                // cache the english color string for faster look-ups
                _englishColorName = localizedColors[englishKey];

                ColorIdCache.Set(Id, _englishColorName);
                ColorTranslationsCache.Set(_englishColorName, localizedColors);
            }
        }

        /// <summary>
        /// Prefers this instance's own name and falls back to the shared Id cache.
        /// </summary>
        private string GetEnglishName()
        {
            string englishColorName = null;
            if (string.IsNullOrWhiteSpace(_englishColorName)) englishColorName = ColorIdCache.Get(Id);
            else englishColorName = _englishColorName;
            return englishColorName;
        }
    }

    /// <summary>
    /// Since the parts database is loaded into memory all at once, 
    /// the localizable color strings were cached for better performance.
    /// </summary>
    internal static class ColorTranslationsCache
    {
        private static readonly object _lockObj = new object();
        /// <summary>
        /// English name in upper case maps to a dictionary of upper-case culture key to
        /// translation. All access goes through _lockObj.
        /// </summary>
        private static readonly Dictionary<string, System.Collections.Generic.Dictionary<string, string>> _localizedColors =
            new Dictionary<string, System.Collections.Generic.Dictionary<string, string>>(ColorConstants.ColorsCount);

        /// <summary>
        /// Gets the specified colors localizations as an enumerable dictionary collection.
        /// </summary>
        /// <param name="englishColorName">Name of the english color.</param>
        /// <returns>the color translations for an english color name</returns>
        internal static System.Collections.Generic.IDictionary<string, string> Get(string englishColorName)
        {
            lock (_lockObj)
            {
                #region input validation

                if (string.IsNullOrWhiteSpace(englishColorName)) return null;

                #endregion

                var upperCaseEnglishColorName = englishColorName.ToUpperInvariant();

                // Lookups ignore case: "red" and "RED" find the same entry.
                if (!_localizedColors.ContainsKey(upperCaseEnglishColorName)) return null;

                return _localizedColors[upperCaseEnglishColorName];
            }
        }

        /// <summary>
        /// Gets the color translation.
        /// </summary>
        /// <param name="englishColorName">Name of the english color.</param>
        /// <param name="languageKey">The language key.</param>
        /// <returns>
        /// a color translation for a specific color and a language key
        /// </returns>
        internal static string Get(string englishColorName, string languageKey)
        {
            lock (_lockObj)
            {
                #region input validation

                if (string.IsNullOrWhiteSpace(englishColorName)) return null;
                if (string.IsNullOrWhiteSpace(languageKey)) return null;

                #endregion

                var upperCaseEnglishColorName = englishColorName.ToUpperInvariant();

                if (!_localizedColors.ContainsKey(upperCaseEnglishColorName)) return null;

                var upperCaseLocalKey = languageKey.ToUpperInvariant();

                if (!_localizedColors[upperCaseEnglishColorName].ContainsKey(upperCaseLocalKey)) return null;

                var localTranslation = _localizedColors[upperCaseEnglishColorName][upperCaseLocalKey];

                return localTranslation;
            }
        }

        /// <summary>
        /// Sets the specified english color name color translations.
        /// </summary>
        /// <param name="englishColorName">Name of the english color.</param>
        /// <param name="languageKey">The language key.</param>
        /// <param name="colorTranslation">The color translation.</param>
        internal static void Set(string englishColorName, string languageKey, string colorTranslation)
        {
            lock (_lockObj)
            {
                #region input validation

                if (string.IsNullOrWhiteSpace(englishColorName)) return;
                if (string.IsNullOrWhiteSpace(languageKey)) return;
                if (string.IsNullOrWhiteSpace(colorTranslation)) return;

                #endregion

                var upperCaseEnglishColorName = englishColorName.ToUpperInvariant();
                if (!_localizedColors.ContainsKey(upperCaseEnglishColorName))
                    _localizedColors.Add(upperCaseEnglishColorName,
                                         new System.Collections.Generic.Dictionary<string, string>(ColorConstants.
                                                                                                       LocalizationsCount));

                var upperCaseLocalKey = languageKey.ToUpperInvariant();
                // The first translation for a culture wins; later values for the same key are
                // ignored, not overwritten.
                if (!_localizedColors[upperCaseEnglishColorName].ContainsKey(upperCaseLocalKey))
                    _localizedColors[upperCaseEnglishColorName].Add(upperCaseLocalKey, colorTranslation);
            }
        }

        /// <summary>
        /// Sets the specified english color name color translations.
        /// </summary>
        /// <param name="englishColorName">Name of the english color.</param>
        /// <param name="colorTranslations">The color translations.</param>
        internal static void Set(string englishColorName, System.Collections.Generic.IDictionary<string, string> colorTranslations)
        {
            // Merges into an existing entry: new cultures are added, cultures already present keep
            // their old text.
            lock (_lockObj)
            {
                #region input validation

                if (string.IsNullOrWhiteSpace(englishColorName)) return;
                if (colorTranslations == null || !(colorTranslations.Count > 0)) return;

                #endregion

                var upperCaseEnglishColorName = englishColorName.ToUpperInvariant();
                if (!_localizedColors.ContainsKey(upperCaseEnglishColorName))
                    _localizedColors.Add(upperCaseEnglishColorName,
                                         new System.Collections.Generic.Dictionary<string, string>(colorTranslations.Count));

                //fill _localizedColors[upperCaseEnglishColorName]
                foreach (var item in colorTranslations)
                {
                    var upperCaseLocalKey = item.Key.ToUpperInvariant();
                    if (!_localizedColors[upperCaseEnglishColorName].ContainsKey(upperCaseLocalKey))
                        _localizedColors[upperCaseEnglishColorName].Add(upperCaseLocalKey, item.Value);
                }
            }
        }

        /// <summary>
        /// Clear this together with ColorIdCache; the Id cache holds English names that point into
        /// this one.
        /// </summary>
        internal static void Clear()
        {
            lock (_lockObj)
            {
                _localizedColors.Clear();
            }
        }
    }

    /// <summary>
    /// Since the parts database is loaded into memory all at once, 
    /// the English color strings were cached for better performance.
    /// </summary>
    internal static class ColorIdCache
    {
        private static readonly object _lockObj = new object();
        private static readonly Dictionary<string, string> _colorMap = new Dictionary<string, string>(ColorConstants.ColorsCount * 2);
        /// <summary>
        /// Keys use the braced "B" form, so any Guid maps to one string key.
        /// </summary>
        private static readonly Func<Guid, string> _guidKey = (g) => g.ToString("B");

        /// <summary>
        /// Gets the english color for the specified id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>an english color mapped to its id</returns>
        internal static string Get(Guid id)
        {
            lock (_lockObj)
            {
                var key = _guidKey(id);
                if (_colorMap.ContainsKey(key)) return _colorMap[key];
                return null;
            }
        }

        /// <summary>
        /// Sets the english color for a given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="englishColorName">Name of the english color.</param>
        internal static void Set(Guid id, string englishColorName)
        {
            lock (_lockObj)
            {
                var key = _guidKey(id);
                // Add-once: a second name for the same Id is dropped silently.
                if (!_colorMap.ContainsKey(key)) _colorMap.Add(key, englishColorName);
            }
        }

        internal static void Clear()
        {
            lock (_lockObj)
            {
                _colorMap.Clear();
            }
        }
    }

    internal static class ColorConstants
    {
        /// <summary>
        /// Initial dictionary capacities only; they do not limit how many entries the caches hold.
        /// </summary>
        internal static readonly int ColorsCount = 10;
        internal static readonly int LocalizationsCount = 35;
    }
}
