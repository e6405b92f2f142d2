/*
 * Represents one named setting that holds either a string value, which falls back to a default, or
 * a list of uniquely named child nodes. ToXml writes the node as markup assembled from looked-up
 * fragments and prefers the value over the children. LoadXml fills the node back from an XmlNode,
 * recursing through child elements. EncodedConfigNode overrides only the two virtual hooks, so its
 * value is encoded on write and decoded on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal class ConfigNode
{
    private EventHandler ValueChanged;
    public string Name;
    /// <summary>
    /// Null or empty means no override, so assigning an empty string cannot store an empty value:
    /// Value then reads back DefaultValue.
    /// </summary>
    private string _ValueOverride;

    public string DefaultValue;

    public string Value
    {
        // Example: with DefaultValue "10", an override of "" reads as "10" and an override of "25"
        // reads as "25".
        get => string.IsNullOrEmpty(_ValueOverride) ? DefaultValue : _ValueOverride;
        set
        {
            // The event fires on every assignment, even when the new value equals the old one.
            _ValueOverride = value;
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private readonly List<ConfigNode> subNodes = new List<ConfigNode>();

    protected ConfigNode() { }

    public ConfigNode(string name, string value = null)
    {
        Name = name;
        DefaultValue = value;
    }

    public ConfigNode(string name, bool value)
    {
        Name = name;
        DefaultValue = value.ToString();
    }

    public ConfigNode(string name, int value)
    {
        Name = name;
        DefaultValue = value.ToString();
    }

    /// <summary>
    /// Children with a null or empty name are dropped without notice. Replacing a same-named child
    /// removes it and appends the new one, so the order shifts: children a, b, c followed by
    /// SetChild(a) give b, c, a. Removing inside the foreach works only because the loop breaks at
    /// once.
    /// </summary>
    public void SetChild(ConfigNode newSubNode)
    {
        if (string.IsNullOrEmpty(newSubNode.Name)) return;

        foreach (ConfigNode xSubNode in subNodes)
        {
            if (xSubNode.Name == newSubNode.Name)
            {
                subNodes.Remove(xSubNode);
                break;
            }
        }

        subNodes.Add(newSubNode);
    }

    public string StringValue
    {
        get => Value;
        set => Value = value;
    }

    public int IntValue
    {
        // int.Parse throws on an unset node (null Value) or on non-numeric text.
        get => int.Parse(Value);
        set => Value = string.Format(ResourceLookup.LookupString(16454), value);
    }

    public long LongValue
    {
        set => Value = string.Format(ResourceLookup.LookupString(16460), value);
    }

    public bool BoolValue
    {
        get => bool.Parse(Value);
        set => Value = string.Format(ResourceLookup.LookupString(16821), value);
    }

    protected virtual string GetEscapedValue()
    {
        // SecurityElement.Escape replaces the XML special characters with entities; subclasses
        // override this to change how the value is written.
        return System.Security.SecurityElement.Escape(Value);
    }

    public string ToXml()
    {
        // A node with both a value and children writes only its value. A node with neither returns
        // null, which string.Join in the parent's output treats as empty, so that child adds
        // nothing.
        if (!string.IsNullOrEmpty(Value))
        {
            return ResourceLookup.LookupString(16768) + Name + ResourceLookup.LookupString(16885) + GetEscapedValue() + ResourceLookup.LookupString(16850);
        }
        else if (subNodes.Count > 0)
        {
            return string.Concat(
                ResourceLookup.LookupString(16768),
                Name,
                ResourceLookup.LookupString(16855),
                string.Join(null, subNodes.Select(el => el.ToXml())),
                ResourceLookup.LookupString(16657),
                Name,
                ResourceLookup.LookupString(16855));
        }
        else
            return null;
    }

    protected virtual string DecodeValue(string strValue) => strValue;

    public void LoadXml(XmlNode node)
    {
        if (node == null)
        {
            // A missing node clears the override, so Value falls back to DefaultValue.
            Value = null;
        }
        else if (node.Attributes != null && node.Attributes.Count > 0)
        {
            // Only the first attribute is read, whatever its name.
            Value = DecodeValue(node.Attributes[0].InnerText);
        }
        else
        {
            foreach (XmlNode xRootChild in node.ChildNodes)
            {
                // Children are rebuilt as plain ConfigNode objects, so their values are not
                // decoded even under an EncodedConfigNode. Existing children stay in place unless
                // a loaded child has the same name.
                ConfigNode xSubNode = new ConfigNode(xRootChild.Name);
                xSubNode.LoadXml(xRootChild);
                SetChild(xSubNode);
            }
        }
    }
}

internal sealed class EncodedConfigNode : ConfigNode
{
    protected override string GetEscapedValue()
    {
        // Null or empty values bypass the codec and are written unchanged.
        return string.IsNullOrEmpty(Value) ? Value : ValueCodec.Encode(Value);
    }

    protected override string DecodeValue(string strValue)
    {
        return string.IsNullOrEmpty(strValue) ? strValue : ValueCodec.Decode(strValue);
    }

    public EncodedConfigNode(string name, string value = null) : base(name, value) { }
}
