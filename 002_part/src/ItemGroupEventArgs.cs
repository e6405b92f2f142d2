using System;
using System.Linq;
using System.Xml;

internal sealed class ItemGroupEventArgs : EventArgs
{
    /// <summary>
    /// Element names are looked up once, when the type is first used.
    /// </summary>
    private static readonly string RootName = ResourceLookup.LookupString(17833);
    private static readonly string TitleName = ResourceLookup.LookupString(18061);
    private static readonly string ItemsName = ResourceLookup.LookupString(17818);

    /// <summary>
    /// The constructor is private, so instances come only from FromXml.
    /// </summary>
    private ItemGroupEventArgs()
    {
    }

    public string Title;
    public ModuleManifest[] Items;

    public static ItemGroupEventArgs FromXml(string xmlString)
    {
        XmlElement xRootNode = SecureXmlDocument.Parse(xmlString).RootElement;
        return new ItemGroupEventArgs
        {
            Title = xRootNode[TitleName].InnerText,
            Items = Enumerable.Cast<XmlNode>(xRootNode[ItemsName].ChildNodes)
                .Select(node => ModuleManifest.FromXml(node.OuterXml)).ToArray()
        };
    }
}
