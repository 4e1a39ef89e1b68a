/*
 * Configures parsing of delimited text: whether a header row exists, the field delimiter and an
 * optional encapsulator character. Clone is a plain member copy because all three are values.
 */
using System;

namespace SolriVia.Config
{
    public class TextDelimitedAdapterSettingsDto : ICloneable
    {
        public const char DefaultDelimiter = ',';

        /// <summary>
        /// Defaults are a header row, a comma delimiter and no encapsulator.
        /// </summary>
        public TextDelimitedAdapterSettingsDto()
        {
            HasHeaderRow = true;
            Delimiter = DefaultDelimiter;
            Encapsulator = null;
        }

        public bool HasHeaderRow { get; set; }

        public char Delimiter { get; set; }

        public char? Encapsulator { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public TextDelimitedAdapterSettingsDto Clone()
        {
            return (TextDelimitedAdapterSettingsDto)this.MemberwiseClone();
        }
    }
}
