using System.Collections.ObjectModel;
using System.Windows.Controls;
using tntdrive_ui_wpf;

namespace App
{
    /// <summary>
    /// The log: the entries the Logger flushes while the window is open, one line each.
    /// </summary>
    internal sealed class LogWindow : DialogWindowBase
    {
        private readonly ObservableCollection<PageEntry> entries = new ObservableCollection<PageEntry>();

        public LogWindow()
        {
            Title = Strings.GetText("Log");
            Width = 640;
            Height = 360;
            Content = new ListBox { ItemsSource = entries };
            Logger.EntriesFlushed += OnEntriesFlushed;
            // Unsubscribing on close stops Logger from holding and calling into a closed window.
            Closed += delegate { Logger.EntriesFlushed -= OnEntriesFlushed; };
        }

        protected override bool CloseOnEscape => true;

        private void OnEntriesFlushed(object sender, EntriesEventArgs e)
        {
            // Flushes may arrive off the UI thread, and the collection is bound to the list box.
            RunOnUiThread(() =>
            {
                foreach (PageEntry entry in e.Entries)
                    entries.Add(entry);
            });
        }
    }
}
