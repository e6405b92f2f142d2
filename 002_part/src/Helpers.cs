using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
#pragma warning disable RECS0135


internal sealed class SecureXmlDocument : XmlDocument {
    public XmlElement RootElement {
        get { return DocumentElement; }
    }

    public IEnumerable<XmlNode> Children {
        get { return RootElement.ChildNodes.Cast<XmlNode>(); }
    }

    /// <summary>
    /// The constructor is private, so instances come only from Parse, and every document passes
    /// through the LoadXml override.
    /// </summary>
    private SecureXmlDocument() { }

    public static SecureXmlDocument Parse(string xml) {
        var doc = new SecureXmlDocument();
        doc.LoadXml(xml);
        return doc;
    }

    public override void Load(string filename) {
        // The resolver is cleared before every load, so external entities and DTD references are
        // not fetched. Each overload does this again because the public XmlResolver setter could
        // have changed it since the last load.
        XmlResolver = null;
        base.Load(filename);
    }

    public override void Load(Stream stream) {
        XmlResolver = null;
        base.Load(stream);
    }

    public override void Load(TextReader txtReader) {
        XmlResolver = null;
        base.Load(txtReader);
    }

    public override void Load(XmlReader reader) {
        XmlResolver = null;
        base.Load(reader);
    }

    public override void LoadXml(string xml) {
        XmlResolver = null;
        base.LoadXml(xml);
    }
}

internal sealed class TextUtils {
    internal static class RandomIds {
        public static string Generate() {
            // A GUID in default format starts with 8 hex digits before its first hyphen, so the id
            // holds only 32 random bits and collisions are possible.
            return Guid.NewGuid().ToString().Substring(0, 8);
        }
    }

    internal static class PrefixTrimmer {
        /// <summary>
        /// Only the first matching prefix is removed, so the order of these checks decides the
        /// result. Matching ignores case. Null or empty input is returned unchanged.
        /// </summary>
        public static string TrimKnownPrefix(string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }
            if (s.StartsWith(ResourceLookup.LookupString(18177), StringComparison.InvariantCultureIgnoreCase)) {
                return s.Substring(ResourceLookup.LookupString(18177).Length);
            }

            if (s.StartsWith(ResourceLookup.LookupString(18298), StringComparison.InvariantCultureIgnoreCase)) {
                return s.Substring(ResourceLookup.LookupString(18298).Length);
            }

            if (s.StartsWith(ResourceLookup.LookupString(18275), StringComparison.InvariantCultureIgnoreCase)) {
                return s.Substring(ResourceLookup.LookupString(18275).Length);
            }

            if (s.StartsWith(ResourceLookup.LookupString(18277), StringComparison.InvariantCultureIgnoreCase)) {
                return s.Substring(ResourceLookup.LookupString(18277).Length);
            }

            return s;
        }
    }
}

internal static class Extensions {
    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
        foreach(var value in source) {
            action(value);
        }
    }

    public static bool IsNullOrEmpty(this Array array) {
        return array == null || array.Length == 0;
    }

    public static string GetHostAuthority(this Uri uri) {
        // The port is appended only when it is not the scheme's default.
        return uri.IsDefaultPort ? uri.Host : uri.Host + ResourceLookup.LookupString(18284) + uri.Port;
    }
}

internal class BidirectionalMap<T0, T1> {
    protected readonly Dictionary<T0,T1> Items;
    protected readonly T0 DefaultKey;
    protected readonly T1 DefaultValue;

    public T0[] Keys {
        get { return Items.Keys.ToArray(); }
    }

    public T1[] Values {
        get { return Items.Values.ToArray(); }
    }

    public BidirectionalMap(Dictionary<T0,T1> items,T0 defaultKey,T1 defaultValue) {
        Items = items;
        DefaultKey = defaultKey;
        DefaultValue = defaultValue;
    }

    public T1 this[T0 key] {
        get { return GetOrDefault(key); }
    }

    public virtual T1 GetOrDefault(T0 key) {
        return !Items.ContainsKey(key) ? DefaultValue : Items[key];
    }

    public T0 this[T1 value] {
        get { return FindKey(value); }
    }

    /// <summary>
    /// This is a linear scan in dictionary enumeration order. If values repeat, which key is
    /// returned is not defined, and a null stored value throws here.
    /// </summary>
    public virtual T0 FindKey(T1 value) {
        foreach(var entry in Items) {
            if(entry.Value.Equals(value)) {
                return entry.Key;
            }
            
        }
        return DefaultKey;
    }
}

