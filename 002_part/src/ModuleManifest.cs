using System.Net.NetworkInformation;
using System.Xml;
using System.Security.Cryptography;
using System.ComponentModel;

sealed class ModuleManifest
{
    public string Title;
    public string Description;
    public string Publisher;
    public string Notes = string.Empty;
    public long Size;
    public long Downloads;
    public long Timestamp;
    public string Category = string.Empty;
    public string Source = string.Empty;
    public SettingsEntry Options = new SettingsEntry() { RetryCount = 1 };
    /// <summary>
    /// Private, so instances come only from FromXml.
    /// </summary>
    private ModuleManifest() { }
    public static ModuleManifest FromXml(string xml)
    {
        // Every element is required: a missing one makes the indexer return null and InnerText
        // throw. The three counts use long.Parse, which throws on non-numeric or out-of-range text
        // and follows the current culture.
        XmlElement root = SecureXmlDocument.Parse(xml).RootElement; return new ModuleManifest()
        {
            Title = root[ResourceLookup.LookupString(17477)].InnerText,
            Description = root[ResourceLookup.LookupString(17483)].InnerText,
            Publisher = root[ResourceLookup.LookupString(17481)].InnerText,
            Notes = root[ResourceLookup.LookupString(17487)].InnerText,
            Size = long.Parse(root[ResourceLookup.LookupString(17827)].InnerText),
            Downloads = long.Parse(root[ResourceLookup.LookupString(17825)].InnerText),
            Timestamp = long.Parse(root[ResourceLookup.LookupString(17831)].InnerText),
            Category = root[ResourceLookup.LookupString(17829)].InnerText,
            Source = root[ResourceLookup.LookupString(17835)].InnerText,
            Options = SettingsEntry.ParseSettings(root[SettingsEntry.RootElementName].OuterXml)
        };
    }
}
