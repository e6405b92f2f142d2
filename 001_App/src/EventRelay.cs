using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Xml;
using Microsoft.Win32.SafeHandles;

namespace App
{
    /// <summary>
    /// The link to the service, through the pipe that the command-line tool opens too; while it is
    /// closed it is tried again every 100 ms. Each request goes out as one frame. Each reply is
    /// parsed into the event that its code stands for, and only when that event has a subscriber.
    /// The static members reach the relay made last.
    /// </summary>
    internal sealed class EventRelay : PipeProtocolBase, IDisposable
    {
        private const string PipePath = @"\\.\pipe\38904DA3-232E-47F0-B0C3-E8710F9C8FC4";

        private static EventRelay current;

        private readonly PipeClient pipe = new PipeClient();

        private readonly Timer connectTimer;

        public event EventHandler<EventArgs> Opened;

        public event EventHandler<EntryEventArgs> Joined;

        public event EventHandler<EntryEventArgs> Left;

        public event EventHandler<EntryEventArgs> Renamed;

        public event EventHandler<EntryEventArgs> Removed;

        public event EventHandler<ProgressEventArgs> Added;

        public event EventHandler<ProgressEventArgs> Updated;

        public event EventHandler<ErrorEventArgs> Cleared;

        public event EventHandler<SessionEventArgs> Loaded;

        public event EventHandler<SessionEventArgs> Saved;

        public event EventHandler<HeaderRules> Synced;

        public event EventHandler<BatchItem[]> ProfilesListed;

        public event EventHandler<MappedDrivesArgs> DrivesListed;

        public event EventHandler<AppSettings> SettingsRead;

        public event EventHandler<ConnectionSet> TransfersListed;

        public static event EventHandler<ManifestEventArgs> GlobalNotice;

        public EventRelay()
        {
            current = this;
            pipe.DataReceived += OnDataReceived;
            connectTimer = new Timer(state => Connect(), null, 0, 100);
        }

        public bool IsReady => pipe.IsConnected;

        public static bool GlobalIsReady => current != null && current.IsReady;

        private void Connect()
        {
            try
            {
                if (pipe.IsConnected)
                    return;
                pipe.Connect(PipePath);
                if (pipe.IsConnected)
                    Opened?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
                // Retried at the next tick.
            }
        }

        private void OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            try
            {
                if (!TryDecodeFrame(args, out byte code, out string text))
                    Logger.LogWarning("Invalid message received");
                else if (code == FrameByte02)
                    Joined?.Invoke(this, new EntryEventArgs(text));
                else if (code == FrameByte04)
                    Left?.Invoke(this, new EntryEventArgs(text));
                else if (code == FrameByte06)
                    Renamed?.Invoke(this, new EntryEventArgs(text));
                else if (code == FrameByte08)
                    Removed?.Invoke(this, new EntryEventArgs(text));
                else if (code == FrameByte16)
                    Logger.EnqueueAll(new[] { new PageEntry(3, text) });
                else if (code == FrameByte22)
                    GlobalNotice?.Invoke(this, new ManifestEventArgs(text));
                else if (code == FrameByte28)
                    Added?.Invoke(this, new ProgressEventArgs { Details = StatusDocument.Parse(text) });
                else if (code == FrameByte30)
                    Updated?.Invoke(this, new ProgressEventArgs { Details = StatusDocument.Parse(text) });
                else if (code == FrameByte32)
                    Cleared?.Invoke(this, new ErrorEventArgs { Diagnostics = DriveRequestResult.FromXml(text) });
                else if (code == FrameByte34)
                    Loaded?.Invoke(this, new SessionEventArgs { Data = ServerStatus.FromXml(text) });
                else if (code == FrameByte36)
                    Saved?.Invoke(this, new SessionEventArgs { Data = ServerStatus.FromXml(text) });
                else if (code == FrameByte43)
                    Synced?.Invoke(this, HeaderRules.FromXml(text));
                else if (code == FrameByte54)
                    ProfilesListed?.Invoke(this, SecureXmlDocument.Create(text).RootChildNodes.OfType<XmlElement>().Select(node => BatchItem.FromXml(node.OuterXml)).ToArray());
                else if (code == FrameByte13)
                    DrivesListed?.Invoke(this, MappedDrivesArgs.FromXml(text));
                else if (code == FrameByte25)
                    SettingsRead?.Invoke(this, AppSettings.Load(text));
                else if (code == FrameByte26)
                    TransfersListed?.Invoke(this, ConnectionSet.FromXml(text));
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to process message from service: " + ex);
            }
        }

