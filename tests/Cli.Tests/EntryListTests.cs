using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

public class EntryListTests
{
    static BatchItem Build(params string[] args)
    {
        var values = new object[] { args, null };
        var route = (BatchItem)Probe.Call(new AddCommand(), "BuildRoute", values);
        Assert.Equal(RouteTypeMap.Instance[args[3]], values[1]);
        return route;
    }

    static BatchRequest Reparse(params BatchItem[] items)
    {
        return BatchRequest.FromXml(new BatchRequest(items).ToXml());
    }

    [Fact]
    public void AddBuildsEachKindFromItsArguments()
    {
        var url = (UrlRoute)Build("g", "r", "web", "url", "https://files.example:8443/x", "me", "secret", "21", "2");
        Assert.Equal(("files.examplestr182848443", "me", "secret", 21, 2, 1), (url.Host, url.Login, url.Password, url.Port, url.Version, url.RouteType));
        Assert.Equal(8, url.Id.Length);
        var direct = (DirectRoute)Build("g", "r", "home", "direct", "me", "secret");
        Assert.Equal(("home", "me", "secret"), (direct.Name, direct.Login, direct.Password));
        var extended = (ExtendedRoute)Build("g", "r", "ext", "extended", "/tmp/credentials", "work");
        Assert.Equal(("/tmp/credentials", "work"), (extended.SourcePath, extended.ProfileName));
        Assert.IsType<SimpleRoute>(Build("g", "r", "s", "simple"));
        // Too few values for a kind and an unknown kind both give no entry.
        Assert.Null(Build("g", "r", "home", "direct", "me"));
        Assert.Null(Build("g", "r", "home", "nothing", "me", "secret"));
    }

    [Fact]
    public void EntryListRoundTripsEveryKindWithItsFields()
    {
        BatchItem[] items =
        {
            new DirectRoute { Name = "a", Id = "1", Login = "l", Password = "p", Token = "t" },
            new UrlRoute { Name = "b", Id = "2", Host = "h:1", Port = 21, Version = 1, UseSsl = true },
            new ProxyRoute(), new PatternRoute(), new SimpleRoute(), new ConfigRoute(),
            new FlowRoute(), new ListRoute(), new StreamRoute(),
            new FilterRoute { Name = "f", Pattern = "x*", Prefix = "p<&>", TargetId = "1" },
            new ExtendedRoute { Name = "e", SourcePath = "/c", ProfileName = "work" }
        };
        BatchItem[] parsed = Reparse(items).Items;
        Assert.Equal(items, parsed);
        Assert.Equal(items.Select(item => item.GetType()), parsed.Select(item => item.GetType()));
        Assert.Equal("p<&>", ((FilterRoute)parsed[9]).Prefix);
        Assert.True(parsed[1].UseSsl);
        Assert.NotEqual(items[0], Reparse(new DirectRoute { Name = "a", Id = "1", Login = "l", Password = "other", Token = "t" }).Items[0]);
    }

    static BatchItem[] Filter(string pattern, params BatchItem[] items)
    {
        BatchItem[] kept = null;
        var step = new FilterEntriesStep(pattern) { Filtered = (sender, e) => kept = e.Items };
        typeof(ServiceStepBase).GetField("DoneSignal", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(step, new AutoResetEvent(false));
        Probe.Call(step, "OnEntriesListed", null, Reparse(items));
        return kept;
    }

    [Fact]
    public void FilterKeepsNameMatchesInAnyCaseAndTheExactId()
    {
        BatchItem[] items = { new DirectRoute { Name = "Web-1", Id = "aa" }, new DirectRoute { Name = "web.2", Id = "bb" }, new DirectRoute { Name = "mail", Id = "web?" } };
        Assert.Equal(new[] { "Web-1", "web.2" }, Filter("WEB*", items).Select(item => item.Name));
        Assert.Equal(new[] { "web.2" }, Filter("web.?", items).Select(item => item.Name));
        Assert.Equal(new[] { "mail" }, Filter("web?", items).Select(item => item.Name));
        Assert.Equal(new[] { "web.2" }, Filter("bb", items).Select(item => item.Name));
        Assert.Empty(Filter("we", items));
    }

    [Fact]
    public void ListPrintsEachEntryWithItsKindAndFields()
    {
        string text = new FilterRoute { Name = "f", Id = "1", Pattern = "x*", TargetId = "2" }.ToText(true);
        Assert.StartsWith("filter: ", text);
        Assert.Contains("Pattern=x*", text);
        Assert.Contains("Name=f", text);
        Assert.Contains("password=", text);
        Assert.DoesNotContain("password=", new DirectRoute().ToText(false));
    }

    [Fact]
    public void UpdateAllowsOnlyTheKindsFieldsAndParsesValues()
    {
        var update = new UpdateCommand();
        BatchItem route = new UrlRoute { Name = "u", Id = "1" };
        var values = new object[] { "str28392", route, null };
        Assert.True((bool)Probe.Call(update, "ValidateField", values));
        Assert.True((bool)Probe.Call(update, "ApplyValue", route, values[2], "990"));
        Assert.True((bool)Probe.Call(update, "ApplyValue", route, 6, "true"));
        Assert.Equal((990, true), (route.Port, route.UseSsl));
        values = new object[] { "str28205", new FilterRoute(), null };
        Assert.True((bool)Probe.Call(update, "ValidateField", values));
        Assert.Equal(9, values[2]);
        string refused = Probe.Output(() => Assert.False((bool)Probe.Call(update, "ValidateField", "str28188", route, null)));
        Assert.Equal("str27043str28188str30009ustr29977", refused.Trim());
        Assert.Throws<TargetInvocationException>(() => Probe.Call(update, "ApplyValue", route, 4, "port"));
    }

    [Fact]
    public void RemoveDropsEntriesFromASecondParseOfTheList()
    {
        BatchItem[] all = { new DirectRoute { Name = "a", Id = "1" }, new ListRoute { Name = "b", Id = "2" }, new FilterRoute { Name = "c", Id = "3", TargetId = "1" } };
        BatchItem[] removed = Reparse(all[0], all[2]).Items;
        Assert.Equal(new[] { "b" }, Reparse(all).Items.Except(removed).Select(item => item.Name));
    }

    [Fact]
    public void CredentialsComeFromTheProfilesSectionOfTheFile()
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, new[] { "[home]", "login = other", "[work]", "# note", "login = me", "password=p=w", "" });
        var source = new ExtendedRoute { SourcePath = path, ProfileName = "work" };
        Assert.Equal(("me", "p=w", null), (source.Login, source.Password, source.Token));
        Assert.Null(new ExtendedRoute { SourcePath = path, ProfileName = "none" }.Login);
        Assert.Null(new ExtendedRoute { SourcePath = path + ".missing", ProfileName = "work" }.Password);
        File.Delete(path);
    }
}
