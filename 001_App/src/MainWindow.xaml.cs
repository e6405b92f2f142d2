using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using tntdrive_ui_wpf;
using WinForms = System.Windows.Forms;

namespace App;

internal sealed partial class MainWindow : DialogWindowBase {
  private readonly MainViewModel viewModel;

  private WinForms.NotifyIcon? notifyIcon;

  private bool hiddenToTray;

  /// <summary>
  /// Created lazily on first use, so a session that never needs the tray never creates an icon. It
  /// is released in OnClosed.
  /// </summary>
  private WinForms.NotifyIcon TrayIcon {
    get {
      if (notifyIcon is null) {
        // Falls back to the executing assembly when there is no entry assembly, and to the generic
        // application icon when none can be extracted.
        Assembly? assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        DpiAwareContextMenu menu = new();

        menu.Items.Add(new ScaledMenuItem(Strings.GetText("主页"), showWindowIcon, OnTrayShowClicked));
        menu.Items.Add(new WinForms.ToolStripSeparator());
        menu.Items.Add(new ScaledMenuItem(Strings.GetText("退出"), exitIcon, OnTrayExitClicked));

        WinForms.NotifyIcon icon = new() {
          Icon = System.Drawing.Icon.ExtractAssociatedIcon(assembly.Location) ?? System.Drawing.SystemIcons.Application,
          Text = "TNTdrive",
          ContextMenuStrip = menu
        };

        // Only the left button toggles the window. The right button opens the context menu.
        icon.MouseClick += OnTrayIconMouseClick;

        notifyIcon = icon;
      }

      return notifyIcon;
    }
  }

  public MainWindow() {
    InitializeComponent();

    viewModel = new();

    DataContext = viewModel;

    WindowSnapper.Attach(this, true, true);

    RegisterEvents();

    RebuildRecentMenu();
    RebuildSessionsMenu();

    UpdateOptionsMenu();

    UpdateLanguageChecks();

    // The pseudo-language entry appears only while pseudo-localization is active.
    rescanMenuItem.Visibility = Localization.IsPseudoLocalized ? Visibility.Visible : Visibility.Collapsed;
    hiddenMenuItem.Visibility = Visibility.Collapsed;
  }

  private void RegisterEvents() {
    RegisterShortcuts();

    Loaded += OnLoaded;
    SourceInitialized += OnSourceInitialized;
    Closing += OnClosing;
    Closed += OnClosed;

    StateChanged += MainWindow_StateChanged;

    viewModel.StateChanged += OnViewModelStateChanged;

    exitMenuItem.Click += OnExitClicked;
    optionsMenu.SubmenuOpened += OnOptionsMenuOpened;
    statusBarMenuItem.Click += OnStatusBarClicked;
    logMenuItem.Click += OnLogMenuClicked;
    recentMenu.SubmenuOpened += OnRecentMenuOpened;
    sessionsMenu.SubmenuOpened += OnSessionsMenuOpened;
    editMenu.SubmenuOpened += OnEditMenuOpened;
    openMenuItem.Click += OnOpenClicked;
    undoMenuItem.Click += OnUndoClicked;
    redoMenuItem.Click += OnRedoClicked;
    copyMenuItem.Click += OnCopyClicked;
    pasteMenuItem.Click += OnPasteClicked;
    lockMenuItem.Click += OnLockClicked;
    statusBar.MouseLeftButtonUp += OnStatusBarMouseUp;
    helpTopicItem.Click += OnHelpTopicClicked;
    helpIndexItem.Click += OnHelpIndexClicked;
    refreshMenuItem.Click += OnRefreshClicked;
    helpAboutItem.Click += OnHelpAboutClicked;
    settingsMenuItem.Click += OnSettingsClicked;
    updatesLink.Click += OnUpdatesLinkClicked;
    settingsLink.Click += OnSettingsLinkClicked;
    refreshLink.Click += OnRefreshLinkClicked;
    aboutMenuItem.Click += delegate { new AboutWindow().ShowDialog(); };
    startupMenuItem.Click += delegate {
      // Each click switches between the two theme modes.
      ThemeManager.SetMode(ThemeManager.IsDefaultTheme ? 0 : 1);
    };
    placeholderMenuItem.Click += OnPlaceholderClicked;
    restartMenuItem.Click += OnRestartClicked;
    launchHomepageItem.Click += OnHomepageClicked;
    launchForumItem.Click += OnForumClicked;
    launchDocsItem.Click += OnDocsClicked;
    launchWikiItem.Click += OnWikiClicked;
    launchSupportItem.Click += OnSupportClicked;
    launchDonateItem.Click += OnDonateClicked;
    launchFaqItem.Click += OnFaqClicked;
    launchChangelogItem.Click += OnChangelogClicked;
    launchNewsItem.Click += OnNewsClicked;
    rescanMenuItem.Click += OnRescanClicked;
  }

