using System.Linq;
using App;
using Xunit;

public class ProfileTests
{
    static T Reparse<T>(T item) where T : BatchItem
    {
        return Assert.IsType<T>(BatchItem.FromXml(item.ToXml()));
    }

    [Fact]
    public void EveryOfferedCodeMakesItsKindAndComesBackFromXml()
    {
        int[] codes = { 0, 7, 1, 4, 44, 5, 6, 3, 33, 34, 35, 36, 37, 2, 8 };
        foreach (int code in codes)
        {
            BatchItem item = BatchItem.Create(code);
            item.ProfileId = "id" + code;
            item.Name = "a <&> b";
            item.HostAddress = "host";
            item.IsEnabled = false;
            BatchItem parsed = BatchItem.FromXml(item.ToXml());
            Assert.Equal((code, item.GetType(), "id" + code, "a <&> b", "host", null, false),
                (parsed.Order, parsed.GetType(), parsed.ProfileId, parsed.Name, parsed.HostAddress, parsed.AlternateAddress, parsed.IsEnabled));
        }
        Assert.IsType<DefaultProfile>(BatchItem.Create(8));
        Assert.IsAssignableFrom<AccountSettings>(BatchItem.Create(35));
    }

    [Fact]
    public void EachKindKeepsItsOwnFields()
    {
        var protocol = Reparse(new ProtocolProfile { AccessToken = "t", AuthMode = 2, SourceMode = 1, Settings = new ProtocolSettings { RootPath = "/r" } });
        Assert.Equal(("t", 2, 1, "/r"), (protocol.AccessToken, protocol.AuthMode, protocol.SourceMode, protocol.Settings.RootPath));
        Assert.Null(Reparse(new ProtocolProfile { AccessToken = "t" }).Settings);
        var account = Reparse(new SharedAccountSettings { Username = "u", Password = "p", Token = "other" });
        Assert.Equal((35, "u", "p", "other"), (account.Order, account.Username, account.Password, account.Token));
        var cache = Reparse(new FallbackSettings { LogFilePath = "log", CacheFolderPath = "cache" });
        Assert.Equal((37, "log", "cache"), (cache.Order, cache.LogFilePath, cache.CacheFolderPath));
    }

    [Fact]
    public void ImportedProfilesTakeTheirTitleAsName()
    {
        var imported = new DefaultProfile { Title = "section", HostAddress = "h", AlternateAddress = "a", ProfileId = "p" };
        Assert.Equal(("section", "p", true), (imported.Name, imported.Label, imported.IsActive));
        Assert.Equal("HostAddress=h", imported.Describe(false));
        Assert.Equal("HostAddress=h, AlternateAddress=a", imported.Describe(true));
        var account = new AccountSettings { Username = "u", Password = "p", Token = "t" };
        Assert.Equal("User=u", account.Describe(false));
        Assert.Equal("User=u, UserPassword=p, UserDisplayName=t", account.Describe(true));
    }

    [Fact]
    public void IniSectionsHoldTheirPairsWhateverTheSpacesAroundTheirHeaders()
    {
        string path = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllLines(path, new[] { "[a]", "host = h1", "  [b]  ", "host = h2" });
        var ini = new IniParser(path);
        Assert.Equal(new[] { "a", "b" }, ini.SectionNames);
        Assert.Equal(("h1", "h2"), (ini.GetValue("a", "host"), ini.GetValue("b", "host")));
        System.IO.File.Delete(path);
    }
}
