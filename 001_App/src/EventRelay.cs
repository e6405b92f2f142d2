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

        public event EventHandler<ProgressEventArgs> RootFoldersListed;

        public event EventHandler<ProgressEventArgs> FoldersListed;

        public event EventHandler<ErrorEventArgs> Mounted;

        public event EventHandler<SessionEventArgs> Unmounted;

        public event EventHandler<SessionEventArgs> FolderCreated;

        public event EventHandler<HeaderRules> HeaderRulesListed;

        public event EventHandler<BatchItem[]> ProfilesListed;

        public event EventHandler<MappedDrivesArgs> DrivesListed;

        public event EventHandler<AppSettings> SettingsRead;

        public event EventHandler<ConnectionSet> TransfersListed;

        public static event EventHandler<ManifestEventArgs> UpdateNoticeReceived;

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
                else if (code == LicenseCode)
                    Joined?.Invoke(this, new EntryEventArgs(text));
                else if (code == ActivationResultCode)
                    Left?.Invoke(this, new EntryEventArgs(text));
                else if (code == OnlineActivationResultCode)
                    Renamed?.Invoke(this, new EntryEventArgs(text));
                else if (code == ExpiryCode)
                    Removed?.Invoke(this, new EntryEventArgs(text));
                else if (code == ErrorCode)
                    Logger.EnqueueAll(new[] { new PageEntry(3, text) });
                else if (code == UpdateNoticeCode)
                    UpdateNoticeReceived?.Invoke(this, new ManifestEventArgs(text));
                else if (code == RootFoldersCode)
                    RootFoldersListed?.Invoke(this, new ProgressEventArgs { Details = StatusDocument.Parse(text) });
                else if (code == FoldersCode)
                    FoldersListed?.Invoke(this, new ProgressEventArgs { Details = StatusDocument.Parse(text) });
                else if (code == MountResultCode)
                    Mounted?.Invoke(this, new ErrorEventArgs { Diagnostics = DriveRequestResult.FromXml(text) });
                else if (code == UnmountResultCode)
                    Unmounted?.Invoke(this, new SessionEventArgs { Data = ServerStatus.FromXml(text) });
                else if (code == FolderCreatedCode)
                    FolderCreated?.Invoke(this, new SessionEventArgs { Data = ServerStatus.FromXml(text) });
                else if (code == RulesCode)
                    HeaderRulesListed?.Invoke(this, HeaderRules.FromXml(text));
                else if (code == EntriesCode)
                    ProfilesListed?.Invoke(this, SecureXmlDocument.Create(text).RootChildNodes.OfType<XmlElement>().Select(node => BatchItem.FromXml(node.OuterXml)).ToArray());
                else if (code == DrivesCode)
                    DrivesListed?.Invoke(this, MappedDrivesArgs.FromXml(text));
                else if (code == SettingsCode)
                    SettingsRead?.Invoke(this, AppSettings.Load(text));
                else if (code == TransfersCode)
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
        public void Stop() => Send(LicenseRequestCode);

        /// <summary>
        /// An activation key; answered by Left.
        /// </summary>
        public void SendText(string key) => Send(ActivationKeyCode, key);

        /// <summary>
        /// Online activation; answered by Renamed.
        /// </summary>
        public void Flush() => Send(OnlineActivationCode);

        /// <summary>
        /// The licence's expiry; answered by Removed.
        /// </summary>
        public void Close() => Send(ExpiryRequestCode);

        /// <summary>
        /// The folders at the root of a share; answered by RootFoldersListed.
        /// </summary>
        public void ListRootFolders(string shareId) => Send(RootFoldersRequestCode, shareId);

        /// <summary>
        /// The folders in a folder of a share; answered by FoldersListed.
        /// </summary>
        public void ListFolders(string shareId, KeyValuePath path) => Send(FoldersRequestCode, PathRequest(shareId, path));

        /// <summary>
        /// Mounts a drive; answered by Mounted.
        /// </summary>
        public void Mount(MappedDrive drive) => Send(MountRequestCode, drive.Serialize());

        /// <summary>
        /// Unmounts the drive mounted at a path; answered by Unmounted.
        /// </summary>
        public void Unmount(string server, KeyValuePath source) => Send(UnmountRequestCode, PathRequest(server, source));

        /// <summary>
        /// Creates a folder; answered by FolderCreated.
        /// </summary>
        public void CreateFolder(string shareId, KeyValuePath path) => Send(CreateFolderRequestCode, PathRequest(shareId, path));

        public void PauseTransfers(string driveId) => Send(SearchCode, driveId);

        public void CancelTransfers(string driveId) => Send(FilterCode, driveId);

        public void RetryTransfers(string driveId) => Send(LabelCode, driveId);

        /// <summary>
        /// The header rules; answered by HeaderRulesListed.
        /// </summary>
        public void ListHeaderRules() => Send(RulesRequestCode);

        public void WriteHeaderRules(HeaderSetting[] settings) => Send(WriteRulesCode, HeaderRules.ToXml(settings));

        /// <summary>
        /// The profiles; answered by ProfilesListed.
        /// </summary>
        public void ListProfiles() => Send(ListEntriesCode);

        /// <summary>
        /// The drive mappings; answered by DrivesListed.
        /// </summary>
        public void ListDrives() => Send(ListDrivesCode);

        /// <summary>
        /// The service's settings; answered by SettingsRead.
        /// </summary>
        public void ReadSettings() => Send(ReadSettingsCode);

        public void WriteSettings(AppSettings settings) => Send(WriteSettingsCode, settings.ToXml());

        public void WriteProfiles(BatchItem[] items) => Send(WriteEntriesCode, "<Profiles>" + string.Concat(items.Select(item => item.ToXml())) + "</Profiles>");

        /// <summary>
        /// The update notice; answered by UpdateNoticeReceived.
        /// </summary>
        public static void RequestUpdateNotice() => current?.Send(UpdateNoticeRequestCode);

        public static void ReportError(string text) => current?.Send(ErrorReportCode, text);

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
