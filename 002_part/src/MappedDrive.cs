using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

/// <summary>
/// One mounted drive. FromXml reads a drive, ToReport writes it with values XML-escaped where
/// shown, and ToSummary writes readable lines.
/// </summary>
internal sealed class MappedDrive
{
    public string Description;
    public bool IsActive;
    public string Command;
    public bool IsHidden;

    private string _Path;

    /// <summary>
    /// Each new drive gets a random name and a fresh Guid. FromXml replaces both, and replaces Id
    /// only when its element is present.
    /// </summary>
    public string Name = GenerateName();
    public Guid Id = Guid.NewGuid();
    public DriveLocation Location = DriveLocation.Default;
    public ReadOptions Flags = new ReadOptions();
    public bool IsEnabled = true;
    public DriveType DriveKind = DriveType.Network;
    public LimitOptions Limits = new LimitOptions();

    public string Path
    {
        get
        {
            // An explicitly set path always wins, and otherwise one is derived from Location.
            if (string.IsNullOrEmpty(_Path))
            {
                if (string.IsNullOrEmpty(Location.Prefix))
                    return HashUtil.ComputeShortHash(Name);

                // Joins prefix and suffix with a looked-up string and puts that same string in
                // place of each separator in the suffix. The result is cut to 31 characters, so a
                // 20-character prefix, a 1-character joiner and a 15-character suffix give 36
                // characters, which lose the last 5.
                string xResult = Location.Prefix + (string.IsNullOrEmpty(Location.Suffix) ? "" : ResourceLookup.LookupString(20376) + Location.Suffix.Replace(PathHelper.Separator, ResourceLookup.LookupString(20376)));
                return xResult.Length <= 31 ? xResult : xResult.Substring(0, 31);
            }

            return _Path;
        }
        // Assigning null or an empty string brings the derived path back.
        set => _Path = value;
    }

    private static string GenerateName()
    {
        return TextUtils.RandomIds.Generate();
    }

    public string ToReport()
    {
        var xSB = new System.Text.StringBuilder();
        xSB.Append(ResourceLookup.LookupString(20382));
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20252), Name);
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20233), Id);
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20346), SecurityElement.Escape(Description));
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20327), SecurityElement.Escape(Location.Text));
        xSB.Append(Flags.Describe());
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20304), IsActive);
        // DriveKind is written as its integer, which matches the int parse and cast in FromXml.
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20317), (int)DriveKind);
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20302), IsHidden);
        // Description, Location, Command and Path are escaped here, and FromXml gets them back
        // unescaped through InnerText.
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20667), SecurityElement.Escape(Command));
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20644), SecurityElement.Escape(Path));
        xSB.AppendFormat(ResourceLookup.LookupString(20269), ResourceLookup.LookupString(20704), IsEnabled);
        xSB.Append(Limits.Describe());
        xSB.Append(ResourceLookup.LookupString(20717));
        return xSB.ToString();
    }

    public string ToSummary()
    {
        StringBuilder xSB = new StringBuilder();
        xSB.AppendLine(ResourceLookup.LookupString(21136) + Description);
        xSB.AppendLine(ResourceLookup.LookupString(21040) + Location.Text);
        xSB.AppendLine(ResourceLookup.LookupString(21049) + Name);
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21429), IsActive));
        // DriveTypeMap names only Removable and Network.
        xSB.AppendLine(ResourceLookup.LookupString(21413) + DriveTypeMap.Instance[DriveKind]);
        xSB.AppendLine(ResourceLookup.LookupString(21399) + Command);
        xSB.AppendLine(ResourceLookup.LookupString(21383) + Path);
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21503), IsEnabled));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21486), IsHidden));
        xSB.AppendLine(ResourceLookup.LookupString(21444));
        // Flags.Status is shown through its name in StatusMap.
        xSB.AppendLine(ResourceLookup.LookupString(21306) + StatusMap.Instance[Flags.Status]);
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21264), Flags.Recursive));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21360), Flags.Hidden));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21671), Flags.Strict));
        xSB.AppendLine(ResourceLookup.LookupString(21718));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21725), Limits.AllowLogging));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21556), Limits.AllowCaching));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21522), Limits.UseCompression));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21513), Limits.MaxRetries));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21612), Limits.BufferSize));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21936), Limits.KeepAlive));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(21929), Limits.MaxRedirects));
        xSB.AppendLine(string.Format(ResourceLookup.LookupString(22003), Limits.TimeoutSeconds));
        return xSB.ToString();
    }

    public static MappedDrive FromXml(string xmlString)
    {
        XmlElement xRootNode = SecureXmlDocument.Parse(xmlString).RootElement;
        var xResult = new MappedDrive
        {
            Name = xRootNode[ResourceLookup.LookupString(20482)].InnerText,
            Id = xRootNode[ResourceLookup.LookupString(20574)] == null ? Guid.NewGuid() : Guid.Parse(xRootNode[ResourceLookup.LookupString(20574)].InnerText),
            Description = xRootNode[ResourceLookup.LookupString(20555)].InnerText,
            Location = DriveLocation.Parse(xRootNode[ResourceLookup.LookupString(20916)].InnerText),
            Flags = ReadOptions.FromXml(xRootNode[ResourceLookup.LookupString(20897)].OuterXml),
            IsActive = bool.Parse(xRootNode[ResourceLookup.LookupString(20984)].InnerText),
            Command = xRootNode[ResourceLookup.LookupString(20965)].InnerText,
            Path = xRootNode[ResourceLookup.LookupString(20950)].InnerText,
            IsEnabled = bool.Parse(xRootNode[ResourceLookup.LookupString(20931)].InnerText),
            DriveKind = (DriveType)int.Parse(xRootNode[ResourceLookup.LookupString(20940)].InnerText),
            IsHidden = bool.Parse(xRootNode[ResourceLookup.LookupString(20793)].InnerText),
            Limits = LimitOptions.FromXml(xRootNode[ResourceLookup.LookupString(20778)].OuterXml)
        };
        return xResult;
    }
}
