using App;
using Xunit;

public class PathTests
{
    [Fact]
    public void PathsSplitIntoShareAndRest()
    {
        KeyValuePath path = KeyValuePath.Parse("/bucket/a/b/");
        Assert.Equal(("bucket", "a/b", "bucket/a/b"), (path.Head, path.Tail, path.FullPath));
        path = KeyValuePath.Parse("bucket");
        Assert.Equal(("bucket", "", "bucket"), (path.Head, path.Tail, path.FullPath));
        Assert.Equal("", KeyValuePath.Parse(null).FullPath);
        Assert.Equal("", KeyValuePath.Empty.FullPath);
        // A drive with no name, no share and no id has an empty name.
        Assert.Equal("", new MappedDrive { Id = "" }.DisplayName);
    }

    [Fact]
    public void JoinedPathsHaveOneSeparatorAndFoldersEndInOne()
    {
        Assert.Equal("a/b", PathHelper.CombinePaths("a/", "/b"));
        Assert.Equal("b", PathHelper.CombinePaths("", "b"));
        Assert.Equal("a", PathHelper.CombinePaths("a", null));
        Assert.True(PathHelper.EndsWithSeparator("docs/"));
        Assert.False(PathHelper.EndsWithSeparator("docs"));
        Assert.Equal("docs", PathHelper.TrimSeparators("/docs/"));
    }
}
