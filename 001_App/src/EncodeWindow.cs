using System.Windows;
using System.Windows.Controls;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// The activation window's messages, looked up by key like the other texts: f gives the one
    /// for the service's reason code.
    /// </summary>
    internal static class b
    {
        public static string d => Strings.GetText("ActivationSucceeded");

        public static string e => Strings.GetText("OnlineActivationSucceeded");

        public static string f(int index)
        {
            return Strings.GetText("ActivationFailed" + index);
        }
    }

    /// <summary>
    /// Activation away from the network: shows the licence's serial for the user to take to
    /// another machine, takes the code obtained there and sends it to the service as a key. The
    /// service's answer becomes Target, and the dialog closes with true.
    /// </summary>
    internal sealed class EncodeWindow : DialogWindowBase
    {
        private readonly EventRelay relay;

        private readonly TextBox codeBox = new TextBox();

        public EntryDescriptor Target;

        public EncodeWindow(EventRelay relay, EntryDescriptor entry)
        {
            this.relay = relay;
            Title = Strings.GetText("OfflineActivation");
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button sendButton = new Button { Content = Strings.GetText("Activate"), IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            sendButton.Click += delegate { OnAccept(); };
            Closed += delegate { relay.Left -= OnAnswer; };
            Content = new StackPanel
            {
                Margin = new Thickness(12),
                MinWidth = 320,
                Children =
                {
                    new TextBox { Text = entry.Name, IsReadOnly = true, Margin = new Thickness(0, 0, 0, 8) },
                    codeBox,
                    sendButton
                }
            };
        }

        protected override bool CloseOnEscape => true;

        protected override void OnAccept()
        {
            IsEnabled = false;
            relay.Left += OnAnswer;
            relay.SendText(codeBox.Text.Trim());
        }

        private void OnAnswer(object sender, EntryEventArgs e)
        {
            relay.Left -= OnAnswer;
            RunOnUiThread(() =>
            {
                Target = e.Entry;
                CloseWithResult(true);
            });
        }
    }
}
