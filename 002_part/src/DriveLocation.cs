/// <summary>
/// Where a drive mapping points: Prefix is the first part of the path and Suffix the rest, both
/// without outer separators.
/// </summary>
internal sealed class DriveLocation
{
    public static readonly DriveLocation Default = new DriveLocation();

    public string Prefix = string.Empty;
    public string Suffix = string.Empty;

    public string Text => PathHelper.JoinPaths(Prefix, Suffix);

    public static DriveLocation Parse(string text)
    {
        string path = PathHelper.TrimSeparators(text);
        int index = path.IndexOf(PathHelper.Separator);
        return index < 0
            ? new DriveLocation { Prefix = path }
            : new DriveLocation { Prefix = path.Substring(0, index), Suffix = path.Substring(index + PathHelper.Separator.Length) };
    }
}
