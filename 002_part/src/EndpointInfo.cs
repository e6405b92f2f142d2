/*
 * Reads a port and a host from named children of the XML root. A missing child throws
 * NullReferenceException, a non-numeric port throws FormatException, and -1 and empty apply only
 * to direct construction.
 */
using System.Xml;

internal sealed class EndpointInfo
{
    public int Port = -1;
    public string Host = string.Empty;

    public static EndpointInfo FromXml(string xmlString)
    {
        XmlElement xRootNode = SecureXmlDocument.Parse(xmlString).RootElement;
        return new EndpointInfo
        {
            Port = int.Parse(xRootNode[ResourceLookup.LookupString(17371)].InnerText),
            Host = xRootNode[ResourceLookup.LookupString(17357)].InnerText
        };
    }
}
