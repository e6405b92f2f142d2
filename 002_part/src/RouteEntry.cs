/*
 * Describes a routing rule made of a name pattern, a key pattern, a string pair and an enabled
 * flag, and builds arrays of these rules from XML for RouteEventArgs. Setting Name or Key
 * substitutes a looked-up default for null or empty text and rebuilds the matching PatternMatcher
 * from the lowercased text. Equality and hashing use the stored text, not the matchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

internal sealed class RouteEntry
{
    private PatternMatcher _NameRule;
    private PatternMatcher _KeyRule;
    public bool Enabled = true;
    /// <summary>
    /// Initializers write the backing fields directly, so _NameRule and _KeyRule stay null until
    /// the Name or Key setter runs.
    /// </summary>
    private string _Name = ResourceLookup.LookupString(17277);
    private string _Key = ResourceLookup.LookupString(17277);
    public KeyValuePair<string, string> Pair = new KeyValuePair<string, string>(string.Empty, string.Empty);

    public string Name
    {
        get => _Name;

        set
        {
            _Name = string.IsNullOrEmpty(value) ? ResourceLookup.LookupString(17209) : value;
            // The matcher is built from lowercased text, while _Name keeps the original case,
            // which Equals compares.
            _NameRule = new PatternMatcher(_Name.ToLower());
        }
    }

    public string Key
    {
        get => _Key;

        set
        {
            _Key = string.IsNullOrEmpty(value) ? ResourceLookup.LookupString(17193) : value;
            _KeyRule = new PatternMatcher(_Key.ToLower());
        }
    }

    public static RouteEntry FromXml(XmlNode xmlNode)
    {
        // Object initializers run in order, so Name and Key go through their setters. The name,
        // key and both pair elements are required, and a missing one throws
        // NullReferenceException. An absent enabled element means true, while a present one must
        // parse with bool.Parse.
        return new RouteEntry
        {
            Name = xmlNode[ResourceLookup.LookupString(17199)].InnerText,
            Key = xmlNode[ResourceLookup.LookupString(17178)].InnerText,
            Pair = new KeyValuePair<string, string>(xmlNode[ResourceLookup.LookupString(17154)].InnerText, xmlNode[ResourceLookup.LookupString(17161)].InnerText),
            Enabled = xmlNode[ResourceLookup.LookupString(17269)] == null || bool.Parse(xmlNode[ResourceLookup.LookupString(17269)].InnerText)
        };
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((RouteEntry)obj);
    }

    private bool Equals(RouteEntry other)
    {
        // string.Equals here is ordinal and case-sensitive, so two names that differ only by case
        // are unequal even though their matchers would match the same way.
        return Enabled == other.Enabled &&
               string.Equals(Name, other.Name) &&
               string.Equals(Key, other.Key) &&
               string.Equals(Pair.Key, other.Pair.Key) &&
               string.Equals(Pair.Value, other.Pair.Value);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            int hashCode = (int)0x811c9dc5;
            hashCode = (hashCode * 0x01000193) ^ Enabled.GetHashCode();
            hashCode = (hashCode * 0x01000193) ^ (Name != null ? Name.GetHashCode() : 0);
            hashCode = (hashCode * 0x01000193) ^ (Key != null ? Key.GetHashCode() : 0);
            hashCode = (hashCode * 0x01000193) ^ (Pair.Key != null ? Pair.Key.GetHashCode() : 0);
            hashCode = (hashCode * 0x01000193) ^ (Pair.Value != null ? Pair.Value.GetHashCode() : 0);
            return hashCode;
        }
    }
}

internal sealed class RouteEventArgs : EventArgs
{
    public RouteEntry[] Rules;

    public RouteEventArgs(RouteEntry[] rules)
    {
        Rules = rules;
    }

    public static RouteEventArgs Load(string xmlString)
    {
        IEnumerable<XmlNode> xRootNodes = SecureXmlDocument.Parse(xmlString).Children;
        // Each child of the parsed document becomes one entry, in document order; a malformed
        // child stops the whole load with an exception.
        return new RouteEventArgs(xRootNodes.Select(RouteEntry.FromXml).ToArray());
    }
}
