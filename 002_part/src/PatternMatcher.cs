using System.Text.RegularExpressions;

/// <summary>
/// Matches a whole text against a pattern in which '*' stands for any run of characters and '?'
/// for any one character; everything else is literal.
/// </summary>
internal sealed class PatternMatcher
{
    private readonly Regex regex;

    public PatternMatcher(string pattern) : this(pattern, RegexOptions.None)
    {
    }

    public PatternMatcher(string pattern, RegexOptions options)
    {
        regex = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", options);
    }

    public bool IsMatch(string text)
    {
        return regex.IsMatch(text);
    }
}
