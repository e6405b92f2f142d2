/// <summary>
/// Trims the first character of the looked-up separator and terminator strings from both ends of a
/// path. JoinPaths trims each part, joins them with one separator, then trims again.
/// </summary>
internal sealed class PathHelper
{
	public static readonly string Separator = ResourceLookup.LookupString(16585);
	public static readonly string Terminator = ResourceLookup.LookupString(16441);
	
	public static string TrimSeparators(string path)
	{
		if (string.IsNullOrEmpty(path) is false)
		{
			return path.Trim(Separator[0]).Trim(Terminator[0]).Trim(Separator[0]);
		}
		return path;
	}
	
	public static string JoinPaths(string first, string second)
	{
		return TrimSeparators(TrimSeparators(first) + Separator + TrimSeparators(second));
	}
}
