using Xunit;

public class DriveTests
{
    [Fact]
    public void ADriveWithNoNameOrLocationHasAnEmptyPath()
    {
        Assert.Equal("", new MappedDrive { Name = "" }.Path);
    }
}