internal class StrictLookup<T0> : BidirectionalMap<T0,string> {
    
    public bool ThrowOnMissing = false;
    public bool CaseInsensitive = false;

    /// <summary>
    /// When ThrowOnMissing is off, a missing key falls through to DefaultValue.
    /// </summary>
    public override string GetOrDefault(T0 key) {
        if (!Items.ContainsKey(key)) {
            if(ThrowOnMissing) {
                throw new Exception(string.Format(
                     ResourceLookup.LookupString(18266),
                     key));
            }
        }
        return base.GetOrDefault(key);
    }

    /// <summary>
    /// Only the case-insensitive path honours ThrowOnMissing. The case-sensitive base lookup
    /// returns DefaultKey instead.
    /// </summary>
    public override T0 FindKey(string value) {
        if (CaseInsensitive) {
            foreach(var entry in Items) {
                if(entry.Value.Equals(value,StringComparison.InvariantCultureIgnoreCase)) {
                    return entry.Key;
                }
            
            }
            if (ThrowOnMissing) {
                throw new Exception(ResourceLookup.LookupString(18597) + value);
            }
            return DefaultKey;
        }
        return base.FindKey(value);
    }

    public StrictLookup(Dictionary<T0, string> items, T0 defaultKey, string defaultValue) : base(items, defaultKey, defaultValue) { }
}

internal abstract class ChoiceBase<T0> {
    protected abstract T0 TrueValue { get; }
    protected abstract T0 FalseValue { get; }

    [System.Runtime.CompilerServices.IndexerName(@"Item")]
    public T0 this[bool value] {
        get { return Select(value); }
    }
    protected abstract T0 Select(bool value);
    protected abstract bool Matches(T0 value);
}

internal abstract class StringChoice : ChoiceBase<string> {

    protected override string Select(bool value) {
        return value ? TrueValue : FalseValue;
    }
    protected override bool Matches(string value) {
        // Only TrueValue is compared, ignoring case, so any other text counts as false.
        return string.Equals(value, TrueValue, StringComparison.InvariantCultureIgnoreCase);
    }
}

internal sealed class SimpleChoice : StringChoice {
    /// <summary>
    /// Each access builds a new instance, whereas CodeLookup shares one lazily created instance.
    /// </summary>
    public static SimpleChoice Instance { get { return new SimpleChoice(); } }

    protected override string TrueValue {
        get { return ResourceLookup.LookupString(18679); }
    }

    protected override string FalseValue {
        get { return ResourceLookup.LookupString(18640); }
    }
}

internal sealed class CodeLookup : StrictLookup<int> {
    public static CodeLookup Instance { get { return instance.Value; } }
    private static readonly Lazy<CodeLookup> instance = new Lazy<CodeLookup>(() => new CodeLookup());

    /// <summary>
    /// An unknown code maps to null and an unknown name maps to -1.
    /// </summary>
    private CodeLookup() : base(new Dictionary<int, string>{
                                                                       {0, ResourceLookup.LookupString(18664)},
                                                                       {1, ResourceLookup.LookupString(18635)},
                                                                       {2, ResourceLookup.LookupString(18637)}
                                                                   },-1,null) { }
}

internal static class HexEncoder {
    public static string ToHexString(byte[] bytes) {
        // BitConverter puts a separator between byte pairs, and that separator is stripped out
        // here. Lowercasing makes the output stable, so {0xAB, 0xCD} becomes "abcd".
        return BitConverter.ToString(bytes).Replace(ResourceLookup.LookupString(18629), string.Empty).ToLowerInvariant();
    }
}

internal static class HashUtil {
    public static byte[] ComputeHash(string input) {
        if (string.IsNullOrEmpty(input)) {
            // Null and empty input both give an empty array, and that array encodes to an empty
            // hex string.
            return new byte[0];
        }
        using (var hasher = MD5.Create()) {
            // ASCII encoding turns each non-ASCII character into '?', so inputs that differ only
            // in such characters hash the same.
            return hasher.ComputeHash(Encoding.ASCII.GetBytes(input));
        }
    }

    public static string ComputeHexHash(string input) {
        return HexEncoder.ToHexString(HashUtil.ComputeHash(input));
    }

    public static string ComputeShortHash(string input) {
        // The first 8 hex characters cover the first 4 bytes of the hash; null and empty input
        // have no hash and give an empty text.
        string hex = ComputeHexHash(input);
        return hex.Length == 0 ? hex : hex.Substring(0, 8);
    }
}