  private void ToggleStatusBar() {
    // This section's value controls whether the status bar is shown. It is saved at once so the
    // choice survives a restart.
    AppConfig.Instance.LoggingSection.BoolValue = !AppConfig.Instance.LoggingSection.BoolValue;

    AppConfig.Instance.Save();

    UpdateOptionsMenu();
  }

  private void UpdateOptionsMenu() {
    bool visible = AppConfig.Instance.LoggingSection.BoolValue;

    statusBarMenuItem.IsChecked = visible;

    statusBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

    logMenuItem.IsChecked = AppConfig.Instance.GeneralSection.BoolValue;
  }

  private void UpdateLanguageChecks() {
    restartMenuItem.IsChecked = Localization.IsCurrentLanguage("");
    launchHomepageItem.IsChecked = Localization.IsCurrentLanguage("aekernel47");
    launchForumItem.IsChecked = Localization.IsCurrentLanguage("aekernel7");
    launchDocsItem.IsChecked = Localization.IsCurrentLanguage("aekernel83");
    launchWikiItem.IsChecked = Localization.IsCurrentLanguage("&");
    launchSupportItem.IsChecked = Localization.IsCurrentLanguage("aekernel63");
    launchDonateItem.IsChecked = Localization.IsCurrentLanguage("pgo");
    launchFaqItem.IsChecked = Localization.IsCurrentLanguage("aekernel39");
    launchChangelogItem.IsChecked = Localization.IsCurrentLanguage("invalid");
    launchNewsItem.IsChecked = Localization.IsCurrentLanguage("pass");
    rescanMenuItem.IsChecked = Localization.IsCurrentLanguage("unknown-filesystem");
  }

