/*
 * Extension methods that split a string on separator strings, drop empty pieces and optionally
 * trim each one.
 */
using System;
using System.Linq;

internal static class StringSplitExtensions {
   public static string[] SplitAndTrim(this string value, string[] separators, bool trim = true) {
        // Empty entries are removed before trimming, so "a, ,b" split on "," yields "a", "", "b".
        return value.Split(separators, StringSplitOptions.RemoveEmptyEntries).Select(part => {
            if (!trim) {
                return part;
            } else {
                return part.Trim();
            }
        }).ToArray();
   }

   public static string[] SplitAndTrimBy(this string value, string separator) {
        return StringSplitExtensions.SplitAndTrim(value, new string[] {
            separator
        }, true);
   }
}
