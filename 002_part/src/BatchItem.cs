using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

/// <summary>
/// One entry of the service's list. Every field of an entry, its kind's fields included, is
/// written as an attribute of its element beside the kind's RouteType, and read back by name.
/// Two entries are equal when they write the same element, so two parses of one entry are equal.
/// </summary>
internal abstract class BatchItem
{
    public string Name;
    public string Id;
    public string Host;
    public int Port;
    public int Version;
    public bool UseSsl;
    protected string login;
    protected string password;
    protected string token;

    public abstract int RouteType { get; }

    public virtual string Login { get => login; set => login = value; }

    public virtual string Password { get => password; set => password = value; }

    public virtual string Token { get => token; set => token = value; }

    private FieldInfo[] Fields => GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    public XmlElement ToXml(XmlDocument document)
    {
        XmlElement element = document.CreateElement("Entry");
        element.SetAttribute("Type", RouteType.ToString(CultureInfo.InvariantCulture));
        foreach (FieldInfo field in Fields.Where(field => field.GetValue(this) != null))
            element.SetAttribute(field.Name, Convert.ToString(field.GetValue(this), CultureInfo.InvariantCulture));
        return element;
    }

    public static BatchItem FromXml(XmlElement element)
    {
        BatchItem item = Create(int.Parse(element.GetAttribute("Type"), CultureInfo.InvariantCulture));
        foreach (FieldInfo field in item.Fields.Where(field => element.HasAttribute(field.Name)))
            field.SetValue(item, Convert.ChangeType(element.GetAttribute(field.Name), field.FieldType, CultureInfo.InvariantCulture));
        return item;
    }

    private static BatchItem Create(int routeType)
    {
        switch (routeType)
        {
            case 0: return new DirectRoute();
            case 1: return new UrlRoute();
            case 2: return new ProxyRoute();
            case 3: return new PatternRoute();
            case 4: return new SimpleRoute();
            case 5: return new ConfigRoute();
            case 6: return new ExtendedRoute();
            case 7: return new FlowRoute();
            case 8: return new ListRoute();
            case 33: return new StreamRoute();
            case 44: return new FilterRoute();
            default: throw new ArgumentOutOfRangeException(nameof(routeType), routeType, null);
        }
    }

    /// <summary>
    /// The kind's name, then each field as name=value; the password and token only when
    /// withSecrets is true.
    /// </summary>
    public string ToText(bool withSecrets)
    {
        return RouteTypeMap.Instance[RouteType] + ": " + string.Join(", ",
            from field in Fields
            where withSecrets || (field.Name != nameof(password) && field.Name != nameof(token))
            select field.Name + "=" + field.GetValue(this));
    }

    private string Key => ToXml(new XmlDocument()).OuterXml;

    public override bool Equals(object obj)
    {
        return obj is BatchItem other && Key == other.Key;
    }

    public override int GetHashCode()
    {
        return Key.GetHashCode();
    }
}

internal sealed class DirectRoute : BatchItem
{
    public override int RouteType => 0;
}

internal sealed class UrlRoute : BatchItem
{
    public override int RouteType => 1;
}

internal sealed class ProxyRoute : BatchItem
{
    public override int RouteType => 2;
}

internal sealed class PatternRoute : BatchItem
{
    public override int RouteType => 3;
}

internal sealed class SimpleRoute : BatchItem
{
    public override int RouteType => 4;
}

internal sealed class ConfigRoute : BatchItem
{
    public override int RouteType => 5;
}

internal sealed class FlowRoute : BatchItem
{
    public override int RouteType => 7;
}

internal sealed class ListRoute : BatchItem
{
    public override int RouteType => 8;
}

internal sealed class StreamRoute : BatchItem
{
    public override int RouteType => 33;
}

/// <summary>
/// Points at another entry, the one whose Id is TargetId.
/// </summary>
internal sealed class FilterRoute : BatchItem
{
    public string Pattern;
    public string Prefix;
    public string TargetId;

    public override int RouteType => 44;
}

/// <summary>
/// Takes its login, password and token from the section ProfileName of the credentials file at
/// SourcePath, read anew each time: "[name]" lines open a section and "key=value" lines fill it.
/// A missing file, section or key gives null.
/// </summary>
internal sealed class ExtendedRoute : BatchItem
{
    public string SourcePath;
    public string ProfileName;

    public override int RouteType => 6;

    public override string Login { get => Read("login"); }

    public override string Password { get => Read("password"); }

    public override string Token { get => Read("token"); }

    private string Read(string key)
    {
        if (!File.Exists(SourcePath))
            return null;
        string section = null;
        foreach (string line in File.ReadLines(SourcePath).Select(line => line.Trim()))
        {
            int delimiter = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
                section = line.Substring(1, line.Length - 2).Trim();
            else if (section == ProfileName && delimiter > 0 && line.Substring(0, delimiter).Trim() == key)
                return line.Substring(delimiter + 1).Trim();
        }
        return null;
    }
}

/// <summary>
/// The names of the entry kinds, typed on the command line and shown in the add command's usage.
/// An unknown name gives -1.
/// </summary>
internal sealed class RouteTypeMap : StrictLookup<int>
{
    public static RouteTypeMap Instance => _Instance.Value;

    private RouteTypeMap() : base(new Dictionary<int, string>
    {
        { 0, "direct" },
        { 1, "url" },
        { 2, "proxy" },
        { 3, "pattern" },
        { 4, "simple" },
        { 5, "config" },
        { 6, "extended" },
        { 7, "flow" },
        { 8, "list" },
        { 33, "stream" },
        { 44, "filter" }
    }, -1, null)
    {
    }

    private static readonly Lazy<RouteTypeMap> _Instance = new Lazy<RouteTypeMap>(() => new RouteTypeMap(), true);
}

/// <summary>
/// The service's entry list: one root element with a child element per entry. ToXml writes what
/// FromXml reads.
/// </summary>
internal sealed class BatchRequest : EventArgs
{
    public BatchItem[] Items;

    public BatchRequest(BatchItem[] items)
    {
        Items = items;
    }

    public string ToXml()
    {
        var document = new XmlDocument();
        XmlNode root = document.AppendChild(document.CreateElement("Entries"));
        Items.ForEach(item => root.AppendChild(item.ToXml(document)));
        return document.OuterXml;
    }

    public static BatchRequest FromXml(string xml)
    {
        return new BatchRequest(SecureXmlDocument.Parse(xml).Children.OfType<XmlElement>().Select(BatchItem.FromXml).ToArray());
    }
}
