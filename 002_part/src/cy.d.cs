using System;
using System.IO;

/// <summary>
/// Application settings. Fields typed EncodedConfigNode are stored encoded, and all the others are
/// stored as plain escaped text.
/// </summary>
internal sealed class AppConfig : PersistentConfig
{
    public ConfigNode ServerName;

    public ConfigNode ServerPort;

    public ConfigNode DatabaseName;

    public ConfigNode UserName;

    public ConfigNode Password;

    public ConfigNode Timeout;

    public ConfigNode Encoding;

    public ConfigNode LogLevel;

    public ConfigNode LogFile;

    public ConfigNode ConnectionString;

    public ConfigNode ProxyHost;

    public ConfigNode ProxyPort;

    public ConfigNode ProxyUser;

    public ConfigNode ProxyPassword;

    public ConfigNode UseSsl;

    public ConfigNode Certificate;

    public ConfigNode CacheSize;

    public ConfigNode CachePath;

    public ConfigNode RetryLimit;

    public ConfigNode RetryDelay;

    public ConfigNode WidthSetting;

    public ConfigNode Theme;

    public ConfigNode Language;

    public ConfigNode FontSize;

    public ConfigNode ShowToolbar;

    public ConfigNode ShowStatusBar;

    public ConfigNode AutoSave;

    public ConfigNode AutoSaveInterval;

    public ConfigNode Indent;

    public ConfigNode Culture;

    public ConfigNode HeightSetting;

    public ConfigNode Updates;

    public ConfigNode UpdateUrl;

    public ConfigNode Telemetry;

    public ConfigNode Sandbox;

    public ConfigNode Experimental;

    public EncodedConfigNode LegacyMode;

    public EncodedConfigNode Audit;

    public EncodedConfigNode Secrets;

    public EncodedConfigNode Tokens;

    public ConfigNode RootSetting;

    public EncodedConfigNode Tags;

    public EncodedConfigNode Labels;

    /// <summary>
    /// The constructor is private, so instances come only from Load2.
    /// </summary>
    private AppConfig() : base(1, string.Concat(ResourceLookup.LookupString(21062).ToLower(), ResourceLookup.LookupString(21071)))
    {
    }

    /// <summary>
    /// Builds a fresh config and fills it from the given XML string. Errors from Load propagate to
    /// the caller.
    /// </summary>
    public static AppConfig Load2(string xmlString)
    {
        var xConfig = new AppConfig();
        xConfig.Load(xmlString);

        return xConfig;
    }

    private static string DataDirectory
    {
        get
        {
            // Path.Combine throws ArgumentNullException when the machine-level environment
            // variable is not set.
            return Path.Combine(
                Environment.GetEnvironmentVariable(ResourceLookup.LookupString(21424), EnvironmentVariableTarget.Machine),
                ResourceLookup.LookupString(21494));
        }
    }


    public int Width
    {
        // IntValue throws if the setting is empty with no default, or is not numeric.
        get { return WidthSetting.IntValue; }
        set { WidthSetting.IntValue = value; }
    }

    public int Height
    {
        get { return HeightSetting.IntValue; }
        set { HeightSetting.IntValue = value; }
    }
}

internal sealed class AppConfigEventArgs : EventArgs
{
    public AppConfig Settings;

    public AppConfigEventArgs(string xmlString)
    {
        // Parsing happens in the constructor, so malformed XML fails when the event args are
        // created.
        Settings = AppConfig.Load2(xmlString);
    }
}
