/*
 * Carries four read options that are parsed from XML, rendered as text by Describe and compared by
 * value. Status is stored as a StatusMap code but appears by name in both the XML and the Describe
 * output, so both directions go through StatusMap.Instance.
 */
using System.Text;
using System.Xml;

internal sealed class ReadOptions
{
    public int Status;
    public bool Recursive;
    public bool Hidden;
    public bool Strict;

    public string Describe()
    {
        var xSB = new StringBuilder();
        xSB.Append(ResourceLookup.LookupString(17256));
        // Each option is appended with the same looked-up format string, filled with a looked-up
        // label and the value.
        xSB.AppendFormat(ResourceLookup.LookupString(17224), ResourceLookup.LookupString(17595), Recursive);
        xSB.AppendFormat(ResourceLookup.LookupString(17224), ResourceLookup.LookupString(17574), Hidden);
        xSB.AppendFormat(ResourceLookup.LookupString(17224), ResourceLookup.LookupString(17572), StatusMap.Instance[Status]);
        xSB.AppendFormat(ResourceLookup.LookupString(17224), ResourceLookup.LookupString(17485), Strict);
        xSB.Append(ResourceLookup.LookupString(17843));
        return xSB.ToString();
    }

    public static ReadOptions FromXml(string xmlString)
    {
        XmlElement xRootNode = SecureXmlDocument.Parse(xmlString).RootElement;
        // Every child element must be present: for a missing one the indexer returns null and
        // reading InnerText throws. The booleans accept only text that bool.Parse understands,
        // such as true or False.
        return new ReadOptions
        {
            Status = StatusMap.Instance[xRootNode[ResourceLookup.LookupString(18631)].InnerText],
            Recursive = bool.Parse(xRootNode[ResourceLookup.LookupString(18851)].InnerText),
            Hidden = bool.Parse(xRootNode[ResourceLookup.LookupString(18849)].InnerText),
            Strict = bool.Parse(xRootNode[ResourceLookup.LookupString(18855)].InnerText)
        };
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((ReadOptions)obj);
    }

    /// <summary>
    /// Compares all four fields, the same ones GetHashCode mixes, so equal objects hash alike.
    /// </summary>
    private bool Equals(ReadOptions other)
    {
        return Status == other.Status && Recursive.Equals(other.Recursive) &&
               Hidden.Equals(other.Hidden) && Strict == other.Strict;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Seeds with the FNV offset basis and folds in each field by multiplying by the FNV
            // prime and then XOR-ing; unchecked lets the multiplication wrap instead of throwing.
            int hashCode = (int)0x811c9dc5;
            hashCode = (hashCode * 0x01000193) ^ Status.GetHashCode();
            hashCode = (hashCode * 0x01000193) ^ Recursive.GetHashCode();
            hashCode = (hashCode * 0x01000193) ^ Hidden.GetHashCode();
            hashCode = (hashCode * 0x01000193) ^ Strict.GetHashCode();
            return hashCode;
        }
    }
}