  private void ChangeLanguage(string language) {
    // On failure, still re-sync the checks so they keep matching the language actually in use.
    if (!Localization.TrySetLanguage(language)) {
      UpdateLanguageChecks();

      return;
    }

    UpdateLanguageChecks();

    try {
      // Start the new instance before shutting down. If no process comes back, this instance keeps
      // running so the user is not left with no window.
      using (Process? process = Process.Start(ProcessRestarter.CreateRestartInfo())) {
        if (process is null) return;
      }

      Application.Current.Shutdown();
    } catch (Exception ex) {
      MessageBoxHelper.ShowMessage(this, Strings.GetFormattedText("无法启动应急模式", new object[1] { ex.Message }), Strings.GetText("错误"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }
  }

  private void OnLoaded(object sender, RoutedEventArgs e) {
    // Loaded can fire again when the window is shown again. Unsubscribing keeps the log toggle and
    // tray setup to a single run.
    Loaded -= OnLoaded;

    viewModel.ToggleLog();

    UpdateTrayIcon();
  }

  private void OnSourceInitialized(object sender, EventArgs e) {
    // The native handle exists only from SourceInitialized on, so the hook for the second-instance
    // message is added here.
    HwndSource? source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

    if (source is null) return;

    source.AddHook(WndProc);
  }

  private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
    // Every other message passes through unhandled so WPF still processes it.
    if (SingleInstance.ActivationMessageId != msg) return IntPtr.Zero;

    handled = true;

    RestoreFromActivation();

    return IntPtr.Zero;
  }

  private void RestoreFromActivation() {
    // Clear the flag before UpdateTrayIcon so the icon is hidden again unless the always-show
    // setting keeps it.
    hiddenToTray = false;

    BringToFront();

    UpdateTrayIcon();

    IntPtr handle = new WindowInteropHelper(this).Handle;
    // After the WPF-level BringToFront, the window is also shown and made foreground through the
    // native handle.
    NativeMethods.ShowWindow(handle, 1);
    NativeMethods.SetForegroundWindow(handle);
  }

  private void MainWindow_StateChanged(object sender, EventArgs e) {
    if (WindowState.Minimized == WindowState) MinimizeToTray();
  }

  private void MinimizeToTray() {
    // Without this setting, minimizing leaves the window on the taskbar and creates no tray icon.
    if (!AppConfig.Instance.NetworkSection.BoolValue) return;

    hiddenToTray = true;

    // Show the icon before hiding the window so the user always has a way back.
    TrayIcon.Visible = true;

    Hide();
  }

  /// <summary>
  /// The tray icon is visible either when the setting asks for it always or when the window is
  /// hidden to the tray.
  /// </summary>
  private void UpdateTrayIcon() {
    if (AppConfig.Instance.UpdateSection.BoolValue) {
      TrayIcon.Visible = true;

      return;
    }

    // Reads the field rather than TrayIcon so that no icon is created just to stay hidden.
    if (notifyIcon is not null) notifyIcon.Visible = hiddenToTray;
  }

  private void ToggleWindow() {
    // A visible, non-minimized window gets minimized, which may send it to the tray through
    // StateChanged. Any other state restores it.
    if (IsVisible && WindowState.Minimized != WindowState) {
      WindowState = WindowState.Minimized;

      return;
    }

    hiddenToTray = false;

    BringToFront();

    UpdateTrayIcon();
  }

  private void OnRecentMenuOpened(object sender, RoutedEventArgs e) {
    // SubmenuOpened bubbles up from nested submenus, so rebuild only when this menu itself opens,
    // not one of its children.
    if (e.OriginalSource != recentMenu) return;

    RebuildRecentMenu();
  }

  private void OnSessionsMenuOpened(object sender, RoutedEventArgs e) {
    if (e.OriginalSource != sessionsMenu) return;

    RebuildSessionsMenu();
  }

  private void OnEditMenuOpened(object sender, RoutedEventArgs e) {
    if (e.OriginalSource != editMenu) return;

    openMenuItem.IsEnabled = viewModel.CanUseService;
    redoMenuItem.IsEnabled = viewModel.CanStartService;
    undoMenuItem.IsEnabled = viewModel.CanSignIn;
  }

  private void OnPlaceholderClicked(object sender, RoutedEventArgs e) {
  }

  private void RegisterShortcuts() {
    // Each shortcut uses the same enable rule as its matching menu item, so keys do nothing while
    // the item would be disabled.
    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteStart, CanExecuteStart), new KeyGesture(Key.O, ModifierKeys.Control)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteSync, CanExecuteSync),
                       new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecutePrimary, CanExecutePrimary),
                       new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteSecondary, CanExecuteSecondary),
                       new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteHelp, null), new KeyGesture(Key.F1)));
  }

  private void RebuildRecentMenu() {
    recentMenu.Items.Clear();

    // A null profile list is treated as empty.
    foreach (BatchItem profile in viewModel.Profiles ?? Array.Empty<BatchItem>()) recentMenu.Items.Add(CreateRecentItem(profile));

    // The separator is added only when profiles were listed, so the menu never starts with one.
    if (recentMenu.Items.Count > 0) recentMenu.Items.Add(CreateSeparator());

    recentMenu.Items.Add(CreateMenuItem(Strings.GetText("插入压缩包文件"), "FormIconAdd", OnAddProfileClicked, true));
    recentMenu.Items.Add(CreateMenuItem(Strings.GetText("选择配置文件"), "FolderOpen_16x", OnChooseProfilesClicked, true));
    recentMenu.Items.Add(CreateSeparator());
    recentMenu.Items.Add(CreateMenuItem(Strings.GetText("关闭"), "Close_16x", OnCloseClicked, true));
  }

  private void RebuildSessionsMenu() {
    sessionsMenu.Items.Clear();

    // Take a snapshot so the menu is built from a fixed list even if Items changes during the
    // loop.
    DriveViewModel[] drives = viewModel.Items.ToArray();

    int index = 0;
    DriveViewModel drive;

    while (index < drives.Length) {
      drive = drives[index];
      sessionsMenu.Items.Add(CreateSessionItem(drive));
      index++;
    }

    if (sessionsMenu.Items.Count > 0) sessionsMenu.Items.Add(CreateSeparator());

    sessionsMenu.Items.Add(CreateMenuItem(Strings.GetText("新建加密卷"), "action_add_16xLG", OnOpenSelectedClicked, true));
    // This entry is enabled only when at least one drive exists.
    sessionsMenu.Items.Add(CreateMenuItem(Strings.GetText("装载已有加密卷"), "Folder_16x", OnResetAllClicked, viewModel.Items.Count > 0));
  }

  private MenuItem CreateRecentItem(BatchItem profile) {
    MenuItem item = CreateMenuItem(profile.Title + ": 远程文件系统", "DocumentRAR_16x", delegate { viewModel.EditProfile(profile, this); });

    return item;
  }

  private MenuItem CreateSessionItem(DriveViewModel drive) {
    MenuItem item = CreateMenuItem(drive.DisplayPath, "aeimage53", null, viewModel.IsEntryAvailable(drive));

    item.Items.Add(CreateMenuItem(Strings.GetText("装载"), "", delegate { viewModel.OpenEntryLink(drive); }, viewModel.IsEntryEnabled(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("卸载"), "", delegate { viewModel.ApplyEntry(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("扩展挂载"), "", delegate { viewModel.ApplyEntryFromProfile(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("格式化"), "", delegate { viewModel.RemoveEntry(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateSeparator());
    item.Items.Add(CreateMenuItem(Strings.GetText("更改大小"), "", delegate { viewModel.ResetEntry(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("更改密码"), "", delegate { viewModel.TrackEntry(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("证件卡链接"), "", delegate { viewModel.ConfigureSelectedEntry(drive); }, viewModel.IsEntryAvailable(drive)));
    item.Items.Add(CreateSeparator());

    MenuItem toggleItem = CreateMenuItem(Strings.GetText("复制到可移除磁碟"), null, delegate { viewModel.ToggleEntry(drive); }, viewModel.IsEntryAvailable(drive));

    toggleItem.IsCheckable = true;
    // The check reflects drive.Enabled when the menu is built. It stays current because the menu
    // is rebuilt each time it opens.
    toggleItem.IsChecked = drive.Enabled;

    item.Items.Add(toggleItem);

    return item;
  }

  private MenuItem CreateMenuItem(string? header, string? iconKey, RoutedEventHandler? onClick, bool isEnabled = true,
                       string? gestureText = null) {
    MenuItem item = new() {
      Header = header?.Replace("_", "__"),
      Style = (Style)FindResource("c6"),
      ItemContainerStyle = (Style)FindResource("c6"),
      IsEnabled = isEnabled
    };

    if (!string.IsNullOrEmpty(gestureText)) item.InputGestureText = gestureText;

    if (onClick is not null) item.Click += onClick;

    if (iconKey is not null) item.Icon = CreateIcon(iconKey);

    return item;
  }

  private Image CreateIcon(string resourceKey) {
    var image = new Image { Width = 16, Height = 16 };
    image.SetResourceReference(Image.SourceProperty, resourceKey);

    return image;
  }

  private MenuItem CreateSeparator() {
    // The separator is a styled MenuItem that takes no clicks or focus, so keyboard navigation
    // skips it.
    return new() { Style = (Style)FindResource("c9"), IsHitTestVisible = false, Focusable = false };
  }

  private void OnTrayShowClicked(object sender, EventArgs e) {
    ToggleWindow();
  }

  private void OnTrayExitClicked(object sender, EventArgs e) {
    Close();
  }

  private void OnTrayIconMouseClick(object sender, WinForms.MouseEventArgs e) {
    if (WinForms.MouseButtons.Left == e.Button) ToggleWindow();
  }

  private void OnClosing(object sender, CancelEventArgs e) {
    viewModel.FocusLogWindow();
  }

  private void OnClosed(object sender, EventArgs e) {
    if (notifyIcon is not null) {
      // Hide the icon before disposing it so it leaves the notification area at once rather than
      // lingering until the pointer passes over it.
      notifyIcon.Visible = false;

      // Dispose the menu strip built in TrayIcon on its own, before the icon, so its items and
      // their images are released when the window closes.
      using (notifyIcon.ContextMenuStrip) ;
      notifyIcon.Dispose();

      notifyIcon = null;
    }

    // The view model is disposed last, after the tray icon it may still raise state changes for
    // has been removed.
    viewModel.Dispose();
  }

  private void OnViewModelStateChanged(object sender, EventArgs e) {
    UpdateTrayIcon();
  }

  private void OnExitClicked(object sender, RoutedEventArgs e) {
    Close();
  }

  /// <summary>
  /// The options are re-read on every open because the settings may have changed elsewhere since
  /// the last one.
  /// </summary>
  private void OnOptionsMenuOpened(object sender, RoutedEventArgs e) {
    UpdateOptionsMenu();
  }

  private void OnStatusBarClicked(object sender, RoutedEventArgs e) {
    ToggleStatusBar();
  }

  private void OnLogMenuClicked(object sender, RoutedEventArgs e) {
    viewModel.SetLogVisible(logMenuItem.IsChecked);
  }

  private void OnOpenClicked(object sender, RoutedEventArgs e) {
    viewModel.SyncProfiles();
  }

  private void OnUndoClicked(object sender, RoutedEventArgs e) {
    viewModel.RunPrimaryAction();
  }

  private void OnRedoClicked(object sender, RoutedEventArgs e) {
    viewModel.RunSecondaryAction();
  }

  private void OnCopyClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSettings();
  }

  private void OnPasteClicked(object sender, RoutedEventArgs e) {
    viewModel.StopServiceAsync();
  }

  private void OnLockClicked(object sender, RoutedEventArgs e) {
    viewModel.ShowLog();
  }

  private void OnStatusBarMouseUp(object sender, MouseButtonEventArgs e) {
    viewModel.ShowLog();
  }

  private void OnHelpTopicClicked(object sender, RoutedEventArgs e) {
    OpenLink(Messages.BaseMessage);
  }

  private void OnHelpIndexClicked(object sender, RoutedEventArgs e) {
    OpenLink(Messages.LoadFailure);
  }

  private void OnRefreshClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSupport();
  }

  private void OnHelpAboutClicked(object sender, RoutedEventArgs e) {
    OpenLink(Messages.ItemFormats.FormatTarget("https://passvault.me/"));
  }

  private void OnSettingsClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenAccount();
  }

  private void OnUpdatesLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenHelp();
  }

  private void OnSettingsLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenAccount();
  }

  private void OnRefreshLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSupport();
  }

  private void OnRestartClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("");
  }

  private void OnHomepageClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel87");
  }

  private void OnForumClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel81");
  }

  private void OnDocsClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel63");
  }

  private void OnWikiClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("024data");
  }

  private void OnSupportClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel24");
  }

  private void OnDonateClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel47");
  }

  private void OnFaqClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("data");
  }

  private void OnChangelogClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("efficiency");
  }

  private void OnNewsClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("reward");
  }

  private void OnRescanClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("unknown-filesystem");
  }

  private void ExecuteStart(object parameter) {
    viewModel.StartServiceAsync();
  }

  private bool CanExecuteStart(object parameter) {
    return viewModel.StartCommand.CanExecute(null);
  }

  private void ExecuteSync(object parameter) {
    viewModel.SyncProfiles();
  }

  private bool CanExecuteSync(object parameter) {
    return viewModel.CanUseService;
  }

  private void ExecutePrimary(object parameter) {
    viewModel.RunPrimaryAction();
  }

  private bool CanExecutePrimary(object parameter) {
    return viewModel.CanSignIn;
  }

  private void ExecuteSecondary(object parameter) {
    viewModel.RunSecondaryAction();
  }

  private bool CanExecuteSecondary(object parameter) {
    return viewModel.CanStartService;
  }

  private void ExecuteHelp(object parameter) {
    OpenLink(Messages.BaseMessage);
  }

  private void OnAddProfileClicked(object sender, RoutedEventArgs e) {
    viewModel.AddProfile(this);
  }

  private void OnChooseProfilesClicked(object sender, RoutedEventArgs e) {
    viewModel.ChooseProfiles(this);
  }

  private void OnCloseClicked(object sender, RoutedEventArgs e) {
    Close();
  }

  private void OnOpenSelectedClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSelectedItem();
  }

  private void OnResetAllClicked(object sender, RoutedEventArgs e) {
    viewModel.ResetAll();
  }
}
