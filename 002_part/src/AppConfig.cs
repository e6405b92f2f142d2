/*
 * Holds the application's settings as one named ConfigNode per setting. A few settings are
 * EncodedConfigNode fields, whose values pass through ValueCodec when written and read. Instances
 * come only from FromXml, which builds an empty object through the private constructor and hands
 * the XML to the inherited Load. Width and Height are integer views over two of the string nodes,
 * and AppConfigEventArgs hands a freshly parsed instance to event handlers.
 */
using System;
using System.IO;

internal sealed class AppConfig : PersistentConfig
{
    /// <summary>
    /// Each node is named with nameof its field and gets no default, so renaming a field changes
    /// the element name ToXml writes, and a node that was never set reads as null.
    /// </summary>
    public ConfigNode ServerName = new ConfigNode(nameof(ServerName));

    public ConfigNode ServerPort = new ConfigNode(nameof(ServerPort));

    public ConfigNode DatabaseName = new ConfigNode(nameof(DatabaseName));

    public ConfigNode UserName = new ConfigNode(nameof(UserName));

    public ConfigNode Password = new ConfigNode(nameof(Password));

    public ConfigNode Timeout = new ConfigNode(nameof(Timeout));

    public ConfigNode Encoding = new ConfigNode(nameof(Encoding));

    public ConfigNode LogLevel = new ConfigNode(nameof(LogLevel));

    public ConfigNode LogFile = new ConfigNode(nameof(LogFile));

    public ConfigNode ConnectionString = new ConfigNode(nameof(ConnectionString));

    public ConfigNode ProxyHost = new ConfigNode(nameof(ProxyHost));

    public ConfigNode ProxyPort = new ConfigNode(nameof(ProxyPort));

    public ConfigNode ProxyUser = new ConfigNode(nameof(ProxyUser));

    public ConfigNode ProxyPassword = new ConfigNode(nameof(ProxyPassword));

    public ConfigNode UseSsl = new ConfigNode(nameof(UseSsl));

    public ConfigNode Certificate = new ConfigNode(nameof(Certificate));

    public ConfigNode CacheSize = new ConfigNode(nameof(CacheSize));

    public ConfigNode CachePath = new ConfigNode(nameof(CachePath));

    public ConfigNode RetryLimit = new ConfigNode(nameof(RetryLimit));

    public ConfigNode RetryDelay = new ConfigNode(nameof(RetryDelay));

    public ConfigNode WidthSetting = new ConfigNode(nameof(WidthSetting));

    public ConfigNode Theme = new ConfigNode(nameof(Theme));

    public ConfigNode Language = new ConfigNode(nameof(Language));

    public ConfigNode FontSize = new ConfigNode(nameof(FontSize));

    public ConfigNode ShowToolbar = new ConfigNode(nameof(ShowToolbar));

    public ConfigNode ShowStatusBar = new ConfigNode(nameof(ShowStatusBar));

    public ConfigNode AutoSave = new ConfigNode(nameof(AutoSave));

    public ConfigNode AutoSaveInterval = new ConfigNode(nameof(AutoSaveInterval));

    public ConfigNode Indent = new ConfigNode(nameof(Indent));

    public ConfigNode Culture = new ConfigNode(nameof(Culture));

    public ConfigNode HeightSetting = new ConfigNode(nameof(HeightSetting));

    public ConfigNode Updates = new ConfigNode(nameof(Updates));

    public ConfigNode UpdateUrl = new ConfigNode(nameof(UpdateUrl));

    public ConfigNode Telemetry = new ConfigNode(nameof(Telemetry));

    public ConfigNode Sandbox = new ConfigNode(nameof(Sandbox));

    public ConfigNode Experimental = new ConfigNode(nameof(Experimental));

    /// <summary>
    /// EncodedConfigNode values go through ValueCodec.Encode when serialized and ValueCodec.Decode
    /// when loaded from an attribute; null or empty values skip the codec.
    /// </summary>
    public EncodedConfigNode LegacyMode = new EncodedConfigNode(nameof(LegacyMode));

    public EncodedConfigNode Audit = new EncodedConfigNode(nameof(Audit));

    public EncodedConfigNode Secrets = new EncodedConfigNode(nameof(Secrets));

    public EncodedConfigNode Tokens = new EncodedConfigNode(nameof(Tokens));

    public ConfigNode RootSetting = new ConfigNode(nameof(RootSetting));

    public EncodedConfigNode Tags = new EncodedConfigNode(nameof(Tags));

    public EncodedConfigNode Labels = new EncodedConfigNode(nameof(Labels));

    /// <summary>
    /// Private, so FromXml is the only way to get an instance. The base receives 1 and a name made
    /// by lowercasing one looked-up string and appending a second.
    /// </summary>
    private AppConfig() : base(1, string.Concat(ResourceLookup.LookupString(21062).ToLower(), ResourceLookup.LookupString(21071)))
    {
    }

    /// <summary>
    /// Each call builds a new object, so two results never share node instances.
    /// </summary>
    public static AppConfig FromXml(string xmlString)
    {
        var xConfig = new AppConfig();
        xConfig.Load(xmlString);

        return xConfig;
    }

    private static string DataDirectory
    {
        get
        {
            // GetEnvironmentVariable returns null when the machine-level variable is not set, and
            // Path.Combine then throws ArgumentNullException.
            return Path.Combine(
                Environment.GetEnvironmentVariable(ResourceLookup.LookupString(21424), EnvironmentVariableTarget.Machine),
                ResourceLookup.LookupString(21494));
        }
    }


    /// <summary>
    /// Reads go through int.Parse on the node's string, so an unset node throws
    /// ArgumentNullException and non-numeric text throws FormatException; writes store the number
    /// as a formatted string.
    /// </summary>
    public int Width
    {
        get { return WidthSetting.IntValue; }
        set { WidthSetting.IntValue = value; }
    }

    public int Height
    {
        get { return HeightSetting.IntValue; }
        set { HeightSetting.IntValue = value; }
    }
}

/// <summary>
/// The XML is parsed in the constructor, so malformed input fails when these event args are
/// created, not when Settings is read.
/// </summary>
internal sealed class AppConfigEventArgs : EventArgs
{
    public AppConfig Settings;

    public AppConfigEventArgs(string xmlString)
    {
        Settings = AppConfig.FromXml(xmlString);
    }
}
