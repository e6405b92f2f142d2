using System;
using System.IO;
using System.Reflection;
using App;
using Xunit;

/// <summary>
/// Reaches the framing, which the protocol keeps to its derived classes.
/// </summary>
class Frames : PipeProtocolBase
{
    public static byte[] Make(byte code, string text) => Frame(code, text);

    public static bool TryRead(DataReceivedEventArgs args, out byte code, out string text) => TryDecodeFrame(args, out code, out text);
}

public class RelayTests
{
    /// <summary>
    /// Hands the relay one frame as the pipe's reader would.
    /// </summary>
    internal static void Receive(EventRelay relay, byte code, string text)
    {
        typeof(EventRelay).GetMethod("OnDataReceived", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(relay, new object[] { null, new DataReceivedEventArgs(Frames.Make(code, text)) });
    }

    [Fact]
    public void FramesAreTheCodeThenTheText()
    {
        Assert.Equal(new byte[] { 139, 0x61, 0xC3, 0xA9 }, Frames.Make(139, "aé"));
        Assert.Equal(new byte[] { 121 }, Frames.Make(121, null));
        Assert.True(Frames.TryRead(new DataReceivedEventArgs(Frames.Make(2, "<x/>")), out byte code, out string text));
        Assert.Equal((2, "<x/>"), (code, text));
        Assert.False(Frames.TryRead(new DataReceivedEventArgs(new byte[0]), out code, out text));
    }

    [Fact]
    public void EachReplyRaisesItsEventWithItsParsedPayload()
    {
        using var relay = new EventRelay();
        EntryDescriptor licence = null, expiry = null;
        StatusDocument listing = null;
        DriveRequestResult result = null;
        ServerStatus status = null;
        HeaderSetting[] headers = null;
        UpdateManifest manifest = null;
        relay.Joined += (sender, e) => licence = e.Entry;
        relay.Removed += (sender, e) => expiry = e.Entry;
        relay.RootFoldersListed += (sender, e) => listing = e.Details;
        relay.Mounted += (sender, e) => result = e.Diagnostics;
        relay.FolderCreated += (sender, e) => status = e.Data;
        relay.HeaderRulesListed += (sender, e) => headers = e.Rules;
        EventHandler<ManifestEventArgs> notice = (sender, e) => manifest = e.Manifest;
        EventRelay.UpdateNoticeReceived += notice;

        Receive(relay, 2, "<e><Index>4</Index><Priority>1</Priority><Revision>9</Revision><Hidden>false</Hidden><Active>true</Active><Name>S-1</Name><Path>buy</Path><Arguments/><Tags><Tag>a</Tag><Tag>b</Tag></Tags></e>");
        Receive(relay, 10, "<e><Index>0</Index><Priority>0</Priority><Revision>2</Revision><Hidden>true</Hidden><Active>false</Active><Name/><Path/><Arguments/><Tags/></e>");
        Receive(relay, 128, "<r><BasicInformation><Updated>true</Updated><Status>5</Status><UpdatedVersion>n</UpdatedVersion><UpdateChangeList>d</UpdateChangeList></BasicInformation><License><Message>docs/</Message><Other>x</Other></License></r>");
        Receive(relay, 132, "<r><ErrorCode>2</ErrorCode><ErrorMessage>in use</ErrorMessage></r>");
        Receive(relay, 136, "<BasicInformation><Updated>false</Updated><Status>1</Status><UpdatedVersion/><UpdateChangeList>denied</UpdateChangeList></BasicInformation>");
        Receive(relay, 143, HeaderRules.ToXml(new[] { new HeaderSetting { Name = "n", Description = "d", Header = new("Cache-Control", "no-cache"), Enabled = false } }));
        Receive(relay, 120, "<m><str29769>n</str29769><str29771>u</str29771><str29773>c</str29773><str29775>6.5</str29775></m>");
        EventRelay.UpdateNoticeReceived -= notice;

        Assert.Equal((4, 9u, true, false, "S-1", "a b"), (licence.Index, licence.Revision, licence.IsActive, licence.IsHidden, licence.Name, string.Join(" ", licence.Tags)));
        Assert.Equal((2u, true, false), (expiry.Revision, expiry.IsHidden, expiry.IsActive));
        Assert.Equal((true, 5, "docs/"), (listing.Status.Enabled, listing.Status.StatusCode, string.Join(" ", listing.Items)));
        Assert.Equal((2, "in use"), (result.ErrorCode, result.ErrorMessage));
        Assert.Equal((false, "denied"), (status.Enabled, status.Description));
        Assert.Equal(("n", "d", "Cache-Control", "no-cache", false), (headers[0].Name, headers[0].Description, headers[0].Header.Key, headers[0].Header.Value, headers[0].Enabled));
        Assert.Equal("6.5", manifest.Version);
    }

    [Fact]
    public void ARequestWhileThePipeIsDownThrows()
    {
        using var relay = new EventRelay();
        Assert.Throws<IOException>(() => relay.ListDrives());
    }

    [Fact]
    public void AnUnreadableReplyRaisesNothing()
    {
        using var relay = new EventRelay();
        bool raised = false;
        relay.Left += (sender, e) => raised = true;
        Receive(relay, 6, "<e><Index>x</Index></e>");
        Assert.False(raised);
    }
}
