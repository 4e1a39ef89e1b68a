using System;
using System.Collections.Generic;
using System.IO;

namespace PrintEngine.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Indices all indexOf values
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IEnumerable<int> IndicesOf(this string source, string value)
        {
            // Null, empty and whitespace-only strings are all rejected, so an all-blank source
            // throws here instead of yielding results.
            if (!source.IsValid())
                throw new ArgumentNullException(nameof(source));

            if (!value.IsValid())
                throw new ArgumentNullException(nameof(value));

            return IndicesOf(source, value, true);
        }

        /// <summary>
        /// Indices of all occurrences of a string, optionally ignoring case
        /// </summary>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <param name="matchCase"></param>
        /// <returns></returns>
        public static IEnumerable<int> IndicesOf(this string source, string value, bool matchCase)
        {
            // This is an iterator, so none of these checks run until the sequence is first
            // enumerated.
            var lastIndex = 0;
            
            // An invalid source yields no indices.
            if (!source.IsValid())
                yield break;

            if (!value.IsValid())
                throw new ArgumentNullException(nameof(value));

            if (matchCase)
                while (true)
                {
                    // This IndexOf overload compares using the current culture, not ordinal rules.
                    int index = source.IndexOf(value, lastIndex);
                    if (index == -1)
                        yield break;
                    yield return index;
                    // Searching resumes after the whole match, so matches never overlap: "aa" in
                    // "aaaa" gives 0 and 2, not 0, 1 and 2.
                    lastIndex = index + value.Length;
                }
            else
            {
                while (true)
                {
                    // With culture-aware ignore-case matching, the matched text can differ in
                    // length from value, so value.Length is only an approximate skip.
                    int index = source.IndexOf(value, lastIndex, StringComparison.InvariantCultureIgnoreCase);
                    if (index == -1)
                        yield break;
                    yield return index;
                    lastIndex = index + value.Length;
                }
            }
        }

        /// <summary>
        /// Checks of string is a valid full path
        /// </summary>
        /// <param name="potentialPath"></param>
        /// <returns></returns>
        public static bool IsValidFullPath(this string potentialPath)
        {
            // Validate the path first.
            if (string.IsNullOrWhiteSpace(potentialPath) || potentialPath.IndexOfAny(Path.GetInvalidPathChars()) != -1 || !Path.IsPathRooted(potentialPath))
            {
                return false;
            }

            // IsPathRooted also accepts "\folder" and "C:folder", whose roots are 2 characters or
            // fewer; the length check below rejects them.
            string pathRoot = Path.GetPathRoot(potentialPath);

            // Check for actual drive.
            if (pathRoot.Length <= 2)
            {
                return false;
            }

            // Check if UNC based path.
            if (pathRoot == potentialPath && pathRoot.StartsWith(@"\\"))
            {
                // The UNC check only applies when the whole path is the root, as with "\\server"
                // with no share.
                if (pathRoot.IndexOf('\\', 2) == -1)
                {
                    // A UNC server name without a share name (e.g "\\NAME" or "\\NAME\") is invalid.
                    return false;
                }
            }

            // At this point the potential full path is valid.
            return true;
        }
        
        /// <summary>
        /// Returns false if a String is null, empty or white space.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsValid(this string source)
        {
            // IsNullOrWhiteSpace already covers null and empty, so the first check adds nothing to
            // the result.
            return !string.IsNullOrEmpty(source) && !string.IsNullOrWhiteSpace(source);
        }
    }
}
