/*
 * Converts an add-in name for display by putting its first space-separated word that is wrapped in
 * parentheses onto its own line. The string is split on single spaces and the first such word and
 * its position are found. The words are then rebuilt with a line break in front of that word.
 * Values that are not strings, empty strings, single words and names with no parenthesized word
 * come back unchanged.
 */
using System.Linq;
using System.Windows.Data;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace TORVOVO.Shell;

    /// <summary>
    /// Moves the first parenthesized element of the Addin Name onto a new line
    /// </summary>
    public class AddinNameConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string stringValue) || string.IsNullOrEmpty(stringValue))
            {
                return value;
            }

            // Splitting on a single space keeps empty entries when spaces repeat. IsParenthesized
            // rejects those entries, so they are never chosen.
            var splitted = stringValue.Split(' ').ToList();

            var parethesised = splitted
                .Where(item => IsParenthesized(item, splitted))
                .Select(item => new
                    {
                        Parenthesized = item,
                        Index = splitted.IndexOf(item),
                    })
                .FirstOrDefault();

            // A single word such as "(Beta)" is never split, so it stays on one line.
            if (splitted.Count > 1 && parethesised != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in splitted)
                {
                    if (item == parethesised.Parenthesized && splitted.IndexOf(item) == parethesised.Index)
                    {
                        sb.AppendLine();
                    }
                    // Each word gets a leading space, so the result always starts with a space.
                    // For example, "Foo Bar (Beta)" becomes " Foo Bar", a newline, then " (Beta)".
                    sb.Append(" ");
                    sb.Append(item);
                }
                return sb.ToString();
            }

            return stringValue;
        }

        private bool IsParenthesized(string item, List<string> splitted)
        {
            return !string.IsNullOrEmpty(item) && item.StartsWith("(") && item.EndsWith(")");
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
