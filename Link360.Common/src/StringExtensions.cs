using System;
using System.IO;

namespace Link360.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Compares two paths after making them absolute and dropping trailing separators, ignoring
        /// case. Two nulls are equal; a null and a path are not.
        /// </summary>
        public static bool IsPathEqual(this string path, string otherPath)
        {
            if (path == null || otherPath == null) return path == otherPath;

            return string.Equals(NormalizePath(path), NormalizePath(otherPath), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replaces the last occurrence of find in source; returns source unchanged when find does
        /// not occur.
        /// </summary>
        public static string ReplaceLastOccurence(string source, string find, string replace)
        {
            var index = source.LastIndexOf(find, StringComparison.Ordinal);
            if (index < 0) return source;

            return source.Remove(index, find.Length).Insert(index, replace);
        }

        private static string NormalizePath(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
