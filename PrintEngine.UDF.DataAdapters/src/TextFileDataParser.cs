/*
 * Splits one line of delimited text into fields, but keeps delimiters that fall inside quotes or
 * inside a custom encapsulation character. A character-by-character scan tracks a flag for each
 * quote kind, plus an isStart flag that marks the beginning of a field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF.DataAdapters
{
    public static class TextFileDataParser
    {
        /// <summary>
        /// Drops a field's leading spaces and doesn't copy opening or closing quote characters,
        /// while trailing spaces stay. With ',' as delimiter, a, "b,c" ,d gives a, then b,c
        /// followed by a space, then d. An empty or blank line gives an empty list. Otherwise there
        /// is one more field than delimiters found, so a trailing comma adds an empty field.
        /// </summary>
        public static List<string> SplitDelimitedData(string textLine,
    IEnumerable<char> delimiters, char? customEncapsulationChar = null)
        {
            bool inSingleQuote = false;
            bool inDoubleQuote = false;
            bool inSpecialDoubleQuote = false;
            bool inCustomEncap = false;
            bool isStart = true;
            string strPhase = string.Empty;
            List<string> dataList = new List<string>();
            if (string.IsNullOrWhiteSpace(textLine))
                return dataList;
            for (int index = 0; index < textLine.Length; index++)
            {
                // we want to ignore spaces while parsing except when part of text
                bool ignoreSpaces = false;
                char singleChar = textLine[index];

                if (singleChar == ' ')
                {
                    if (isStart)
                        ignoreSpaces = true;
                }
                else if (singleChar == '\"')
                {
                    // Without a custom character, a quote opens a quoted section only at the start
                    // of a field. Anywhere else it is copied as text, so ab"c stays ab"c. With a
                    // custom character other than a straight quote, both quote kinds are always
                    // plain text.
                    if (!inDoubleQuote && !inSingleQuote && isStart && !customEncapsulationChar.HasValue)
                    {
                        inDoubleQuote = true;
                        ignoreSpaces = true;
                    }
                    else if (!inDoubleQuote && customEncapsulationChar.HasValue && customEncapsulationChar.Value == '\"')
                    {
                        inDoubleQuote = true;
                        ignoreSpaces = true;
                    }
                    else if (inDoubleQuote)
                    {
                        inDoubleQuote = false;
                        inSpecialDoubleQuote = false;
                        ignoreSpaces = true;
                    }
                }
                else if (singleChar == '“')
                {
                    // Curly quotes toggle a flag that suspends splitting, but they are kept in the
                    // field text. Closing a straight quote also clears that flag.
                    inSpecialDoubleQuote = true;
                }
                else if (singleChar == '”')
                {
                    inSpecialDoubleQuote = false;
                }
                else if (singleChar == '\'')
                {
                    if (!inDoubleQuote && !inSingleQuote && isStart && !customEncapsulationChar.HasValue)
                    {
                        inSingleQuote = true;
                        ignoreSpaces = true;
                    }
                    else if (!inSingleQuote && customEncapsulationChar.HasValue && customEncapsulationChar.Value == '\'')
                    {
                        inSingleQuote = true;
                        ignoreSpaces = true;
                    }
                    else if (inSingleQuote)
                    {
                        inSingleQuote = false;
                        inSpecialDoubleQuote = false;
                        ignoreSpaces = true;
                    }
                }
                else if (customEncapsulationChar.HasValue && singleChar == customEncapsulationChar.Value)
                {
                    if (!inCustomEncap)
                    {
                        inCustomEncap = true;
                        ignoreSpaces = true;
                    }
                    else if (inCustomEncap)
                    {
                        inCustomEncap = false;
                        ignoreSpaces = true;
                    }
                }
                else
                {
                    // Delimiters are checked only here, so a space, straight quote, curly quote or
                    // the custom character never splits a field, even when listed as a delimiter.
                    if (!inDoubleQuote && !inSingleQuote && !inSpecialDoubleQuote && !inCustomEncap)
                    {
                        if (delimiters.Contains(singleChar))
                        {
                            dataList.Add(strPhase);
                            strPhase = string.Empty;
                            isStart = true;
                            continue;
                        }
                    }
                }

                if (!ignoreSpaces)
                    strPhase += singleChar.ToString();

                if (singleChar != ' ')
                    isStart = false;
            }
            dataList.Add(strPhase);
            return dataList;
        }

    }
}
