using System;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsLoadFromTheReplyAndSerializeTheirNodes()
    {
        AppConfig settings = new AppConfigEventArgs(
            "<settings><ServerName value=\"srv\"/><AutoSave value=\"True\"/><Secrets value=\"" + ValueCodec.Encode("k&y") + "\"/>" +
            "<Theme><Dark value=\"1\"/></Theme></settings>").Settings;
        Assert.Equal(("srv", true, "k&y"), (settings.ServerName.Value, settings.AutoSave.BoolValue, settings.Secrets.Value));
        Assert.Null(settings.Culture.Value);
        settings.ServerName.Value = "new <name>";
        string sent = settings.Serialize();
        Assert.StartsWith("str16456", sent);
        Assert.EndsWith("str16816", sent);
        Assert.Contains("str16768ServerNamestr16885new &lt;name&gt;str16850", sent);
        Assert.Contains("str16768Secretsstr16885" + ValueCodec.Encode("k&y") + "str16850", sent);
        Assert.Contains("str16768Themestr16855str16768Darkstr168851str16850str16657Themestr16855", sent);
        Assert.DoesNotContain("Culture", sent);
    }

    [Fact]
    public void PrintStepsReadTheReplysNodes()
    {
        var reply = new AppConfigEventArgs("<s><LogLevel value=\"1\"/><AutoSave value=\"False\"/><ServerName value=\"srv\"/></s>");
        var step = new ReadSettingsStep { Action = (sender, e) => Console.Write(CodeLookup.Instance[e.Settings.LogLevel.IntValue] + SimpleChoice.Instance[e.Settings.AutoSave.BoolValue] + e.Settings.ServerName.Value) };
        typeof(ServiceStepBase).GetField("DoneSignal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(step, new System.Threading.AutoResetEvent(false));
        Assert.Equal("str18635str18640srv", Probe.Output(() => Probe.Call(step, "OnSettingsRead", null, reply)));
    }

    [Fact]
    public void SettingsFileIsDecryptedWithItsKeyOrReadAsIs()
    {
        string encrypted = DesStringCipher.Encrypt("<s/>", "key");
        Assert.Equal("<s/>", CipherDispatch.TryDecrypt(encrypted, "key", 3));
        Assert.Equal("<s/>", CipherDispatch.TryDecrypt("<s/>", "key", 3));
        Assert.Equal(encrypted, CipherDispatch.TryDecrypt(encrypted, "other", 3));
        Assert.Equal("fifteen chars!!", CipherDispatch.TryDecrypt(PasswordStringCipher.Encrypt("fifteen chars!!", "key"), "key", 4));
    }
}
