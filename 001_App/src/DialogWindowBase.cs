/*
 * Provides the shared dialog window behaviour and two dialogs built on it: a message box
 * replacement and a settings window. The base constructor subscribes to window, keyboard,
 * hyperlink and theme events, so every derived dialog gets saved placement, Enter and Escape
 * handling, help-link routing and theme updates without extra code. Derived classes steer this by
 * overriding the virtual flags and OnAccept, and they hook their own controls after
 * InitializeComponent. Theme updates arrive through ThemeManager.ThemeChanged until the window
 * closes, when the handler is removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// Each derived class runs this base constructor before its own InitializeComponent, so the
    /// handlers hooked here are attached before any derived markup exists.
    /// </summary>
    internal class DialogWindowBase : Window
    {
        private bool placementLoaded;

        public DialogWindowBase()
        {
            HookEvents();
        }

        private void HookEvents()
        {
            // Hyperlink.ClickEvent bubbles, so one handler on the window sees clicks from
            // hyperlinks anywhere in its content.
            AddHandler(Hyperlink.ClickEvent, new RoutedEventHandler(OnHyperlinkClick));
            Initialized += OnInitialized;
            PreviewKeyDown += OnPreviewKeyDown;
            // Applying the theme on SourceInitialized styles the window once its handle exists;
            // later changes come from the ThemeManager subscription on the next line.
            SourceInitialized += OnThemeChanged;
            ThemeManager.ThemeChanged += OnThemeChanged;
            // The ThemeManager subscription would otherwise keep calling into this window after it
            // closes, so OnClosed removes it.
            Closed += OnClosed;
        }

        protected virtual bool AutoLoad
        {
            get { return true; }
        }

        protected virtual bool CloseOnEscape
        {
            get { return false; }
        }

        protected virtual bool HandlesEnterKey
        {
            get { return false; }
        }

        protected virtual void OnAccept()
        {
        }

        /// <summary>
        /// Runs from Initialized; placementLoaded keeps a repeated call from restoring placement a
        /// second time, and AutoLoad lets a subclass opt out entirely.
        /// </summary>
        private void LoadPlacement()
        {
            if (!AutoLoad || placementLoaded)
            {
                return;
            }
            placementLoaded = true;
            WindowPlacement.Load(this, null, true, true, true);
        }

        /// <summary>
        /// Setting DialogResult throws InvalidOperationException unless the window was opened with
        /// ShowDialog, so only modal dialogs may call this.
        /// </summary>
        protected void CloseWithResult(bool result)
        {
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// On the dispatcher thread the action runs at once; from any other thread it is queued and
        /// the caller returns without waiting for it.
        /// </summary>
        protected void RunOnUiThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action.Invoke();
                return;
            }
            Dispatcher.BeginInvoke(action);
        }

        protected void FocusWhenReady(UIElement element)
        {
            // Focus is deferred through the dispatcher so it runs after the current handler
            // returns, and visibility and enabled state are checked at that later time.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (element != null && element.IsVisible && element.IsEnabled)
                {
                    element.Focus();
                    Keyboard.Focus(element);
                }
            }));
        }

        protected void OpenLink(string url)
        {
            OpenLink(url, Strings.GetText(StringTable.Get(22995)));
        }

        protected void OpenLink(string url, string errorText)
        {
            try
            {
                // The URL is localized for the current UI culture and opened through the shell, so
                // the system's default handler for the link is used.
                Process.Start(new ProcessStartInfo(UrlHelper.Localize(url, Localization.Culture.Name)) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // The failure message is the caller's errorText, a separator taken from
                // StringTable, then the exception text.
                MessageBoxHelper.ShowMessage(this, errorText + StringTable.Get(22918) + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Shows a hidden window, restores a minimized one, then activates it, in that order, so
        /// Activate acts on a visible, normal-state window.
        /// </summary>
        internal void BringToFront()
        {
            if (!IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        /// <summary>
        /// PreviewKeyDown tunnels, so this runs before the focused control gets the key; a key
        /// already marked handled is left alone.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            if (HandlesEnterKey && ComboBoxKeyHelper.ShouldCommitOnEnter(e))
            {
                // A text box bound to update on LostFocus hands on its last edit before accepting.
                (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                // Accepting here follows OnAccept, so with the SettingsWindow override Enter saves
                // and closes exactly as the Save button does.
                OnAccept();
                e.Handled = true;
                return;
            }
            if (CloseOnEscape && ComboBoxKeyHelper.ShouldCancelOnEscape(e))
            {
                e.Handled = true;
                // Escape closes without setting DialogResult, unlike CloseWithResult.
                Close();
            }
        }

        protected virtual string HelpUrl
        {
            get { return Messages.BaseMessage; }
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            Hyperlink link = e.Source as Hyperlink;
            // Only a hyperlink whose Name equals this StringTable entry opens help; other
            // hyperlinks keep their own click handling.
            if (link != null && StringTable.Get(22936) == link.Name)
            {
                OpenHelp();
                e.Handled = true;
            }
        }

        protected virtual void OpenHelp()
        {
            OpenLink(HelpUrl, Strings.GetText(StringTable.Get(22953)));
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            LoadPlacement();
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            WindowTheme.Apply(this, ThemeManager.IsDefaultTheme);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ThemeManager.ThemeChanged -= OnThemeChanged;
        }
    }

    internal sealed partial class MessageDialog : DialogWindowBase
    {
        /// <summary>
        /// Holds None until a button handler calls CloseWith; Result then falls back to
        /// cancelResult.
        /// </summary>
        private MessageBoxResult clickedResult;
        private MessageBoxResult cancelResult;
        private Button defaultButton;

        public MessageBoxResult Result
        {
            // For example, a YesNo dialog closed from the title bar has no clicked result, so
            // Result is No, the value SetCancelButton stored.
            get { return clickedResult != MessageBoxResult.None ? clickedResult : cancelResult; }
        }

        public MessageDialog(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            InitializeComponent();
            // This HookEvents is MessageDialog's own private method; the base one already ran in
            // the base constructor, so both sets of handlers are attached.
            HookEvents();
            Setup(message, title, buttons, image);
        }

        private void Setup(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            Title = title;
            MessageText.Text = message;
            SetupIcon(image);
            SetupButtons(buttons);
        }

        private void HookEvents()
        {
            Loaded += OnLoaded;
            OkButton.Click += OnOkClick;
            YesButton.Click += OnYesClick;
            NoButton.Click += OnNoClick;
            CancelButton.Click += OnCancelClick;
        }

        private void CloseWith(MessageBoxResult result)
        {
            clickedResult = result;
            Close();
        }

        private void SetupIcon(MessageBoxImage image)
        {
            // Image values other than Question and Exclamation change no icon visibility.
            switch (image)
            {
                case MessageBoxImage.Question:
                    QuestionIcon.Visibility = Visibility.Visible;
                    return;
                case MessageBoxImage.Exclamation:
                    ExclamationIcon.Visibility = Visibility.Visible;
                    return;
            }
        }

        private void SetupButtons(MessageBoxButton buttons)
        {
            // Only buttons named in the chosen case are made visible; a value outside these four
            // cases leaves defaultButton null and cancelResult None.
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    SetDefaultButton(OkButton);
                    // With a single button, OK is both default and cancel, so Enter, Escape and
                    // closing the window all give OK.
                    OkButton.IsCancel = true;
                    cancelResult = MessageBoxResult.OK;
                    return;
                case MessageBoxButton.OKCancel:
                    SetDefaultButton(OkButton);
                    SetCancelButton(CancelButton, MessageBoxResult.Cancel);
                    return;
                case MessageBoxButton.YesNo:
                    SetDefaultButton(YesButton);
                    SetCancelButton(NoButton, MessageBoxResult.No);
                    return;
                case MessageBoxButton.YesNoCancel:
                    SetDefaultButton(YesButton);
                    ShowButton(NoButton);
                    SetCancelButton(CancelButton, MessageBoxResult.Cancel);
                    return;
            }
        }

        private void SetDefaultButton(Button button)
        {
            ShowButton(button);
            defaultButton = button;
            button.IsDefault = true;
        }

        private void SetCancelButton(Button button, MessageBoxResult result)
        {
            ShowButton(button);
            cancelResult = result;
            button.IsCancel = true;
        }

        private static void ShowButton(Button button)
        {
            button.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Puts keyboard focus on the default button once the dialog has loaded; nothing is focused
        /// when SetupButtons set no default.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Button button = defaultButton;
            if (button == null)
            {
                return;
            }
            button.Focus();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.OK);
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.Yes);
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.No);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CloseWith(MessageBoxResult.Cancel);
        }
    }

    internal sealed partial class SettingsWindow : DialogWindowBase
    {
        private readonly SettingsViewModel options;

        /// <summary>
        /// Turns on the base class Enter handling, so Enter routes to OnAccept and saves.
        /// </summary>
        protected override bool HandlesEnterKey
        {
            get { return true; }
        }

        public SettingsWindow(SettingsViewModel options)
        {
            InitializeComponent();
            this.options = options;
            // LoadValues fills the password box before HookEvents attaches PasswordChanged, so the
            // initial fill does not write back into options.
            LoadValues();
            DataContext = options;
            HookEvents();
        }

        private void LoadValues()
        {
            passwordBox.Password = options.ProxyUser ?? string.Empty;
            WindowSnapper.Attach(this, true, true);
        }

        private void HookEvents()
        {
            passwordBox.PasswordChanged += OnPasswordChanged;
            SaveButton.Click += OnSaveClick;
            BrowseButton.Click += OnBrowseClick;
            SaveLink.Click += OnLogFolderClick;
            HelpLink.Click += OnHelpClick;
        }

        private void BrowseFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Strings.GetText(StringTable.Get(23480));
                // The dialog starts at the nearest existing folder for the current value, or at
                // its own default when none is found.
                dialog.SelectedPath = GetExistingFolder(options.CustomArgs);
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen path is written only when the user confirms; cancelling keeps the
                    // previous value.
                    options.CustomArgs = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Walks up from the expanded path to its nearest existing ancestor: for %TEMP%\a\b where
        /// only the temp folder exists, it returns the expanded temp path.
        /// </summary>
        private static string GetExistingFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }
            try
            {
                string folder = Environment.ExpandEnvironmentVariables(path.Trim());
                while (!string.IsNullOrWhiteSpace(folder) && !Directory.Exists(folder))
                {
                    DirectoryInfo parent = Directory.GetParent(folder);
                    // GetParent returns null at a root, so a path on a missing drive such as Q:\x
                    // ends here with an empty string.
                    if (parent == null)
                    {
                        return string.Empty;
                    }
                    folder = parent.FullName;
                }
                return folder ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void OpenLogFolder()
        {
            try
            {
                options.OpenLogFolder();
            }
            catch (Exception ex)
            {
                // The exception message is formatted into the StringTable text and shown as a
                // warning, leaving the settings window open.
                MessageBoxHelper.ShowMessage(this, Strings.GetFormattedText(StringTable.Get(23402), new object[] { ex.Message }), Strings.GetText(StringTable.Get(23354)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        protected override void OnAccept()
        {
            // Settings are saved before CloseWithResult, so a save that throws leaves the window
            // open with no DialogResult set.
            options.SaveSettings();
            CloseWithResult(true);
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            options.ProxyUser = passwordBox.Password;
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // The Save button shares OnAccept with the Enter key, so both paths save and close the
            // same way.
            OnAccept();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            BrowseFolder();
        }

        private void OnLogFolderClick(object sender, RoutedEventArgs e)
        {
            OpenLogFolder();
        }

        private void OnHelpClick(object sender, RoutedEventArgs e)
        {
            // Uses the one-argument OpenLink, so a failure shows the default link error text
            // rather than the help error text.
            OpenLink(Messages.Headings.Heading);
        }
    }
}
