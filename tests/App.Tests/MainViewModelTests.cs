using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App;
using Xunit;

public class MainViewModelTests
{
    static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>
    /// The view model applies replies on the thread that made it; made with no context, as here,
    /// it applies them at once.
    /// </summary>
    static MainViewModel NewModel()
    {
        SynchronizationContext.SetSynchronizationContext(null);
        return new MainViewModel();
    }

    static string Drive(string letter, string path, bool enabled)
    {
        // Only the letter, path and enabled flag vary, and the remaining elements are fixed
        // filler.
        return "<d><str26475>1</str26475><str25820>p1</str25820><str25845>" + path + "</str25845>" +
            "<str25712><str25183>x</str25183><str25185>false</str25185><str25187>false</str25187><str25189>false</str25189></str25712>" +
            "<str25727>false</str25727><str25610>" + letter + "</str25610><str25625>n</str25625><str25636>" + enabled + "</str25636>" +
            "<str25651>4</str25651><str25988>false</str25988><str26014><str31878>true</str31878><str31893>true</str31893><str31904>true</str31904>" +
            "<str31919>1</str31919><str31837>true</str31837><str31848>1</str31848><str31863>1</str31863><str31746>1</str31746></str26014></d>";
    }

    [Fact]
    public void TheServicesRepliesBecomeTheMenusState()
    {
        var model = NewModel();
        var relay = Field<EventRelay>(model, "relay");
        int changes = 0;
        model.StateChanged += (sender, e) => changes++;
        BatchItem account = BatchItem.Create(44);
        account.Name = "account";

        // Codes 156, 101 and 123 carry the profiles, drives and settings documents here.
        RelayTests.Receive(relay, 156, "<Profiles>" + account.ToXml() + BatchItem.Create(0).ToXml() + "</Profiles>");
        RelayTests.Receive(relay, 101, "<Drives>" + Drive("X:", "/bucket/docs/", true) + Drive("Y:", "other", false) + "</Drives>");
        RelayTests.Receive(relay, 123, "<Settings><ProxyPort>30</ProxyPort></Settings>");

        Assert.Equal(new[] { 44, 0 }, model.Profiles.Select(profile => profile.Order));
        Assert.Equal("account", model.Profiles[0].Name);
        // The outer slashes of the path are trimmed, so "/bucket/docs/" shows as "X: bucket/docs".
        Assert.Equal(new[] { "X: bucket/docs", "Y: other" }, model.Drives.Select(drive => drive.DisplayPath));
        Assert.Equal(new[] { true, false }, model.Drives.Select(drive => drive.Enabled));
        // Of the three replies, only one raises StateChanged.
        Assert.Equal(1, changes);
        Assert.Equal(30, Field<AppSettings>(model, "settings").ProxyPort.IntValue);
        // Not connected: the service can be started, and nothing that needs it is offered.
        Assert.Equal((false, false, true, false), (model.CanUseService, model.CanShowHeaderRules, model.CanStartService, model.IsDriveAvailable(model.Drives[0])));
        Assert.True(model.StartCommand.CanExecute(null));
    }

    /// <summary>
    /// The codes of the frames that the pipe wrote to the file.
    /// </summary>
    static byte[] Sent(string path)
    {
        byte[] bytes = File.ReadAllBytes(path);
        var codes = new System.Collections.Generic.List<byte>();
        // Each frame is a 4-byte length read with BitConverter, followed by that many bytes with
        // the code first. The loop steps from frame to frame.
        for (int i = 0; i < bytes.Length; i += 4 + BitConverter.ToInt32(bytes, i))
            codes.Add(bytes[i + 4]);
        return codes.ToArray();
    }

    [Fact]
    public void TheDriveListIsAskedForOnlyAfterTheServicesAnswer()
    {
        var model = NewModel();
        var relay = Field<EventRelay>(model, "relay");
        var pipe = Field<PipeClient>(relay, "pipe");
        string path = Path.GetTempFileName();
        // Swapping the private stream for a temp file records what the pipe writes without a real
        // pipe.
        typeof(PipeClient).GetField("pipeStream", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pipe, new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite));
        pipe.IsConnected = true;
        RelayTests.Receive(relay, 101, "<Drives>" + Drive("X:", "/bucket/docs/", true) + "</Drives>");

        model.UnmountDrive(model.Drives[0]);
        // Unmount sends only 133 at first. Nothing more goes out until the reply with code 134
        // arrives.
        Assert.Equal(new byte[] { 133 }, Sent(path));
        RelayTests.Receive(relay, 134, "<BasicInformation><Updated>true</Updated><Status>0</Status><UpdatedVersion/><UpdateChangeList/></BasicInformation>");
        model.ToggleDrive(model.Drives[0]);
        // After the 134 reply, the toggle sends 100 and then 131.
        Assert.Equal(new byte[] { 133, 100, 131 }, Sent(path));
        RelayTests.Receive(relay, 132, "<r><ErrorCode>0</ErrorCode><ErrorMessage/></r>");
        RelayTests.Receive(relay, 132, "<r><ErrorCode>0</ErrorCode><ErrorMessage/></r>");
        // Two 132 replies add only one more 100.
        Assert.Equal(new byte[] { 133, 100, 131, 100 }, Sent(path));
        relay.Dispose();
        File.Delete(path);
    }

    [Fact]
    public void OnlyTheServiceVerbsAreHandledAtStart()
    {
        // Null or unknown arguments return false. Each service verb throws here, and ThrowsAny
        // also accepts subclasses of PlatformNotSupportedException.
        Assert.False(CommandLineHandler.HandleArguments(null));
        Assert.False(CommandLineHandler.HandleArguments(new[] { "str18691", "42" }));
        foreach (string verb in new[] { "restart-service", "stop-service", "stop-and-restart-service" })
            Assert.ThrowsAny<PlatformNotSupportedException>(() => CommandLineHandler.HandleArguments(new[] { verb }));
    }
}
