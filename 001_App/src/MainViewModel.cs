using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// The main window's view model. It owns the link to the service and keeps what the service
    /// last sent: the profiles, the drive mappings, its settings and its transfers, asked for again
    /// each time the link opens. Replies arrive on the pipe's thread and are applied on the thread
    /// that made the view model. It opens the windows that the main window's menus name.
    /// </summary>
    internal sealed class MainViewModel : IDisposable
    {
        private readonly EventRelay relay = new EventRelay();

        private readonly SynchronizationContext context = SynchronizationContext.Current;

        private readonly TransferViewModel transfers;

        private AppSettings settings = AppSettings.Instance;

        private ShellWindow transferWindow;

        private LogWindow logWindow;

        public event EventHandler StateChanged;

        public MainViewModel()
        {
            transfers = new TransferViewModel(relay, null);
            StartCommand = new RelayCommand(parameter => StartServiceAsync(), parameter => CanStartService);
            relay.Opened += (sender, e) => OnUiThread(SyncProfiles);
            relay.ProfilesListed += (sender, e) => OnUiThread(() => Profiles = e);
            relay.DrivesListed += (sender, e) => OnUiThread(() => ShowDrives(e.Drives));
            relay.SettingsRead += (sender, e) => OnUiThread(() => settings = e);
            relay.TransfersListed += (sender, e) => OnUiThread(() => transfers.UpdateItems(e.Connections));
            // The link may have opened before Opened had this subscriber.
            if (relay.IsReady)
                OnUiThread(SyncProfiles);
        }

        public BatchItem[] Profiles { get; private set; } = new BatchItem[0];

        public ObservableCollection<DriveViewModel> Drives { get; } = new ObservableCollection<DriveViewModel>();

        public ICommand StartCommand { get; }

        public bool CanUseService => relay.IsReady;

        public bool CanShowHeaderRules => relay.IsReady;

        public bool CanStartService => !relay.IsReady;

        private static Window Owner => Application.Current.MainWindow;

        private void OnUiThread(Action action)
        {
            if (null == context)
                action();
            else
                context.Post(state => action(), null);
        }

        private void ShowDrives(MappedDrive[] drives)
        {
            Drives.Clear();
            foreach (MappedDrive drive in drives)
                Drives.Add(new DriveViewModel(drive));
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Asks the service for its profiles, drive mappings and settings.
        /// </summary>
        public void SyncProfiles()
        {
            relay.ListProfiles();
            relay.ListDrives();
            relay.ReadSettings();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SubmitProfiles(BatchItem[] profiles)
        {
            Profiles = profiles;
            relay.WriteProfiles(profiles);
        }

        public void EditProfile(BatchItem profile, Window owner)
        {
            ProfileEditorViewModel editor = new ProfileEditorViewModel(profile, Profiles, false);
            if (new LoginWindow(editor) { Owner = owner }.ShowDialog() == true)
                SubmitProfiles(Profiles.Select(item => item == profile ? editor.Profile : item).ToArray());
        }

        public void AddProfile(Window owner)
        {
            ProfileEditorViewModel editor = new ProfileEditorViewModel(null, Profiles, false);
            if (new LoginWindow(editor) { Owner = owner }.ShowDialog() == true)
                SubmitProfiles(Profiles.Concat(new[] { editor.Profile }).ToArray());
        }

        /// <summary>
        /// The profile list sends its profiles itself when it is saved; null when it is cancelled.
        /// </summary>
        private BatchItem[] EditProfiles(Window owner)
        {
            EntryListViewModel list = new EntryListViewModel(relay, Profiles, false);
            if (new ItemListWindow(list) { Owner = owner }.ShowDialog() != true)
                return null;
            return Profiles = list.Entries;
        }

        public void ChooseProfiles(Window owner)
        {
            EditProfiles(owner);
        }

        /// <summary>
        /// The mount dialog: mode 0 makes a new mapping, 1 opens the given one and 2 lists them.
        /// </summary>
        private void MountDrive(int mode, MappedDrive request)
        {
            DriveMountViewModel mount = new DriveMountViewModel(relay, mode, request, Profiles, Drives.Select(item => item.Drive).ToArray(), EditProfiles, false);
            if (new ConfirmDialog(mount) { Owner = Owner }.ShowDialog() == true)
                relay.ListDrives();
        }

        public bool IsDriveAvailable(DriveViewModel drive) => relay.IsReady;

        public bool IsDriveEnabled(DriveViewModel drive) => relay.IsReady && drive.Enabled;

        public void OpenDrive(DriveViewModel drive) => MountDrive(1, drive.Drive);

        public void CopyDrive(DriveViewModel drive) => MountDrive(0, MappedDrive.Duplicate(drive.Drive));

        public void ShowDriveList(DriveViewModel drive) => MountDrive(2, drive.Drive);

        public void NewDrive() => MountDrive(0, null);

        public void ShowDriveList() => MountDrive(2, null);

        /// <summary>
        /// Sends a drive request and takes the service's next answer of its kind: a failure that
        /// the answer tells of, or a send failure, is shown, and after the answer the list is asked
        /// for again.
        /// </summary>
        private void SendDriveRequest<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Action send, Func<T, string> failure)
        {
            EventHandler<T> answered = null;
            answered = (sender, e) =>
            {
                unsubscribe(answered);
                string message = failure(e);
                OnUiThread(() =>
                {
                    if (null != message)
                        ShowFailure(message);
                    relay.ListDrives();
                });
            };
            subscribe(answered);
            try
            {
                send();
            }
            catch (Exception ex)
            {
                unsubscribe(answered);
                ShowFailure(ex.Message);
            }
        }

        private static void ShowFailure(string message)
        {
            MessageBoxHelper.ShowMessage(Owner, message, AppInfo.ProductId, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Unmounts the drive; the service answers with Unmounted.
        /// </summary>
        private void Unmount(MappedDrive drive)
        {
            SendDriveRequest<SessionEventArgs>(handler => relay.Unmounted += handler, handler => relay.Unmounted -= handler, () => relay.Unmount(drive.Server, drive.Source),
                e => e.Data.Enabled ? null : Strings.GetFormattedText("DisconnectFailed", new object[] { drive.Source.Head, e.Data.Description }));
        }

        /// <summary>
        /// Mounts the drive; the service answers with Mounted, 0 for success and 2 for a drive
        /// letter in use.
        /// </summary>
        private void Mount(MappedDrive drive)
        {
            SendDriveRequest<ErrorEventArgs>(handler => relay.Mounted += handler, handler => relay.Mounted -= handler, () => relay.Mount(drive), e =>
                0 == e.Diagnostics.ErrorCode ? null
                : 2 == e.Diagnostics.ErrorCode ? Strings.GetFormattedText("DriveInUse", new object[] { drive.Source.Head })
                : string.Concat(Strings.GetFormattedText("ConnectFailed", new object[] { drive.Source.Head }), Strings.GetFormattedText("ErrorCreatingDrive", new object[] { e.Diagnostics.ErrorMessage })));
        }

        /// <summary>
        /// Unmounts the drive.
        /// </summary>
        public void UnmountDrive(DriveViewModel drive)
        {
            Unmount(drive.Drive);
        }

        /// <summary>
        /// Unmounts the drive and takes it off the list.
        /// </summary>
        public void RemoveDrive(DriveViewModel drive)
        {
            Unmount(drive.Drive);
            Drives.Remove(drive);
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Picks another folder of the drive's share and mounts the drive there.
        /// </summary>
        public void ChangeDriveFolder(DriveViewModel drive)
        {
            FolderBrowserWindow browser = new FolderBrowserWindow(relay, drive.Drive.Server, drive.Drive.Source) { Owner = Owner };
            if (browser.ShowDialog() != true)
                return;
            drive.Drive.Source = browser.PathFromText;
            Mount(drive.Drive);
        }

        public void ToggleDrive(DriveViewModel drive)
        {
            drive.Drive.Enabled = !drive.Drive.Enabled;
            Mount(drive.Drive);
        }

        /// <summary>
        /// The transfer window of the drive; it hides when closed and is fed from the service's
        /// transfer replies.
        /// </summary>
        public void ShowTransfers(DriveViewModel drive)
        {
            transfers.SetSelectedDrive(drive.Drive);
            if (null == transferWindow)
                transferWindow = new ShellWindow(transfers) { Owner = Owner };
            transferWindow.BringToFront();
        }

        /// <summary>
        /// The settings window edits a copy of the service's settings; the saved copy is sent to
        /// the service.
        /// </summary>
        public void OpenSettings()
        {
            SettingsViewModel options = new SettingsViewModel(settings);
            if (new SettingsWindow(options) { Owner = Owner }.ShowDialog() != true)
                return;
            settings = options.Config;
            relay.WriteSettings(settings);
        }

        public void OpenAccount()
        {
            new ActivationWindow(relay) { Owner = Owner }.ShowDialog();
        }

        /// <summary>
        /// The header rules.
        /// </summary>
        public void ShowHeaderRules()
        {
            new HeaderRulesWindow(relay) { Owner = Owner }.ShowDialog();
        }

        public Task StartServiceAsync() => RunService(ServiceManager.StartOrElevate);

        public Task StopServiceAsync() => RunService(ServiceManager.StopOrElevate);

        public Task RestartServiceAsync() => RunService(ServiceManager.RestartOrElevate);

        private async Task RunService(Action action)
        {
            try
            {
                await Task.Run(action);
            }
            catch (Exception ex)
            {
                ShowFailure(ex.Message);
            }
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// At start the log window opens if the Show Log setting says so.
        /// </summary>
        public void ShowLogAtStart()
        {
            if (AppConfig.Instance.GeneralSection.BoolValue)
                ShowLog();
        }

        public void ShowLog()
        {
            if (null == logWindow)
            {
                logWindow = new LogWindow();
                logWindow.Closed += delegate { logWindow = null; };
            }
            logWindow.BringToFront();
        }

        public void SetLogVisible(bool visible)
        {
            AppConfig.Instance.GeneralSection.BoolValue = visible;
            AppConfig.Instance.Save();
            if (visible)
                ShowLog();
            else
                logWindow?.Close();
        }

        /// <summary>
        /// A log window left open when the main window closes comes to the front.
        /// </summary>
        public void FocusLogWindow()
        {
            logWindow?.Activate();
        }

        public void OpenHelp() => OpenLink(Messages.BaseMessage);

        public void OpenSupport() => OpenLink(Messages.ItemFormats.FormatTarget(StringTable.cak(27018)));

        private static void OpenLink(string url)
        {
            Process.Start(new ProcessStartInfo(UrlHelper.Localize(url, Localization.Culture.Name)) { UseShellExecute = true });
        }

        public void Dispose()
        {
            transferWindow?.ForceClose();
            logWindow?.Close();
            relay.Dispose();
        }
    }

    /// <summary>
    /// One drive mapping in the drives menu.
    /// </summary>
    internal sealed class DriveViewModel
    {
        public readonly MappedDrive Drive;

        public DriveViewModel(MappedDrive drive)
        {
            Drive = drive;
        }

        public string DisplayPath => Drive.Label + " " + Drive.Source.FullPath;

        public bool Enabled => Drive.Enabled;
    }
}
