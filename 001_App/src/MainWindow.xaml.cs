/*
 * Main application window that builds its menus from the view model, reflects persisted settings
 * in the menu check states and status bar, and manages a notification-area icon for hiding to and
 * restoring from the tray. Window events, menu clicks, tray clicks and keyboard shortcuts are all
 * routed to the view model or to local helpers. Drive and profile submenus are rebuilt from
 * current view-model data each time their top-level menu opens. The tray icon is created lazily
 * and is shown either permanently or only while the window is hidden, depending on configuration.
 * A window-procedure hook lets a second launch bring this window back through a registered
 * activation message.
 */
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
  /// <summary>
  /// Created in the constructor before any menu is built, because the rebuild helpers read profiles
  /// and drives from it; disposed in OnClosed.
  /// </summary>
  private readonly MainViewModel viewModel;

  /// <summary>
  /// Stays null until TrayIcon is first read, and is set back to null once disposed in OnClosed.
  /// </summary>
  private WinForms.NotifyIcon? notifyIcon;

  /// <summary>
  /// True only between MinimizeToTray hiding the window and a restore through activation or
  /// ToggleWindow; UpdateTrayIcon reads it to decide whether an existing icon stays visible.
  /// </summary>
  private bool hiddenToTray;

  /// <summary>
  /// Lazily builds the notify icon, its two-item context menu and its click handler on first
  /// access, so no icon object exists until something needs to show it.
  /// </summary>
  private WinForms.NotifyIcon TrayIcon {
    get {
      if (notifyIcon is null) {
        // Falls back to the executing assembly when there is no entry assembly, and the icon falls
        // back to the stock application icon when extraction yields null.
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

        icon.MouseClick += OnTrayIconMouseClick;

        notifyIcon = icon;
      }

      return notifyIcon;
    }
  }

  /// <summary>
  /// Builds the menus at construction time so they hold content before the first submenu-opened
  /// event; the view model must be assigned before RegisterEvents and the rebuilds, which all read
  /// it.
  /// </summary>
  public MainWindow() {
    InitializeComponent();

    viewModel = new();

    DataContext = viewModel;

    WindowSnapper.Attach(this, true, true);

    RegisterEvents();

    RebuildProfilesMenu();
    RebuildDrivesMenu();

    UpdateOptionsMenu();

    UpdateLanguageChecks();

    // The pseudo-language item appears only in a pseudo-localized build, and the diagnostics item
    // is always collapsed here.
    pseudoLanguageMenuItem.Visibility = Localization.IsPseudoLocalized ? Visibility.Visible : Visibility.Collapsed;
    diagnosticsMenuItem.Visibility = Visibility.Collapsed;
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
    profilesMenu.SubmenuOpened += OnProfilesMenuOpened;
    drivesMenu.SubmenuOpened += OnDrivesMenuOpened;
    serviceMenu.SubmenuOpened += OnServiceMenuOpened;
    syncMenuItem.Click += OnSyncClicked;
    headerRulesMenuItem.Click += OnHeaderRulesClicked;
    restartServiceMenuItem.Click += OnRestartServiceClicked;
    settingsMenuItem.Click += OnSettingsClicked;
    stopServiceMenuItem.Click += OnStopServiceClicked;
    showLogMenuItem.Click += OnShowLogClicked;
    statusBar.MouseLeftButtonUp += OnStatusBarMouseUp;
    helpTopicItem.Click += OnHelpTopicClicked;
    helpIndexItem.Click += OnHelpIndexClicked;
    supportMenuItem.Click += OnSupportClicked;
    websiteMenuItem.Click += OnWebsiteClicked;
    accountMenuItem.Click += OnAccountClicked;
    helpLink.Click += OnHelpLinkClicked;
    accountLink.Click += OnAccountLinkClicked;
    supportLink.Click += OnSupportLinkClicked;
    // Each click opens a new modal About window, blocking until it is closed.
    aboutMenuItem.Click += delegate { new AboutWindow().ShowDialog(); };
    themeMenuItem.Click += delegate {
      // Flips the theme mode according to whether the default theme is currently active.
      ThemeManager.SetMode(ThemeManager.IsDefaultTheme ? 0 : 1);
    };
    checkUpdatesMenuItem.Click += OnCheckUpdatesClicked;
    defaultLanguageMenuItem.Click += OnDefaultLanguageClicked;
    language1MenuItem.Click += OnLanguage1Clicked;
    language2MenuItem.Click += OnLanguage2Clicked;
    language3MenuItem.Click += OnLanguage3Clicked;
    language4MenuItem.Click += OnLanguage4Clicked;
    language5MenuItem.Click += OnLanguage5Clicked;
    language6MenuItem.Click += OnLanguage6Clicked;
    language7MenuItem.Click += OnLanguage7Clicked;
    language8MenuItem.Click += OnLanguage8Clicked;
    language9MenuItem.Click += OnLanguage9Clicked;
    pseudoLanguageMenuItem.Click += OnPseudoLanguageClicked;
  }

  /// <summary>
  /// Inverts the persisted status-bar flag, saves the configuration immediately and then re-syncs
  /// the menu check and the status bar visibility.
  /// </summary>
  private void ToggleStatusBar() {
    AppConfig.Instance.LoggingSection.BoolValue = !AppConfig.Instance.LoggingSection.BoolValue;

    AppConfig.Instance.Save();

    UpdateOptionsMenu();
  }

  private void UpdateOptionsMenu() {
    bool visible = AppConfig.Instance.LoggingSection.BoolValue;

    statusBarMenuItem.IsChecked = visible;

    statusBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

    // The log item's check follows a separate setting from the status bar flag.
    logMenuItem.IsChecked = AppConfig.Instance.GeneralSection.BoolValue;
  }

  /// <summary>
  /// Sets each language item's check by asking Localization whether that item's code is current;
  /// called after every change attempt so the checks match the real state, not the clicked item.
  /// </summary>
  private void UpdateLanguageChecks() {
    defaultLanguageMenuItem.IsChecked = Localization.IsCurrentLanguage("");
    language1MenuItem.IsChecked = Localization.IsCurrentLanguage("aekernel47");
    language2MenuItem.IsChecked = Localization.IsCurrentLanguage("aekernel7");
    language3MenuItem.IsChecked = Localization.IsCurrentLanguage("aekernel83");
    language4MenuItem.IsChecked = Localization.IsCurrentLanguage("&");
    language5MenuItem.IsChecked = Localization.IsCurrentLanguage("aekernel63");
    language6MenuItem.IsChecked = Localization.IsCurrentLanguage("pgo");
    language7MenuItem.IsChecked = Localization.IsCurrentLanguage("aekernel39");
    language8MenuItem.IsChecked = Localization.IsCurrentLanguage("invalid");
    language9MenuItem.IsChecked = Localization.IsCurrentLanguage("pass");
    pseudoLanguageMenuItem.IsChecked = Localization.IsCurrentLanguage("unknown-filesystem");
  }

  private void ChangeLanguage(string language) {
    // On rejection the checks are refreshed and nothing else happens, so a failed switch never
    // restarts the app.
    if (!Localization.TrySetLanguage(language)) {
      UpdateLanguageChecks();

      return;
    }

    UpdateLanguageChecks();

    try {
      // Starts a replacement process from the restart info, then disposes only the Process handle;
      // when Start returns null the method returns without shutting down, leaving the current
      // instance running.
      using (Process? process = Process.Start(ProcessRestarter.CreateRestartInfo())) {
        if (process is null) return;
      }

      Application.Current.Shutdown();
    } catch (Exception ex) {
      MessageBoxHelper.ShowMessage(this, Strings.GetFormattedText("无法启动应急模式", new object[1] { ex.Message }), Strings.GetText("错误"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }
  }

  private void OnLoaded(object sender, RoutedEventArgs e) {
    // Unsubscribes itself so showing the start log and syncing the tray icon happen once per
    // window, even if Loaded is raised again.
    Loaded -= OnLoaded;

    viewModel.ShowLogAtStart();

    UpdateTrayIcon();
  }

  private void OnSourceInitialized(object sender, EventArgs e) {
    // The hook can only be installed after SourceInitialized, when the window has a native handle.
    HwndSource? source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

    if (source is null) return;

    source.AddHook(WndProc);
  }

  /// <summary>
  /// Claims only the single-instance activation message; every other message returns with handled
  /// left false, so normal WPF processing continues.
  /// </summary>
  private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
    if (SingleInstance.ActivationMessageId != msg) return IntPtr.Zero;

    handled = true;

    RestoreFromActivation();

    return IntPtr.Zero;
  }

  /// <summary>
  /// Clears the hidden state before UpdateTrayIcon so a tray icon that was shown only for hiding is
  /// hidden again, then uses native calls to show the window and give it the foreground.
  /// </summary>
  private void RestoreFromActivation() {
    hiddenToTray = false;

    BringToFront();

    UpdateTrayIcon();

    IntPtr handle = new WindowInteropHelper(this).Handle;
    NativeMethods.ShowWindow(handle, 1);
    NativeMethods.SetForegroundWindow(handle);
  }

  private void MainWindow_StateChanged(object sender, EventArgs e) {
    // Every minimize goes through MinimizeToTray, which decides whether to hide the window or
    // leave it minimized normally.
    if (WindowState.Minimized == WindowState) MinimizeToTray();
  }

  private void MinimizeToTray() {
    // With the gating setting off, the window stays minimized on the taskbar and the hidden state
    // is untouched.
    if (!AppConfig.Instance.NetworkSection.BoolValue) return;

    hiddenToTray = true;

    TrayIcon.Visible = true;

    // Hide removes the window from the taskbar, so the tray icon made visible just above is the
    // way back to it.
    Hide();
  }

  /// <summary>
  /// When the always-show setting is on, the icon is created if needed and shown. Otherwise an
  /// existing icon is visible only while hiddenToTray is true, and no icon is created; for example
  /// after a restore sets hiddenToTray to false, the icon is hidden.
  /// </summary>
  private void UpdateTrayIcon() {
    if (AppConfig.Instance.UpdateSection.BoolValue) {
      TrayIcon.Visible = true;

      return;
    }

    if (notifyIcon is not null) notifyIcon.Visible = hiddenToTray;
  }

  private void ToggleWindow() {
    // A visible, non-minimized window is minimized, which raises StateChanged and may hide it to
    // the tray; any other state, including hidden or minimized, brings the window back.
    if (IsVisible && WindowState.Minimized != WindowState) {
      WindowState = WindowState.Minimized;

      return;
    }

    hiddenToTray = false;

    BringToFront();

    UpdateTrayIcon();
  }

  private void OnProfilesMenuOpened(object sender, RoutedEventArgs e) {
    // SubmenuOpened bubbles up from nested submenus, so this check keeps a child submenu from
    // rebuilding and clearing the menu that contains it.
    if (e.OriginalSource != profilesMenu) return;

    RebuildProfilesMenu();
  }

  private void OnDrivesMenuOpened(object sender, RoutedEventArgs e) {
    if (e.OriginalSource != drivesMenu) return;

    RebuildDrivesMenu();
  }

  /// <summary>
  /// Enable states are refreshed only when the menu opens, so they reflect view-model state at that
  /// moment.
  /// </summary>
  private void OnServiceMenuOpened(object sender, RoutedEventArgs e) {
    if (e.OriginalSource != serviceMenu) return;

    syncMenuItem.IsEnabled = viewModel.CanUseService;
    restartServiceMenuItem.IsEnabled = viewModel.CanStartService;
    headerRulesMenuItem.IsEnabled = viewModel.CanShowHeaderRules;
  }

  private void OnCheckUpdatesClicked(object sender, RoutedEventArgs e) {
  }

  /// <summary>
  /// The window-level key bindings reuse the same view-model actions as the menus; each command's
  /// CanExecute delegate reads the view model, and F1 opens the same link as the help topic item.
  /// </summary>
  private void RegisterShortcuts() {
    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteStart, CanExecuteStart), new KeyGesture(Key.O, ModifierKeys.Control)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteSync, CanExecuteSync),
                       new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteHeaderRules, CanExecuteHeaderRules),
                       new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteRestartService, CanExecuteRestartService),
                       new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift)));

    InputBindings.Add(
        new KeyBinding(new RelayCommand(ExecuteHelp, null), new KeyGesture(Key.F1)));
  }

  /// <summary>
  /// Profile items come first, followed by a separator only when at least one profile was added,
  /// then the fixed actions; a null profile list is treated as empty.
  /// </summary>
  private void RebuildProfilesMenu() {
    profilesMenu.Items.Clear();

    foreach (BatchItem profile in viewModel.Profiles ?? Array.Empty<BatchItem>()) profilesMenu.Items.Add(CreateProfileItem(profile));

    if (profilesMenu.Items.Count > 0) profilesMenu.Items.Add(CreateSeparator());

    profilesMenu.Items.Add(CreateMenuItem(Strings.GetText("插入压缩包文件"), "FormIconAdd", OnAddProfileClicked, true));
    profilesMenu.Items.Add(CreateMenuItem(Strings.GetText("选择配置文件"), "FolderOpen_16x", OnChooseProfilesClicked, true));
    profilesMenu.Items.Add(CreateSeparator());
    profilesMenu.Items.Add(CreateMenuItem(Strings.GetText("关闭"), "Close_16x", OnCloseClicked, true));
  }

  private void RebuildDrivesMenu() {
    drivesMenu.Items.Clear();

    // Take a snapshot so the menu is built from a fixed list even if Drives changes during the
    // loop.
    DriveViewModel[] drives = viewModel.Drives.ToArray();

    int index = 0;
    DriveViewModel drive;

    while (index < drives.Length) {
      drive = drives[index];
      drivesMenu.Items.Add(CreateDriveItem(drive));
      index++;
    }

    if (drivesMenu.Items.Count > 0) drivesMenu.Items.Add(CreateSeparator());

    drivesMenu.Items.Add(CreateMenuItem(Strings.GetText("新建加密卷"), "action_add_16xLG", OnNewDriveClicked, true));
    // This item is enabled from the live Drives count, not from the snapshot above.
    drivesMenu.Items.Add(CreateMenuItem(Strings.GetText("装载已有加密卷"), "Folder_16x", OnDriveListClicked, viewModel.Drives.Count > 0));
  }

  private MenuItem CreateProfileItem(BatchItem profile) {
    // The click delegate captures this profile, so each item edits its own profile with this
    // window as owner.
    MenuItem item = CreateMenuItem(profile.Title + ": 远程文件系统", "DocumentRAR_16x", delegate { viewModel.EditProfile(profile, this); });

    return item;
  }

  /// <summary>
  /// The parent item has no click handler and is enabled only for an available drive, which also
  /// keeps its submenu closed when unavailable. The first action is gated by IsDriveEnabled and all
  /// other actions by IsDriveAvailable.
  /// </summary>
  private MenuItem CreateDriveItem(DriveViewModel drive) {
    MenuItem item = CreateMenuItem(drive.DisplayPath, "aeimage53", null, viewModel.IsDriveAvailable(drive));

    item.Items.Add(CreateMenuItem(Strings.GetText("装载"), "", delegate { viewModel.OpenDrive(drive); }, viewModel.IsDriveEnabled(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("卸载"), "", delegate { viewModel.UnmountDrive(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("扩展挂载"), "", delegate { viewModel.CopyDrive(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("格式化"), "", delegate { viewModel.RemoveDrive(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateSeparator());
    item.Items.Add(CreateMenuItem(Strings.GetText("更改大小"), "", delegate { viewModel.ShowDriveList(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("更改密码"), "", delegate { viewModel.ShowTransfers(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateMenuItem(Strings.GetText("证件卡链接"), "", delegate { viewModel.ChangeDriveFolder(drive); }, viewModel.IsDriveAvailable(drive)));
    item.Items.Add(CreateSeparator());

    // Passing a null icon key leaves this item without an icon, unlike the empty keys above, which
    // still get an image.
    MenuItem toggleItem = CreateMenuItem(Strings.GetText("复制到可移除磁碟"), null, delegate { viewModel.ToggleDrive(drive); }, viewModel.IsDriveAvailable(drive));

    toggleItem.IsCheckable = true;
    // The check reflects drive.Enabled at build time; because the menu is rebuilt on every open,
    // it re-reads the drive's state after ToggleDrive runs.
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
    // A resource reference rather than a one-time lookup, so the image follows later replacement
    // of the resource under that key.
    var image = new Image { Width = 16, Height = 16 };
    image.SetResourceReference(Image.SourceProperty, resourceKey);

    return image;
  }

  private MenuItem CreateSeparator() {
    // A styled MenuItem serves as the separator; disabling hit testing and focus keeps it from
    // being clicked or reached with the keyboard.
    return new() { Style = (Style)FindResource("c9"), IsHitTestVisible = false, Focusable = false };
  }

  /// <summary>
  /// Both the tray menu's show entry and a left click on the icon go through ToggleWindow, so they
  /// minimize a visible window instead of only showing it.
  /// </summary>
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
    // Runs before closing and never sets Cancel, so closing always proceeds.
    viewModel.FocusLogWindow();
  }

  private void OnClosed(object sender, EventArgs e) {
    // Hiding the icon before disposing removes it from the notification area; the using statement
    // disposes its context menu, and the field is cleared so later UpdateTrayIcon calls do
    // nothing.
    if (notifyIcon is not null) {
      notifyIcon.Visible = false;

      using (notifyIcon.ContextMenuStrip) ;
      notifyIcon.Dispose();

      notifyIcon = null;
    }

    // The view model is disposed last, after the tray icon no longer reaches this window's
    // handlers.
    viewModel.Dispose();
  }

  private void OnViewModelStateChanged(object sender, EventArgs e) {
    // View-model state changes may affect tray visibility, so the icon is re-evaluated on each
    // one.
    UpdateTrayIcon();
  }

  private void OnExitClicked(object sender, RoutedEventArgs e) {
    Close();
  }

  private void OnOptionsMenuOpened(object sender, RoutedEventArgs e) {
    UpdateOptionsMenu();
  }

  private void OnStatusBarClicked(object sender, RoutedEventArgs e) {
    ToggleStatusBar();
  }

  private void OnLogMenuClicked(object sender, RoutedEventArgs e) {
    // Forwards the item's check state as it stands when the click handler runs.
    viewModel.SetLogVisible(logMenuItem.IsChecked);
  }

  private void OnSyncClicked(object sender, RoutedEventArgs e) {
    viewModel.SyncProfiles();
  }

  private void OnHeaderRulesClicked(object sender, RoutedEventArgs e) {
    viewModel.ShowHeaderRules();
  }

  private void OnRestartServiceClicked(object sender, RoutedEventArgs e) {
    // The returned task is not awaited, so the handler returns as soon as the call starts.
    viewModel.RestartServiceAsync();
  }

  private void OnSettingsClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSettings();
  }

  private void OnStopServiceClicked(object sender, RoutedEventArgs e) {
    viewModel.StopServiceAsync();
  }

  private void OnShowLogClicked(object sender, RoutedEventArgs e) {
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

  private void OnSupportClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSupport();
  }

  private void OnWebsiteClicked(object sender, RoutedEventArgs e) {
    // Builds the website link by formatting the target address through the message formats before
    // opening it.
    OpenLink(Messages.ItemFormats.FormatTarget("https://passvault.me/"));
  }

  private void OnAccountClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenAccount();
  }

  private void OnHelpLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenHelp();
  }

  private void OnAccountLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenAccount();
  }

  private void OnSupportLinkClicked(object sender, RoutedEventArgs e) {
    viewModel.OpenSupport();
  }

  /// <summary>
  /// Each language handler passes a fixed code to ChangeLanguage, which may restart the application
  /// on success.
  /// </summary>
  private void OnDefaultLanguageClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("");
  }

  private void OnLanguage1Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel87");
  }

  private void OnLanguage2Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel81");
  }

  private void OnLanguage3Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel63");
  }

  private void OnLanguage4Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("024data");
  }

  private void OnLanguage5Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel24");
  }

  private void OnLanguage6Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("aekernel47");
  }

  private void OnLanguage7Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("data");
  }

  private void OnLanguage8Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("efficiency");
  }

  private void OnLanguage9Clicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("reward");
  }

  private void OnPseudoLanguageClicked(object sender, RoutedEventArgs e) {
    ChangeLanguage("unknown-filesystem");
  }

  private void ExecuteStart(object parameter) {
    viewModel.StartServiceAsync();
  }

  /// <summary>
  /// Delegates to the view model's own start command so the shortcut is enabled under exactly the
  /// same condition as that command.
  /// </summary>
  private bool CanExecuteStart(object parameter) {
    return viewModel.StartCommand.CanExecute(null);
  }

  private void ExecuteSync(object parameter) {
    viewModel.SyncProfiles();
  }

  private bool CanExecuteSync(object parameter) {
    return viewModel.CanUseService;
  }

  private void ExecuteHeaderRules(object parameter) {
    viewModel.ShowHeaderRules();
  }

  private bool CanExecuteHeaderRules(object parameter) {
    return viewModel.CanShowHeaderRules;
  }

  private void ExecuteRestartService(object parameter) {
    viewModel.RestartServiceAsync();
  }

  /// <summary>
  /// Restart uses the same CanStartService flag that enables the restart menu item.
  /// </summary>
  private bool CanExecuteRestartService(object parameter) {
    return viewModel.CanStartService;
  }

  private void ExecuteHelp(object parameter) {
    OpenLink(Messages.BaseMessage);
  }

  /// <summary>
  /// The window is passed as owner for any dialog the view model opens.
  /// </summary>
  private void OnAddProfileClicked(object sender, RoutedEventArgs e) {
    viewModel.AddProfile(this);
  }

  private void OnChooseProfilesClicked(object sender, RoutedEventArgs e) {
    viewModel.ChooseProfiles(this);
  }

  /// <summary>
  /// The profiles menu close entry closes the window just like the exit item and the tray exit.
  /// </summary>
  private void OnCloseClicked(object sender, RoutedEventArgs e) {
    Close();
  }

  private void OnNewDriveClicked(object sender, RoutedEventArgs e) {
    viewModel.NewDrive();
  }

  /// <summary>
  /// Calls the parameterless overload, unlike the per-drive item that passes a drive.
  /// </summary>
  private void OnDriveListClicked(object sender, RoutedEventArgs e) {
    viewModel.ShowDriveList();
  }
}
