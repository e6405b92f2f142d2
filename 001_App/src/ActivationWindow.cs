/*
 * Runs a WPF dialog that loads an entry from an EventRelay and shows either its active state with
 * an expiry line or a form for typing an activation key. Each relay request follows the same
 * pattern. The window subscribes a handler, calls a relay method, and the handler removes itself
 * on its first call and hands the work to RunOnUiThread before touching controls. When an
 * activation succeeds, the window starts a three-second countdown and then closes with a true
 * result. A short-lived status message hides the detail panels, saves their visibility and
 * restores it after three seconds.
 */
namespace App {

    internal sealed partial class ActivationWindow : DialogWindowBase {
        
        private static readonly global::System.TimeSpan CountdownInterval = global::System.TimeSpan.FromSeconds(1);

        private static readonly global::System.TimeSpan MessageInterval = global::System.TimeSpan.FromSeconds(3);

        private readonly EventRelay relay;

        /// <summary>
        /// Holds the current entry. It is never null, because the constructor, ApplyLicenseChange
        /// and ApplyEntry only ever assign a non-null descriptor.
        /// </summary>
        private EntryDescriptor entry;

        /// <summary>
        /// Becomes true once the relay has delivered an entry. It stops RefreshIfNotLoaded from
        /// asking again and gates OpenEncodeDialog.
        /// </summary>
        private bool entryLoaded;

        /// <summary>
        /// Holds the seconds left before the window closes after activation. OnCountdownTick counts
        /// it down from 3.
        /// </summary>
        private int countdown;

        /// <summary>
        /// Is null whenever no close countdown is running; StopCountdown relies on this.
        /// </summary>
        private global::System.Windows.Threading.DispatcherTimer countdownTimer;

        /// <summary>
        /// Is null whenever no temporary message is showing. While a message is showing, the saved
        /// visibilities below hold the layout to put back.
        /// </summary>
        private global::System.Windows.Threading.DispatcherTimer messageTimer;

        /// <summary>
        /// Holds the designed image of primaryIcon. HideSubmit later copies it onto secondaryIcon.
        /// </summary>
        private global::System.Windows.Media.ImageSource primaryIconSource;

        /// <summary>
        /// Holds the designed image of secondaryIcon. ShowLicenseState puts it back when the
        /// activation form is shown again.
        /// </summary>
        private global::System.Windows.Media.ImageSource secondaryIconSource;

        /// <summary>
        /// The four saved visibilities are written by SaveDetailsVisibility and read back by
        /// RestoreDetailsVisibility around a temporary message.
        /// </summary>
        private global::System.Windows.Visibility savedDetailsVisibility;

        private global::System.Windows.Visibility savedStatusHintVisibility;

        private global::System.Windows.Visibility savedExpiryVisibility;

        private global::System.Windows.Visibility savedExpiryWarningVisibility;


        /// <summary>
        /// The entry is set before InitializeComponent so it is never null. InitializeTexts must
        /// run after InitializeComponent because it reads named controls. Handlers are wired last.
        /// </summary>
        public ActivationWindow(EventRelay relay) {
            entry = new EntryDescriptor();
            InitializeComponent();
            this.relay = relay;
            InitializeTexts();
            SubscribeEvents();
        }

