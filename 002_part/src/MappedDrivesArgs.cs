using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal sealed class MappedDrivesArgs : EventArgs
{
    public MappedDrive[] Drives;

    public MappedDrivesArgs(MappedDrive[] drives)
    {
        Drives = drives;
    }

    public static MappedDrivesArgs FromXml(string xmlString)
    {
        IEnumerable<XmlNode> xRootNodes = SecureXmlDocument.Parse(xmlString).Children;
        // Each root child is re-parsed from its OuterXml as one MappedDrive, in document order. A
        // single bad drive fails the whole list.
        return new MappedDrivesArgs(xRootNodes.Select(node => MappedDrive.FromXml(node.OuterXml)).ToArray());
    }
}
