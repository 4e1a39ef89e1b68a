/*
 * Holds parsing options for delimited text: whether there is a header row, the delimiter character
 * and an optional encapsulator, defaulting to a header row, a comma and none. Clone makes a
 * memberwise copy, fully independent because all three properties are value types.
 */
using System;


namespace SolriVia
{
    public class TextDelimitedAdapterSettings : System.ICloneable
    {

        public bool HasHeaderRow { get; set; }
        
        public char Delimiter { get; set; }

        public char? Encapsulator { get; set; }

        public TextDelimitedAdapterSettings()
        {
            HasHeaderRow = true;
            Delimiter = TextDelimitedAdapterSettings.DefaultDelimiter;
            Encapsulator = null;
        }

        public const char DefaultDelimiter = ',';

        public TextDelimitedAdapterSettings Clone()
        {
            return (TextDelimitedAdapterSettings) this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