        private void InitializeTexts() {
            // Both the title and the subtitle are built from format strings that take the same
            // argument.
            Title = titleText.Text = global::tntdrive_ui_wpf.Strings.GetFormattedText(global::StringTable.cak(23222), new object[] { global::StringTable.cak(23139) });
            subtitleText.Text = global::tntdrive_ui_wpf.Strings.GetFormattedText(global::StringTable.cak(23151), new object[] { global::StringTable.cak(23139) });
            // The original icon sources are cached before any state change can swap
            // secondaryIcon's image.
            primaryIconSource = primaryIcon.Source;
            secondaryIconSource = secondaryIcon.Source;
            // Submit and extend start disabled until a valid key is typed or the expiry is known.
            submitButton.IsEnabled = false;
            extendLink.IsEnabled = false;
            expiryWarningText.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        private void SubscribeEvents() {
            this.Loaded += new global::System.Windows.RoutedEventHandler(OnLoaded);
            Closed += new global::System.EventHandler(OnClosed);
            relay.Opened += new global::System.EventHandler<global::System.EventArgs>(OnRelayOpened);
            activationKeyBox.TextChanged += new global::System.Windows.Controls.TextChangedEventHandler(OnActivationKeyChanged);
            copyButton.Click += new global::System.Windows.RoutedEventHandler(OnCopyClick);
            licenseIcon.MouseLeftButtonDown += new global::System.Windows.Input.MouseButtonEventHandler(OnLicenseIconMouseDown);
            supportLink.Click += new global::System.Windows.RoutedEventHandler(OnSupportClick);
            requestLink.Click += new global::System.Windows.RoutedEventHandler(OnRequestClick);
            purchaseLink.Click += new global::System.Windows.RoutedEventHandler(OnPurchaseClick);
            extendLink.Click += new global::System.Windows.RoutedEventHandler(OnExtendClick);
            submitButton.Click += new global::System.Windows.RoutedEventHandler(OnSubmitClick);
        }

        /// <summary>
        /// Detaches the relay handlers so the relay does not call into a closed window. Removing a
        /// delegate that was never added is a no-op, so detaching all of them is harmless.
        /// </summary>
        private void UnsubscribeEvents() {
            relay.Opened -= new global::System.EventHandler<global::System.EventArgs>(OnRelayOpened);
            relay.Joined -= new global::System.EventHandler<EntryEventArgs>(OnLicenseReceived);
            relay.Left -= new global::System.EventHandler<EntryEventArgs>(OnManualActivation);
            relay.Renamed -= new global::System.EventHandler<EntryEventArgs>(OnActivationCompleted);
            relay.Removed -= new global::System.EventHandler<EntryEventArgs>(OnExpiryReceived);
        }

        protected override bool CloseOnEscape {
            get {
                return true;
            }
        }

        protected override bool HandlesEnterKey {
            get {
                return true;
            }
        }

        private void OnRelayOpened(object sender, global::System.EventArgs e) {
            // Fires when the relay opens and retries the load that RequestLicense deferred while
            // the relay was not ready.
            RunOnUiThread(new global::System.Action(RefreshIfNotLoaded));
        }

        private void RequestLicense() {
            // If the relay is not ready, the window stays busy with a waiting message.
            // OnRelayOpened calls this method again later.
            if (!relay.IsReady) {
                ShowStatus(global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(23073)));
                SetBusy(true);
                return;
            }
            // Removing the handler and then adding it keeps exactly one subscription, even if this
            // method runs more than once.
            relay.Joined -= new global::System.EventHandler<EntryEventArgs>(OnLicenseReceived);
            relay.Joined += new global::System.EventHandler<EntryEventArgs>(OnLicenseReceived);
            ShowStatus(global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(23095)));
            SetBusy(true);
            // The result of this call comes back through relay.Joined into OnLicenseReceived.
            relay.Stop();
        }

        private void OnLicenseReceived(object sender, EntryEventArgs e) {
            relay.Joined -= new global::System.EventHandler<EntryEventArgs>(OnLicenseReceived);
            RunOnUiThread(() => ApplyLicenseChange(e));
        }

        private void ApplyLicenseChange(EntryEventArgs args) {
            // A null entry is replaced with an empty descriptor, so later code can read Name,
            // IsActive and Path without checks.
            entry = args.Entry ?? new EntryDescriptor();
            entryLoaded = true;
            serialKeyBox.Text = entry.Name;
            ShowLicenseState();
            SetBusy(false);
            if (!entry.IsActive) {
                // Focus goes to the key box only when an activation key is still needed.
                FocusWhenReady(activationKeyBox);
            }
        }

