using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal sealed class ProfileListEventArgs : EventArgs
{
    public Profile[] Profiles;

    public ProfileListEventArgs(Profile[] profiles)
    {
        Profiles = profiles;
    }

    public static ProfileListEventArgs FromXml(string xmlString)
    {
        IEnumerable<XmlNode> xRootNodes = SecureXmlDocument.Parse(xmlString).Children;
        // Each root child is re-parsed from its OuterXml as one Profile, in document order. A
        // single bad profile fails the whole list.
        return new ProfileListEventArgs(xRootNodes.Select(node => Profile.FromXml(node.OuterXml)).ToArray());
    }
}
