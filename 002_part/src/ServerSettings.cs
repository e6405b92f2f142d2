/// <summary>
/// Holds four server text fields. Load reads each one from the inner text of a named child of the
/// root element, and a missing child makes it throw.
/// </summary>
internal sealed class ServerSettings
{
	public string Name = string.Empty;
	public string Address  = string.Empty;
	public string Owner  = string.Empty;
	public string Tag  = string.Empty;
	
	public static ServerSettings Load(string xml)
	{
		System.Xml.XmlElement root = SecureXmlDocument.Parse(xml).RootElement;
		return new ServerSettings { Name = root[ResourceLookup.LookupString(32516)].InnerText, Address = root[ResourceLookup.LookupString(32629)].InnerText, Owner = root[ResourceLookup.LookupString(32635)].InnerText, Tag = root[ResourceLookup.LookupString(32633)].InnerText };
	}
}
