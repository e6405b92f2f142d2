/*
 * Builds a dialog whose preview text joins the title given to the constructor, an optional notice
 * text and optional trimmed user input, and rebuilds it whenever a checkbox or the input changes.
 * On load, if EventRelay is ready, it locks the inputs, subscribes to update notices, starts a
 * four-second timer and requests a notice. The notice, the timeout, a failed request or closing
 * the window ends the update through CloseUpdate, which unlocks the inputs again. Send and Stop
 * close the dialog with true and false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using tntdrive_ui_wpf;

namespace App
{
    internal sealed partial class StatusWindow : DialogWindowBase
    {
        /// <summary>
        /// Static, so it is looked up once for all windows; it also seeds _text, so the preview
        /// holds it until the update flow replaces it.
        /// </summary>
        private static readonly string NoticeHeader = Strings.GetText("GitHub project page");
        private readonly string _title;
        private string _text = NoticeHeader;
        /// <summary>
        /// Non-null only while a request is pending; CloseUpdate and the notice handler read it as
        /// the in-progress flag.
        /// </summary>
        private DispatcherTimer _closeTimer;

        public StatusWindow(string text)
        {
            // Must come before HookEvents, since the named controls it subscribes to are created
            // here.
            this.InitializeComponent();
            HookEvents();
            _title = text;
        }

        private string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Every change to Text rebuilds the preview, so the update flow needs no separate
                // refresh call.
                _text = value;
                previewBox.Text = ComposedText;
            }
        }

        public string ComposedText
        {
            get
            {
                // Parts are joined by a blank line: with title "A", header checked and Text "B",
                // the result is "A", two newlines, "B".
                string result = _title;
                // IsChecked is a nullable bool, and Value assumes it is set, i.e. the box is not
                // indeterminate.
                if (includeHeaderCheck.IsChecked.Value)
                {
                    result += Environment.NewLine + Environment.NewLine + Text;
                }

                // Trimming before the empty check means input made only of spaces adds nothing;
                // the null check guards a null Text.
                string extra = extraInput.Text?.Trim();
                if (includeExtraCheck.IsChecked.Value && !string.IsNullOrEmpty(extra))
                {
                    result += Environment.NewLine + Environment.NewLine + extra;
                }

                return result;
            }
        }

        private void HookEvents()
        {
            this.Loaded += Window_Loaded;
            Closed += OnWindowClosed;
            includeHeaderCheck.Checked += OnIncludeHeaderChecked;
            includeHeaderCheck.Unchecked += OnIncludeHeaderUnchecked;
            includeExtraCheck.Checked += OnIncludeExtraChecked;
            includeExtraCheck.Unchecked += OnIncludeExtraUnchecked;
            extraInput.TextChanged += OnExtraInputTextChanged;
            SendButton.Click += OnSendButtonClick;
            StopButton.Click += OnStopButtonClick;
        }

        private string GetAdditionalInfo(string detail)
        {
            // With detail "X", the result is NoticeHeader, one newline, then "X".
            return NoticeHeader + Environment.NewLine + detail;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a ready relay no request, timer or subscription is made, and the inputs stay
            // enabled.
            if (!EventRelay.GlobalIsReady)
            {
                Text = GetAdditionalInfo(Strings.GetText("Gets and updates the program from my private Git server."));
                return;
            }

            // The handler and timer must be in place before RequestUpdateNotice, which may raise the
            // notice at once; and if it throws, CloseUpdate only unsubscribes when _closeTimer is set.
            SetUpdateInProgress(true);
            EventRelay.UpdateNoticeReceived += OnUpdateNoticeReceived;
            _closeTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(4.0)
            };

            _closeTimer.Tick += OnCloseTimerTick;
            _closeTimer.Start();

            try
            {
                EventRelay.RequestUpdateNotice();
            }
            catch (Exception ex)
            {
                Text = GetAdditionalInfo(Strings.GetFormattedText("Cannot update jump target rules.\n\nDetails: {0}", new object[] { ex.Message }));
                CloseUpdate();
            }
        }

        private void OnUpdateNoticeReceived(object sender, ManifestEventArgs args)
        {
            // The null check drops a notice that arrives after the timeout, a failure or closing
            // has already ended the update.
            RunOnUiThread(() =>
            {
                if (_closeTimer == null)
                {
                    return;
                }

                UpdateManifest manifest = args.Manifest;
                // A null manifest and a null Version both fall back to the message below.
                string text = ((manifest != null) ? manifest.Version : null);
                if (text == null)
                {
                    text = GetAdditionalInfo(Strings.GetText("No update information available"));
                }

                Text = text;
                CloseUpdate();
            });
        }

        /// <summary>
        /// Fires four seconds after the request if nothing else ended it; CloseUpdate stops the
        /// timer, so it runs at most once.
        /// </summary>
        private void OnCloseTimerTick(object sender, EventArgs e)
        {
            Text = GetAdditionalInfo(Strings.GetText("No answer received from update server"));
            CloseUpdate();
        }

        private void CloseUpdate()
        {
            // Safe to call repeatedly: the notice, the timer tick, a request failure and window
            // close can all end the update, but only the first call does the cleanup.
            if (_closeTimer != null)
            {
                EventRelay.UpdateNoticeReceived -= OnUpdateNoticeReceived;
                _closeTimer.Stop();
                _closeTimer.Tick -= OnCloseTimerTick;
                _closeTimer = null;
                SetUpdateInProgress(false);
            }
        }

        private void SetUpdateInProgress(bool on)
        {
            inputGrid.IsEnabled = !on;
            SendButton.IsEnabled = !on;
            // Stop is disabled too, so neither button can close the dialog while a request is
            // pending.
            StopButton.IsEnabled = !on;
            progressPanel.Visibility = ((!on) ? Visibility.Collapsed : Visibility.Visible);
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Unsubscribes a still-pending request, so a later notice no longer reaches the closed
            // window.
            CloseUpdate();
        }

        private void OnIncludeHeaderChecked(object sender, RoutedEventArgs e)
        {
            // Each of these five handlers rebuilds the preview in the same way from ComposedText.
            previewBox.Text = ComposedText;
        }

        private void OnIncludeHeaderUnchecked(object sender, RoutedEventArgs e)
        {
            previewBox.Text = ComposedText;
        }

        private void OnIncludeExtraChecked(object sender, RoutedEventArgs e)
        {
            previewBox.Text = ComposedText;
        }

        private void OnIncludeExtraUnchecked(object sender, RoutedEventArgs e)
        {
            previewBox.Text = ComposedText;
        }

        private void OnExtraInputTextChanged(object sender, TextChangedEventArgs e)
        {
            previewBox.Text = ComposedText;
        }

        private void OnSendButtonClick(object sender, RoutedEventArgs e)
        {
            // Send passes true and Stop passes false to CloseWithResult.
            CloseWithResult(true);
        }

        private void OnStopButtonClick(object sender, RoutedEventArgs e)
        {
            CloseWithResult(false);
        }
    }
}
