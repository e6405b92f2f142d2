using System;
using System.Xml;

/// <summary>
/// The settings are parsed in the constructor, so a malformed document throws when the event args
/// are created, before any handler runs.
/// </summary>
internal sealed class StatusEventArgs : EventArgs
{
    public ServerSettings Settings;

    public StatusEventArgs(string xml)
    {
        Settings = ServerSettings.Load(xml);
    }
}

internal sealed class ProgressEventArgs : EventArgs
{
    public string Text;

    public ProgressEventArgs(string text)
    {
        Text = text;
    }
}

internal sealed class NotificationEventArgs : EventArgs
{
    public string Message;

    public NotificationEventArgs(string message)
    {
        Message = message;
    }
}

/// <summary>
/// Handlers receive the raw payload text unparsed and must parse it themselves.
/// </summary>
internal delegate void PayloadEventHandler(object sender, PayloadEventArgs e);

internal sealed class PayloadEventArgs : EventArgs
{
    public string Payload;

    public PayloadEventArgs(string payload)
    {
        Payload = payload;
    }
}

/// <summary>
/// The document the service sends with its licence, activation and expiry answers and with
/// FileChangedCode.
/// </summary>
internal sealed class SourceInfo
{
    public XmlElement Root;

    public static SourceInfo Parse(string xml)
    {
        return new SourceInfo { Root = SecureXmlDocument.Parse(xml).RootElement };
    }
}
