using System;
using Xunit;

public class ProgramTests
{
    static string Run(params string[] args)
    {
        return Probe.Output(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args }));
    }

    [Fact]
    public void OfflinePathsPrintUsageListsAndMessages()
    {
        Assert.Equal("str30691str24804str30582str25784str30582drivesstr30582sendstr30582rulesstr30582listingstr30582statusstr30582endpointstr30587", Run().Trim());
        Assert.Equal("str30615", Run("nothing").Trim());
        // The group name is found with its outer slashes stripped.
        Assert.StartsWith("str24999str29323str30776str29436str30776str29278str30776str29678str30776str29855str30776str29827str30776str29700str30776str30069", Run("/str25784/"));
        Assert.Equal("str30836", Run("str25784", "nothing").Trim());
        Assert.Equal("str24891str24599str25240", Run("str24804", "str24599").Trim());
        Assert.Equal("str29834", Run("str25784", "str29827").Trim());
        Assert.Equal("search <text>", Run("send", "search").Trim());
    }

    [Fact]
    public void ServiceJobStopsAtTheServiceCheck()
    {
        Assert.StartsWith("System.PlatformNotSupportedException", Run("str24804", "str24599", "x"));
        Assert.StartsWith("System.PlatformNotSupportedException", Run("drives", "show", "x"));
    }

    [Fact]
    public void AddUsageListsEveryKindAndItsFields()
    {
        string usage = Run("str24804", "str24785");
        Assert.Contains("str28451directstr28462flowstr28462proxystr28462patternstr28462streamstr28462liststr29317", usage);
        Assert.Contains("str28451extendedstr29317" + Environment.NewLine + "str29431str28188str28668str28173str29250", usage);
    }
}

/// <summary>
/// Reaches the framing, which the protocol keeps to its derived classes.
/// </summary>
class Frames : ProtocolBase
{
    public static byte[] Make(byte code, string data) => BuildMessage(code, data);

    public static bool TryRead(byte[] message, out byte code, out string data) => TryParseMessage(new RawMessageEventArgs(message), out code, out data);
}

public class FramingTests
{
    [Fact]
    public void MessagesAreTheCodeThenTheText()
    {
        Assert.Equal(new byte[] { 139, 0x61, 0x62 }, Frames.Make(139, "ab"));
        Assert.Equal(new byte[] { 154 }, Frames.Make(154, null));
        Assert.True(Frames.TryRead(Frames.Make(156, "<Entries />é"), out byte code, out string data));
        Assert.Equal((156, "<Entries />é"), (code, data));
        Assert.False(Frames.TryRead(new byte[0], out code, out data));
    }

    [Fact]
    public void TheReaderStopsWhenThePipeClosesInsideAMessage()
    {
        string path = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllBytes(path, new byte[] { 10, 0, 0, 0, 1, 2, 3 });
        var pipe = new PipeClient { IsOpen = true };
        typeof(PipeClient).GetField("stream", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(pipe, new System.IO.FileStream(path, System.IO.FileMode.Open));
        bool received = false;
        pipe.MessageReceived += (sender, e) => received = true;
        var reader = new System.Threading.Thread(() => Probe.Call(pipe, "ReadLoop")) { IsBackground = true };
        reader.Start();
        Assert.True(reader.Join(5000));
        Assert.False(pipe.IsOpen || received);
        System.IO.File.Delete(path);
    }
}
