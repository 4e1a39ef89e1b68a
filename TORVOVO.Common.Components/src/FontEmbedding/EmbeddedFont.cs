using System;

namespace TORVOVO.Common.Components.FontEmbedding
{
    /// <summary>
    /// Describes one font stored in a label design; Clone makes a new object from the same three
    /// values.
    /// </summary>
    [Serializable]
    public class EmbeddedFont : ICloneable
    {
        private string _fontName;
        private EmbeddedFontType _embeddedFontType;
        private string _fontFile;

        /// <summary>
        /// Empty name and file with Installable type, the same defaults the deserializer falls back
        /// to.
        /// </summary>
        public EmbeddedFont()
        {
            _fontName = string.Empty;
            _embeddedFontType = EmbeddedFontType.Installable;
            _fontFile = string.Empty;
        }

        public EmbeddedFont(string fontName, EmbeddedFontType embeddedFontType, string fontFile)
        {
            _fontName = fontName;
            _embeddedFontType = embeddedFontType;
            _fontFile = fontFile;
        }

        /// <summary>
        /// Specifies the name used to insert the font in the TextElement Font attribute
        /// </summary>
        public string FontName
        {
            get => _fontName;
            set => _fontName = value;
        }

        /// <summary>
        /// Specifies the type of fonts we will insert (installable, Styles Package, SVG)
        /// </summary>
        public EmbeddedFontType EmbeddedFontType
        {
            get => _embeddedFontType;
            set => _embeddedFontType = value;
        }

        /// <summary>
        /// Specifies the path to the .ttf file to insert
        /// </summary>
        public string FontFile
        {
            get => _fontFile;
            set => _fontFile = value;
        }

        public object Clone()
        {
            return new EmbeddedFont(_fontName, _embeddedFontType, _fontFile);
        }
    }
}
