using System.Xml;

/// <summary>
/// These defaults apply only to drives created in code. FromXml overwrites every field.
/// </summary>
internal sealed class LimitOptions
{
    public bool AllowLogging = true;
    public bool AllowCaching = true;
    public bool UseCompression = true;
    public int MaxRetries = 10;
    public int BufferSize = 1024;
    public bool KeepAlive = true;
    public int MaxRedirects = 3;
    public int TimeoutSeconds = 60;

    /// <summary>
    /// MaxRedirects is written before BufferSize, which is not the order the fields are declared
    /// in. Each line uses the same looked-up template.
    /// </summary>
    public string Describe()
    {
        var xSB = new System.Text.StringBuilder();
        xSB.Append(ResourceLookup.LookupString(17950));
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(18383), AllowLogging);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(18238), AllowCaching);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(18219), UseCompression);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(18196), MaxRetries);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(18185), KeepAlive);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(19940), MaxRedirects);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(19921), BufferSize);
        xSB.AppendFormat(ResourceLookup.LookupString(18339), ResourceLookup.LookupString(19906), TimeoutSeconds);
        xSB.Append(ResourceLookup.LookupString(19919));
        return xSB.ToString();
    }

    /// <summary>
    /// All eight elements are required, and a missing one throws NullReferenceException. No range
    /// checks are done, so zero or negative counts and sizes are accepted.
    /// </summary>
    public static LimitOptions FromXml(string xmlString)
    {
        XmlElement xRootNode = SecureXmlDocument.Parse(xmlString).RootElement;
        return new LimitOptions
        {
            AllowLogging = bool.Parse(xRootNode[ResourceLookup.LookupString(20107)].InnerText),
            AllowCaching = bool.Parse(xRootNode[ResourceLookup.LookupString(20013)].InnerText),
            UseCompression = bool.Parse(xRootNode[ResourceLookup.LookupString(19971)].InnerText),
            MaxRetries = int.Parse(xRootNode[ResourceLookup.LookupString(20059)].InnerText),
            KeepAlive = bool.Parse(xRootNode[ResourceLookup.LookupString(20036)].InnerText),
            MaxRedirects = int.Parse(xRootNode[ResourceLookup.LookupString(20401)].InnerText),
            BufferSize = int.Parse(xRootNode[ResourceLookup.LookupString(20386)].InnerText),
            TimeoutSeconds = int.Parse(xRootNode[ResourceLookup.LookupString(20399)].InnerText)
        };
    }
}
