using System;
using System.IO;
using App;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsCopyKeepsEveryValue()
    {
        AppSettings settings = AppSettings.Load("<Settings><ProxyHost>True</ProxyHost><RetryDelay>c:\\x &amp; y</RetryDelay></Settings>");
        settings.Pool = 2;
        settings.Culture.LongValue = 5368709120;
        AppSettings copy = AppSettings.Load(settings.ToXml());
        Assert.Equal((true, "c:\\x & y", 2, 5368709120L), (copy.ProxyHost.BoolValue, copy.RetryDelay.StringValue, copy.Pool, copy.Culture.LongValue));
        // A setting the text leaves out is unset.
        Assert.Equal((false, 0, null), (copy.IdleTimeout.BoolValue, copy.Buffer, copy.Title.StringValue));
    }

    [Fact]
    public void ProgramSettingsAreSavedAndLoadedBack()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(folder).FullName);
        try
        {
            var saved = (AppConfig)Activator.CreateInstance(typeof(AppConfig), true);
            saved.LanguageSection.StringValue = "de";
            saved.ThemeMode = 2;
            saved.Save();
            var loaded = (AppConfig)Activator.CreateInstance(typeof(AppConfig), true);
            Assert.Equal(("de", 2, false), (loaded.LanguageSection.StringValue, loaded.ThemeMode, loaded.UpdateSection.BoolValue));
            Assert.StartsWith(folder, loaded.StorageDirectory);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Directory.Delete(folder, true);
        }
    }
}
