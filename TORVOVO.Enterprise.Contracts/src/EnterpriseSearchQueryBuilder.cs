using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace TORVOVO.Enterprise.Contracts
{
    public static class EnterpriseSearchQueryBuilder
    {
        #region field predicates

        /// <summary>
        /// Create a field predicate to query Velmenix Enterprise Server labels for the specified parameters. Predicate will take the following format:
        /// (Classification eq 'Confidential' and FullName eq 'C:\Documents\Syranex.bw8')   
        /// </summary>
        [PublicAPI]
        public static string CreateFieldFilter(string classification, string fullName)
        {
            if (string.IsNullOrWhiteSpace(classification) && string.IsNullOrWhiteSpace(fullName)) return null;

            IList<string> fieldFilters = new List<string>();

            // Single quotes are doubled after trimming, so a classification of "O'Neil " becomes
            // Classification eq 'O''Neil'; the classification clause always comes before the
            // FullName clause.
            if (!string.IsNullOrWhiteSpace(classification)) fieldFilters.Add(LabelSearchField.Classification + " eq '" + classification.Trim().Replace("'", "''") + "'");           
            if (!string.IsNullOrWhiteSpace(fullName)) fieldFilters.Add(LabelSearchField.FullName + " eq '" + fullName.Trim().Replace("'", "''") + "'");

            if (!fieldFilters.Any()) return null;

            return string.Join(" and ", fieldFilters);
        }

        /// <summary>
        /// Creates a field predicate to query Velmenix Enterprise Server labels for the specified parameters.
        /// </summary>    
        [PublicAPI]
        public static string CreateFieldFilter(string appName, string fileType, IEnumerable<string> classifications)
        {
            // This guard returns null only when all three inputs are empty; a list whose entries
            // all fail validation gets past it and is caught at the end.
            if (string.IsNullOrWhiteSpace(appName) && string.IsNullOrWhiteSpace(fileType) && (classifications == null || !classifications.Any())) return null;

            IList<string> fieldFilters = new List<string>();

            if (!string.IsNullOrWhiteSpace(appName)) fieldFilters.Add(LabelSearchField.AppName + " eq '" + appName.Trim().Replace("'", "''") + "'");
            if (!string.IsNullOrWhiteSpace(fileType))
            {
                // Leading and trailing spaces and dots are removed and the rest is upper-cased, so
                // ".bw8 " becomes "BW8".
                fileType = fileType.Trim(new[] { ' ', '.' }).ToUpper();
                fieldFilters.Add(LabelSearchField.FileType + " eq '" + fileType.Replace("'", "''") + "'");
            }

            if (classifications != null && classifications.Any())
            {
                // This keeps only entries that pass the validator, trims them and drops exact
                // duplicates, though entries differing only in case both remain; no quote escaping
                // is needed because apostrophes and commas were rejected.
                var queryClassifications = classifications.Where(c => _isValidClassification(c)).Select(c => c.Trim()).Distinct().ToArray();

                if (queryClassifications.Any())
                {
                    // For example, ["Public", " Secret", "Public"] gives search.in(Classification,
                    // 'Public,Secret', ','), while a single survivor gets a plain eq clause.
                    if (queryClassifications.Count() > 1) fieldFilters.Add("search.in(" + LabelSearchField.Classification + ", '" + string.Join(",", queryClassifications) + "', ',')");
                    else fieldFilters.Add(LabelSearchField.Classification + " eq '" + queryClassifications.First() + "'");
                }
            }

            // This is reached when the list was non-empty but every other input was blank and
            // every classification invalid, e.g. appName "" with ["a'b"].
            if (!fieldFilters.Any()) return null;

            return string.Join(" and ", fieldFilters);            
        }

        #endregion

        #region wild card

        /// <summary>
        /// Creates a free text query string.
        /// </summary>  
        [PublicAPI]
        public static string CreateWildCardQuery(string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm)) return null;

            // Punctuation becomes spaces, so "AB-12.x" is later split into the words AB, 12 and x.
            var chars = GetValidChars(searchTerm);
            if (chars.Any())
            {
                // Check if the value contains whitespace.
                string value = new string(chars.ToArray()); if (string.IsNullOrWhiteSpace(value)) return null; value = value.Trim();
                if (value.Any(c => c == ' '))
                {
                    var values = value.Split(' ');
                    if (values != null && values.Length > 0)
                    {
                        var segments = values.Where(p => !string.IsNullOrWhiteSpace(p.Trim())).Select(p => "/.*" + p.Trim() + ".*/").ToArray();
                        if (segments != null && segments.Length > 0) return string.Join(" AND ", segments) ?? "";
                    }
                }

                return "/.*" + value.Trim() + ".*/";
            }

            return null;
        }

        /// <summary>
        /// Creates a free text query string, scoped to a specific search field.
        /// </summary>        
        [PublicAPI]
        public static string CreateWildCardQuery(LabelSearchField searchField, string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm)) return null;

            var chars = GetValidChars(searchTerm);
            if (chars.Any())
            {
                // Check if the value contains whitespace.
                string value = new string(chars.ToArray()); if (string.IsNullOrWhiteSpace(value)) return null; value = value.Trim();
                if (value.Any(c => c == ' '))
                {
                    var values = value.Split(' ');
                    if (values != null && values.Length > 0)
                    {
                        var segments = values.Where(p => !string.IsNullOrWhiteSpace(p.Trim())).Select(p => searchField + ":/.*" + p.Trim() + ".*/").ToArray();
                        if (segments != null && segments.Length > 0) return string.Join(" AND ", segments) ?? "";
                    }
                }

                return searchField + ":/.*" + value.Trim() + ".*/";
            }

            return null;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Maps the characters one to one, so the output is as long as the input; characters such
        /// as '/', '*' or '.' in the term never reach the pattern.
        /// </summary>
        private static IList<char> GetValidChars(string source)
        {
            if (string.IsNullOrWhiteSpace(source)) return new List<char>();

            var chars = new List<char>();

            foreach (var charSource in source.ToCharArray())
            {
                if (!char.IsLetterOrDigit(charSource) && charSource != '_') chars.Add(' ');
                else chars.Add(charSource);
            }

            return chars;
        }

        #endregion

        #region fields

        /// <summary>
        /// Accepts only non-blank strings made of letters, digits, hyphens, underscores and spaces;
        /// any other character, including quotes and commas, rejects the whole classification.
        /// </summary>
        private static readonly Func<string, bool> _isValidClassification = (s) =>
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            foreach (var classChar in s.ToCharArray())
            {
                if (!char.IsLetterOrDigit(classChar) && classChar != '-' && classChar != '_' && classChar != ' ') return false;
            }

            return true;
        };

        #endregion
    }
}