        /// <summary>
        /// Throws when the pipe refuses the frame, as it does while the link is down.
        /// </summary>
        private void Send(byte code, string text = null)
        {
            if (!pipe.Send(Frame(code, text)))
                throw new IOException("The service's pipe refused the request.");
        }

        private static string PathRequest(string id, KeyValuePath path)
        {
            return string.Format("<Request><Id>{0}</Id><Path>{1}</Path></Request>", SecurityElement.Escape(id), SecurityElement.Escape(path.FullPath));
        }

        /// <summary>
        /// The licence; answered by Joined.
        /// </summary>
        public void Stop() => Send(FrameByte01);

        /// <summary>
        /// An activation key; answered by Left.
        /// </summary>
        public void SendText(string key) => Send(FrameByte03, key);

        /// <summary>
        /// Online activation; answered by Renamed.
        /// </summary>
        public void Flush() => Send(FrameByte05);

        /// <summary>
        /// The licence's expiry; answered by Removed.
        /// </summary>
        public void Close() => Send(FrameByte07);

        /// <summary>
        /// The folders at the root of a share; answered by Added.
        /// </summary>
        public void Open(string shareId) => Send(FrameByte27, shareId);

        /// <summary>
        /// The folders in a folder of a share; answered by Updated.
        /// </summary>
        public void Add(string shareId, KeyValuePath path) => Send(FrameByte29, PathRequest(shareId, path));

        /// <summary>
        /// Mounts a drive; answered by Cleared.
        /// </summary>
        public void Commit(MappedDrive drive) => Send(FrameByte31, drive.Serialize());

        /// <summary>
        /// Replaces the drive mounted at a path; answered by Loaded.
        /// </summary>
        public void Insert(string server, KeyValuePath source) => Send(FrameByte33, PathRequest(server, source));

        /// <summary>
        /// Creates a folder; answered by Saved.
        /// </summary>
        public void Replace(string shareId, KeyValuePath path) => Send(FrameByte35, PathRequest(shareId, path));

        public void Select(string driveId) => Send(FrameByte39, driveId);

        public void Mark(string driveId) => Send(FrameByte40, driveId);

        public void Hide(string driveId) => Send(FrameByte41, driveId);

        /// <summary>
        /// The header rules; answered by Synced.
        /// </summary>
        public void Refresh() => Send(FrameByte44);

        public void Import(HeaderSetting[] settings) => Send(FrameByte45, HeaderRules.ToXml(settings));

        /// <summary>
        /// The profiles; answered by ProfilesListed.
        /// </summary>
        public void ListProfiles() => Send(FrameByte52);

        /// <summary>
        /// The drive mappings; answered by DrivesListed.
        /// </summary>
        public void ListDrives() => Send(FrameByte12);

        /// <summary>
        /// The service's settings; answered by SettingsRead.
        /// </summary>
        public void ReadSettings() => Send(FrameByte23);

        public void WriteSettings(AppSettings settings) => Send(FrameByte24, settings.ToXml());

        public void SubmitAll(BatchItem[] items) => Send(FrameByte53, "<Profiles>" + string.Concat(items.Select(item => item.ToXml())) + "</Profiles>");

        /// <summary>
        /// The update notice; answered by GlobalNotice.
        /// </summary>
        public static void Reset() => current?.Send(FrameByte46);

        public static void ShowMessage(string text) => current?.Send(FrameByte50, text);

        public void Dispose()
        {
            connectTimer.Dispose();
            pipe.Dispose();
        }
    }

    /// <summary>
    /// Opens the pipe with the Win32 CreateFileW.
    /// </summary>
    internal static class FileHandleFactory
    {
        [Flags]
        public enum FileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [DllImport("kernel32.dll", EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFileW(string fileName, FileAccess desiredAccess, FileShare shareMode, IntPtr securityAttributes, FileMode creationDisposition, FileAttributes flagsAndAttributes, IntPtr templateFile);
    }
}
