/*
 * Splits one delimited text line into fields. Straight double quotes and apostrophes act as field
 * quoting, and the text between curly double quotes is a span where delimiters are ignored.
 * Leading spaces of each field are dropped. A quote that opens a field, after nothing but spaces,
 * is dropped along with its closing quote, while a quote that starts mid-field stays in the text.
 * A trailing empty field is not added, and a field whose opening quote was never closed gets that
 * quote put back at its start.
 */
namespace PrintEngine.DataProviders
{
    // DO NOT Delete
    // Used for opening LM 5.0 - LM 5.11 files.

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains methods for parsing text file
    /// </summary>
    [Obsolete(@"DO NOT REMOVE !!! Used for opening LM 5.0 - LM 5.11 files.")]
    public static class TextFileDataParser
    {
        /// <summary>
        /// Split delimited line into fields
        /// </summary>
        /// <param name="p_Line">Delimited line to parse</param>
        /// <param name="p_Delimiters">Field delimiter characters</param>
        /// <returns>List of fields</returns>
        public static List<string> SplitDelimitedData(string p_Line, IEnumerable<char> p_Delimiters)
        {
            // quoteStarted marks that the current straight quote opened the field and was dropped,
            // so its closing quote must be dropped too.
            bool quoteStarted = false;
            bool apostropheStarted = false;
            bool doubleQuoteStarted = false;
            bool isInsideDoubleQuote = false;
            bool isLeadingSpace = true;
            string currentData = string.Empty;
            List<string> data = new List<string>();

            for (int i = 0; i < p_Line.Length; i++)
            {
                // bError means the current character is consumed without being appended to the
                // field.
                bool bError = false;
                char c = p_Line[i];

                if (c == ' ')
                {
                    // Example with delimiter ',': the line a, "b,c", d gives "a", "b,c" and "d".
                    if(isLeadingSpace)
                    {
                        bError = true;
                    }
                }
                else if (c == '\"')
                {
                    // A double quote inside an apostrophe-quoted field matches neither branch and
                    // is kept as text.
                    if (!doubleQuoteStarted && !apostropheStarted)
                    {
                        doubleQuoteStarted = true;
                        if(isLeadingSpace)
                        {
                            bError = true;
                            quoteStarted = true;
                        }
                    }
                    else if (doubleQuoteStarted)
                    {
                        doubleQuoteStarted = false;
                        isInsideDoubleQuote = false;
                        if(quoteStarted)
                        {
                            bError = true;
                            quoteStarted = false;
                        }
                    }
                }
                else if (c == '“')
                {
                    // Curly quotes are kept in the field text; they only suspend delimiter
                    // handling until the closing curly quote.
                    isInsideDoubleQuote = true;
                }
                else if (c == '”')
                {
                    isInsideDoubleQuote = false;
                }
                else if (c == '\'')
                {
                    if (!doubleQuoteStarted && !apostropheStarted)
                    {
                        apostropheStarted = true;
                        if(isLeadingSpace)
                        {
                            bError = true;
                            quoteStarted = true;
                        }
                    }
                    else if (apostropheStarted)
                    {
                        apostropheStarted = false;
                        // Closing an apostrophe quote also ends any curly-quote span opened inside
                        // it.
                        isInsideDoubleQuote = false;
                        if(quoteStarted)
                        {
                            bError = true;
                            quoteStarted = false;
                        }
                    }
                }
                else if(!doubleQuoteStarted && !apostropheStarted && !isInsideDoubleQuote && p_Delimiters.Contains(c))
                {
                    // Empty fields between two delimiters are kept, so "a,,b" gives "a", "" and
                    // "b".
                    data.Add(currentData);
                    bError = true;
                    currentData = string.Empty;
                    quoteStarted = false;
                    apostropheStarted = false;
                    doubleQuoteStarted = false;
                    isInsideDoubleQuote = false;
                    // Every quoting state is reset, so a quote left open cannot carry over into
                    // the next field.
                    isLeadingSpace = true;
                    continue;
                }

                if(!bError)
                {
                    currentData += c.ToString();
                }

                if(c != ' ')
                {
                    // Any non-space character ends the leading part, even a dropped opening quote,
                    // so spaces right after the quote are kept: " x" becomes a field starting with
                    // a space.
                    isLeadingSpace = false;
                }
            }

            // A trailing delimiter leaves currentData empty, so no final empty field is added:
            // "a,b," gives only "a" and "b".
            if (!string.IsNullOrEmpty(currentData))
            {
                // An opening quote that was never closed is put back, so "abc with no closing
                // quote yields the field "abc including the quote.
                if(apostropheStarted && quoteStarted)
                {
                    currentData = @"'" + currentData;
                }
                if(doubleQuoteStarted && quoteStarted)
                {
                    currentData = @"""" + currentData;
                }

                data.Add(currentData);
            }

            return data;
        }
    }
}
