using System;

namespace App
{
    /// <summary>
    /// Remote paths are separated by '/'.
    /// </summary>
    internal static class PathHelper
    {
        public static readonly string PathSeparator = "/";

        public static string TrimSeparators(string path)
        {
            return string.IsNullOrEmpty(path) ? path : path.Trim(PathSeparator[0]);
        }

        public static bool EndsWithSeparator(string path)
        {
            return path != null && path.EndsWith(PathSeparator, StringComparison.Ordinal);
        }

        /// <summary>
        /// Joins two parts with one separator; an empty part leaves none at either end, so "a/"
        /// and "/b" give "a/b", and "" and "b" give "b".
        /// </summary>
        public static string CombinePaths(string first, string second)
        {
            return TrimSeparators(TrimSeparators(first) + PathSeparator + TrimSeparators(second));
        }
    }

    /// <summary>
    /// A remote path split into its first part, Head (the share), and the rest, Tail, both without
    /// outer separators.
    /// </summary>
    internal sealed class KeyValuePath
    {
        public static readonly KeyValuePath Empty = new KeyValuePath();

        public string Head { get; set; } = string.Empty;

        public string Tail { get; set; } = string.Empty;

        public string FullPath
        {
            get { return PathHelper.CombinePaths(Head, Tail); }
        }

        /// <summary>
        /// Null reads as an empty path.
        /// </summary>
        public static KeyValuePath Parse(string text)
        {
            string path = PathHelper.TrimSeparators(text ?? string.Empty);
            int index = path.IndexOf(PathHelper.PathSeparator, StringComparison.Ordinal);
            if (index < 0)
                return new KeyValuePath { Head = path };
            return new KeyValuePath { Head = path.Substring(0, index), Tail = PathHelper.TrimSeparators(path.Substring(index + 1)) };
        }
    }
}