        private void ShowLicenseState() {
            // Cancels any countdown or temporary message without restoring the old layout, because
            // this method sets the layout itself.
            StopCountdown();
            StopMessageTimer(false);
            ShowStatus(string.Empty);
            if (entry.IsActive) {
                activationGrid.Visibility = global::System.Windows.Visibility.Collapsed;
                statusHintText.Visibility = global::System.Windows.Visibility.Collapsed;
                detailsPanel.Visibility = global::System.Windows.Visibility.Visible;
                expiryText.Visibility = global::System.Windows.Visibility.Visible;
                HideSubmit();
                // The active layout is shorter: 270 pixels here against 305 pixels for the
                // activation form.
                SetWindowHeight(270d);
                relay.Removed -= new global::System.EventHandler<EntryEventArgs>(OnExpiryReceived);
                relay.Removed += new global::System.EventHandler<EntryEventArgs>(OnExpiryReceived);
                // For an active entry, the expiry is fetched by calling relay.Close. The answer
                // arrives through relay.Removed into OnExpiryReceived.
                relay.Close();
                return;
            }
            activationGrid.Visibility = global::System.Windows.Visibility.Visible;
            statusHintText.Visibility = global::System.Windows.Visibility.Visible;
            detailsPanel.Visibility = global::System.Windows.Visibility.Collapsed;
            expiryText.Visibility = global::System.Windows.Visibility.Collapsed;
            expiryWarningText.Visibility = global::System.Windows.Visibility.Collapsed;
            submitButton.Visibility = global::System.Windows.Visibility.Visible;
            // Enter presses submit while the form is shown. HideSubmit reverses this so that Enter
            // presses cancel instead.
            submitButton.IsDefault = true;
            cancelButton.IsDefault = false;
            messageText.Text = global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(23498));
            secondaryIcon.Source = secondaryIconSource;
            SetWindowHeight(305d);
        }

        private void SetWindowHeight(double height) {
            // WPF coerces Height to be no lower than MinHeight. MinHeight is therefore lowered
            // first. For example, going from 305 to 270 sets MinHeight to 270, then Height to 270,
            // then MinHeight to 270; without the first step the window would stay 305 pixels tall.
            // The last line then stops the user shrinking the window below the new height.
            this.MinHeight = global::System.Math.Min(this.MinHeight, height);
            this.Height = height;
            this.MinHeight = height;
        }

        private void OnExpiryReceived(object sender, EntryEventArgs e) {
            relay.Removed -= new global::System.EventHandler<EntryEventArgs>(OnExpiryReceived);
            RunOnUiThread(() => UpdateExpiry(e));
        }

        private void UpdateExpiry(EntryEventArgs args) {
            // Revision is read as the number of days left. Because it is unsigned, "<= 0" only
            // matches zero.
            uint daysLeft = args.Entry.Revision;
            string text;
            if (daysLeft <= 0u) {
                text = global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(24080));
            } else {
                // For example, a value of 2 gives a count phrase plus the date two days from
                // today, a value of 0 gives a fixed text, and a value of 5 gives the phrase plus a
                // date five days out.
                text = global::tntdrive_ui_wpf.Strings.GetCountText(global::StringTable.cak(24559), daysLeft)
                    + global::StringTable.cak(24353)
                    + global::System.DateTime.Now.AddDays(daysLeft).ToShortDateString()
                    + global::StringTable.cak(24362);
            }
            expiryRun.Text = text;
            // With fewer than 3 days left, the extend link is enabled. The warning appears only if
            // the expiry line is itself visible, so the warning never shows in the activation
            // layout.
            extendLink.IsEnabled = daysLeft < 3u;
            expiryWarningText.Visibility = daysLeft < 3u && global::System.Windows.Visibility.Visible == expiryText.Visibility
                ? global::System.Windows.Visibility.Visible
                : global::System.Windows.Visibility.Collapsed;
        }

        private void CopySerialKey() {
            // Nothing is copied when the serial box is empty.
            if (string.IsNullOrEmpty(serialKeyBox.Text)) {
                return;
            }
            try {
                global::System.Windows.Clipboard.SetText(serialKeyBox.Text);
                ShowTemporaryMessage(global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(23336)));
            } catch (global::System.Exception ex) {
                // If the clipboard fails, the exception message is shown as a temporary status
                // with a different colour key instead of being thrown.
                ShowTemporaryMessage(global::tntdrive_ui_wpf.Strings.GetFormattedText(global::StringTable.cak(22747), new object[] { ex.Message }), global::StringTable.cak(22670));
            }
        }

        private void SubmitActivationKey(string key) {
            ShowProgress(global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(22683)));
            relay.Left -= new global::System.EventHandler<EntryEventArgs>(OnManualActivation);
            relay.Left += new global::System.EventHandler<EntryEventArgs>(OnManualActivation);
            // The key is sent as text. The answer comes back through relay.Left into
            // OnManualActivation.
            relay.SendText(key);
        }

        private void OnManualActivation(object sender, EntryEventArgs e) {
            relay.Left -= new global::System.EventHandler<EntryEventArgs>(OnManualActivation);
            RunOnUiThread(() => ApplyManualLicense(e));
        }

        private void ApplyManualLicense(EntryEventArgs args) {
            SetBusy(false);
            ApplyEntry(args.Entry);
        }

        private void ApplyEntry(EntryDescriptor descriptor) {
            // A null descriptor and an inactive descriptor both leave the form open with a status
            // in the same colour key. Only an active descriptor replaces the entry and starts the
            // close countdown.
            if (descriptor == null) {
                ShowStatus(b.f(6), global::StringTable.cak(22598));
                return;
            }
            if (descriptor.IsActive) {
                entry = descriptor;
                ShowActivated(b.d);
                return;
            }
            string message = b.f(descriptor.Index);
            ShowStatus(message, global::StringTable.cak(22598));
        }

        private void RequestActivation() {
            ShowProgress(global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(22537)));
            relay.Renamed -= new global::System.EventHandler<EntryEventArgs>(OnActivationCompleted);
            relay.Renamed += new global::System.EventHandler<EntryEventArgs>(OnActivationCompleted);
            // The result of this call comes back through relay.Renamed into OnActivationCompleted.
            // The page for entry.Path is opened at once, without waiting for that result, when the
            // path is not empty.
            relay.Flush();
            if (!string.IsNullOrEmpty(entry.Path)) {
                OpenLink(global::App.Messages.ItemFormats.FormatItem(entry.Path));
            }
        }

        private void OnActivationCompleted(object sender, EntryEventArgs e) {
            relay.Renamed -= new global::System.EventHandler<EntryEventArgs>(OnActivationCompleted);
            RunOnUiThread(() => ActivateLicense(e));
        }

        private void ActivateLicense(EntryEventArgs args) {
            SetBusy(false);
            // Success here means the returned entry is non-null and IsHidden is true. Any other
            // result shows a status with its own colour key.
            if (args.Entry != null && args.Entry.IsHidden) {
                ShowActivated(b.e);
                return;
            }
            ShowStatus(b.f(6), global::StringTable.cak(22018));
        }

        private void OpenEncodeDialog() {
            // The dialog cannot open before the first entry arrives, because it is given the
            // current entry.
            if (!entryLoaded) {
                return;
            }
            EncodeWindow dialog = new EncodeWindow(relay, entry);
            // ShowDialog blocks until the modal dialog closes. Only a true result applies the
            // dialog's Target entry, through the same path as a typed key.
            if (dialog.ShowDialog().GetValueOrDefault()) {
                ApplyEntry(dialog.Target);
            }
        }

        private void SetBusy(bool busy) {
            busyPanel.Visibility = busy ? global::System.Windows.Visibility.Visible : global::System.Windows.Visibility.Collapsed;
            serialKeyBox.IsEnabled = !busy;
            activationKeyBox.IsEnabled = !busy;
            requestLink.IsEnabled = !busy;
            supportLink.IsEnabled = !busy;
            purchaseLink.IsEnabled = !busy;
            // The extend link is re-enabled after busy only if the expiry warning is showing,
            // which matches the rule in UpdateExpiry.
            extendLink.IsEnabled = !busy && global::System.Windows.Visibility.Visible == expiryWarningText.Visibility;
            // Submit is refreshed here because CanSubmit depends on busyPanel's visibility.
            UpdateSubmitState();
        }

        private void ShowProgress(string message) {
            StopCountdown();
            StopMessageTimer(false);
            HideDetails();
            ShowStatus(message);
            SetBusy(true);
        }

        private void ShowActivated(string message) {
            // The temporary message is dropped without restoring its saved layout, because this
            // method hides the details itself.
            StopMessageTimer(false);
            HideDetails();
            activationGrid.Visibility = global::System.Windows.Visibility.Collapsed;
            HideSubmit();
            SetWindowHeight(270d);
            ShowStatus(message, global::StringTable.cak(22925));
            StartCloseCountdown();
        }

        private void HideSubmit() {
            submitButton.Visibility = global::System.Windows.Visibility.Collapsed;
            submitButton.IsDefault = false;
            cancelButton.IsDefault = true;
            messageText.Text = global::tntdrive_ui_wpf.Strings.GetText(global::StringTable.cak(22861));
            secondaryIcon.Source = primaryIconSource;
        }

        private void HideDetails() {
            detailsPanel.Visibility = global::System.Windows.Visibility.Collapsed;
            statusHintText.Visibility = global::System.Windows.Visibility.Collapsed;
            expiryText.Visibility = global::System.Windows.Visibility.Collapsed;
            expiryWarningText.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        private void ShowTemporaryMessage(string message) {
            ShowTemporaryMessage(message, global::StringTable.cak(22787));
        }

        private void ShowTemporaryMessage(string message, string colorKey) {
            // Passing true first puts back the layout saved for an earlier message. This keeps a
            // second message from saving an already hidden layout as the one to restore.
            StopMessageTimer(true);
            SaveDetailsVisibility();
            HideDetails();
            ShowStatus(message, colorKey);
            // A fresh timer is created for each message. After MessageInterval, OnMessageTimerTick
            // clears the text and restores the panels.
            messageTimer = new global::System.Windows.Threading.DispatcherTimer() { Interval = MessageInterval };
            messageTimer.Tick += new global::System.EventHandler(OnMessageTimerTick);
            messageTimer.Start();
        }

        private void SaveDetailsVisibility() {
            savedDetailsVisibility = detailsPanel.Visibility;
            savedStatusHintVisibility = statusHintText.Visibility;
            savedExpiryVisibility = expiryText.Visibility;
            savedExpiryWarningVisibility = expiryWarningText.Visibility;
        }

        private void RestoreDetailsVisibility() {
            detailsPanel.Visibility = savedDetailsVisibility;
            statusHintText.Visibility = savedStatusHintVisibility;
            expiryText.Visibility = savedExpiryVisibility;
            expiryWarningText.Visibility = savedExpiryWarningVisibility;
        }

        private void UpdateSubmitState() {
            submitButton.IsEnabled = CanSubmit;
        }

        /// <summary>
        /// Submit is allowed only while the window is not busy, the submit button is visible, and
        /// the trimmed key starts with a fixed prefix.
        /// </summary>
        private bool CanSubmit {
            get {
                if ((global::System.Windows.Visibility.Visible == busyPanel.Visibility)) {
                    return false;
                }
                if ((global::System.Windows.Visibility.Visible != submitButton.Visibility)) {
                    return false;
                }
                return (activationKeyBox.Text.Trim().StartsWith(global::StringTable.cak(22806)));
            }
        }

        private void ShowStatus(string message) {
            ShowStatus(message, global::StringTable.cak(22812));
        }

        private void ShowStatus(string message, string colorKey) {
            // A resource reference is used instead of a fixed brush, so the colour follows the
            // named resource if it changes.
            statusText.SetResourceReference(global::System.Windows.Controls.TextBlock.ForegroundProperty, colorKey);
            // A null message is shown as empty, and one fixed substring is replaced before
            // display.
            statusText.Text = (message ?? string.Empty).Replace(global::StringTable.cak(22833), global::StringTable.cak(22834));
        }

        private void StartCloseCountdown() {
            StopCountdown();
            countdownTimer = new global::System.Windows.Threading.DispatcherTimer() { Interval = CountdownInterval };
            countdownTimer.Tick += new global::System.EventHandler(OnCountdownTick);
            // The text shows 3, then 2 and 1 on the next two ticks. On the third tick the count
            // reaches 0 and the window closes, about three seconds after activation.
            countdown = 3;
            UpdateCountdownText();
            countdownTimer.Start();
        }

        private void StopCountdown() {
            if (countdownTimer == null) {
                return;
            }
            countdownTimer.Stop();
            countdownTimer = null;
        }

        /// <summary>
        /// Passing false stops the timer but leaves the current layout. Passing true also puts back
        /// the visibilities saved when the message started.
        /// </summary>
        private void StopMessageTimer(bool restore) {
            if (messageTimer == null) {
                return;
            }
            messageTimer.Stop();
            messageTimer = null;
            if (restore) {
                RestoreDetailsVisibility();
            }
        }

        private void UpdateCountdownText() {
            messageText.Text = global::tntdrive_ui_wpf.Strings.GetFormattedText(global::StringTable.cak(24258), new object[] { countdown });
        }

        private void OnLoaded(object sender, global::System.Windows.RoutedEventArgs e) {
            // Loading starts only once the window is loaded, so status and busy changes land on
            // controls that are already laid out.
            RequestLicense();
        }

        private void OnClosed(object sender, global::System.EventArgs e) {
            // Both timers are stopped so no tick runs after the window has closed.
            StopCountdown();
            StopMessageTimer(false);
            UnsubscribeEvents();
        }

        private void OnActivationKeyChanged(object sender, global::System.Windows.Controls.TextChangedEventArgs e) {
            UpdateSubmitState();
        }

        private void OnCopyClick(object sender, global::System.Windows.RoutedEventArgs e) {
            CopySerialKey();
        }

        private void OnLicenseIconMouseDown(object sender, global::System.Windows.Input.MouseButtonEventArgs e) {
            // Only a double click opens the dialog; single clicks are ignored.
            if (2 == e.ClickCount) {
                OpenEncodeDialog();
            }
        }

        private void OnSupportClick(object sender, global::System.Windows.RoutedEventArgs e) {
            OpenLink(global::App.Messages.ItemFormats.FormatTarget(global::StringTable.cak(24168)));
        }

        private void OnRequestClick(object sender, global::System.Windows.RoutedEventArgs e) {
            RequestActivation();
        }

        private void OnPurchaseClick(object sender, global::System.Windows.RoutedEventArgs e) {
            // The link opens only when the entry has a path.
            if (false == global::System.String.IsNullOrEmpty(entry.Path)) {
                OpenLink(global::App.Messages.ItemFormats.FormatItem(entry.Path));
            }
        }

        private void OnExtendClick(object sender, global::System.Windows.RoutedEventArgs e) {
            OpenLink(global::App.Messages.ItemFormats.Summary);
        }

        private void OnSubmitClick(object sender, global::System.Windows.RoutedEventArgs e) {
            // The submit click goes through OnAccept, so the same CanSubmit check applies to the
            // click and to any other caller of OnAccept.
            OnAccept();
        }

        private void RefreshIfNotLoaded() {
            if ((entryLoaded)) {
                return;
            }
            RequestLicense();
        }

        private void OnMessageTimerTick(object sender, global::System.EventArgs e) {
            // The timer is stopped without restoring, then the panels are restored explicitly
            // after the message text is cleared.
            StopMessageTimer(false);
            ShowStatus(string.Empty);
            RestoreDetailsVisibility();
        }

        private void OnCountdownTick(object sender, global::System.EventArgs e) {
            countdown -= 1;
            // While ticks remain, only the text changes. At zero the timer is stopped before the
            // window closes with a true result.
            if (0 < countdown) {
                UpdateCountdownText();
                return;
            }
            StopCountdown();
            CloseWithResult(true);
        }

        protected override void OnAccept() {
            // This does nothing unless a valid key can be submitted. The key is sent trimmed,
            // matching the check made by CanSubmit.
            if ((!CanSubmit)) {
                return;
            }
            SubmitActivationKey(activationKeyBox.Text.Trim());
        }
    }
}
