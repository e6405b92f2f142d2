using System;
using System.Linq;

namespace App
{
	internal static class StringExtensions
	{
		public static string[] SplitTrimmed(this string text, string[] separators, bool trim = true)
		{
			// Empty pieces are removed before trimming, so a whitespace-only piece stays as ""
			// when trim is true.
			return Enumerable.ToArray<string>(Enumerable.Select(text.Split(separators, StringSplitOptions.RemoveEmptyEntries), (string j) => trim ? j.Trim() : j));
		}

		public static string[] SplitTrimmed(this string text, string separator)
		{
			return text.SplitTrimmed(new string[1] { separator });
		}

		public static bool EqualsIgnoreCase(this string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static bool StartsWithIgnoreCase(this string text, string prefix)
		{
			return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
