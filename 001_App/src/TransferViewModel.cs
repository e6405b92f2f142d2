/*
 * View model for one mapped drive's transfer list. UpdateItems rebuilds Items from the connection
 * data it receives and recomputes HasItems, IsCommandEnabled and a summary Status line. The pause,
 * cancel and retry commands forward the current drive's Id to the EventRelay. All three can
 * execute only while IsCommandEnabled is true. SetSelectedDrive swaps the drive the commands and
 * DisplayName refer to but leaves Items unchanged until the next UpdateItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using tntdrive_ui_wpf;
namespace App
{
  internal sealed class TransferViewModel : NotifyBase
  {
    private readonly EventRelay relay;
    private MappedDrive drive;
    private string status = string.Empty;
    private bool isCommandEnabled;
    private bool hasItems;
    private readonly ObservableCollection<DownloadStatus> items;
    private readonly ICommand pauseCommand;
    private readonly ICommand cancelCommand;
    private readonly ICommand retryCommand;
    public ObservableCollection<DownloadStatus> Items => this.items;
    public ICommand PauseCommand => this.pauseCommand;
    public ICommand CancelCommand => this.cancelCommand;
    public ICommand RetryCommand => this.retryCommand;
    /// <summary>
    /// Built from the drive's source path and its label, so the drive must not be null when this is
    /// read.
    /// </summary>
    public string DisplayName => Strings.GetFormattedText(StringTable.cak(19270), new object[2]
    {
      this.drive.Source.FullPath,
      TransferViewModel.GetDriveLabel(this.drive)
    });
    public string Status
    {
      get => this.status;
      set => this.SetField<string>(ref this.status, value, StringTable.cak(19303));
    }
    public bool IsCommandEnabled
    {
      get => this.isCommandEnabled;
      set
      {
        // InvalidateRequerySuggested makes WPF re-query CanExecute, and all three commands return
        // this flag, so buttons update when it changes.
        if (!this.SetField<bool>(ref this.isCommandEnabled, value, StringTable.cak(19307)))
          return;
        CommandManager.InvalidateRequerySuggested();
      }
    }
    public bool HasItems
    {
      get => this.hasItems;
      set
      {
        // A real change also raises one more property notification for a dependent property.
        if (!this.SetField<bool>(ref this.hasItems, value, StringTable.cak(19311)))
          return;
        this.RaisePropertyChanged(StringTable.cak(19315));
      }
    }
    public Visibility EmptyVisibility
    {
      get
      {
        return !this.HasItems ? Visibility.Visible : Visibility.Collapsed;
      }
    }
    public TransferViewModel(EventRelay relay, MappedDrive drive)
    {
      this.relay = relay;
      this.pauseCommand = new RelayCommand(this.ExecutePause, this.CanExecutePause);
      this.cancelCommand = new RelayCommand(this.ExecuteCancel, this.CanExecuteCancel);
      this.retryCommand = new RelayCommand(this.ExecuteRetry, this.CanExecuteRetry);
      this.items = new ObservableCollection<DownloadStatus>();
      this.drive = drive;
    }
    public void SetSelectedDrive(MappedDrive drive)
    {
      this.drive = drive;
      // Only a change notification is raised. Items keep showing the previous drive's data until
      // UpdateItems runs.
      this.RaisePropertyChanged(StringTable.cak(19222));
    }
    public void UpdateItems(ConnectionInfo[] connections)
    {
      // null is treated as an empty set, which clears the list, disables the commands and empties
      // Status.
      if (connections == null)
        connections = new ConnectionInfo[0];
      // Entries whose Extras.Enabled is set are left out of the list but still count toward the status
      // and the enabled state.
      ConnectionInfo[] array = connections.Where(info => !info.Extras.Enabled).OrderBy(info => info.Extras.StatusCode).ToArray();
      // The list is cleared and refilled rather than merged. The stable OrderBy keeps input order
      // among entries with equal StatusCode.
      this.Items.Clear();
      int index = 0;
      while (index < array.Length)
      {
        this.Items.Add(new DownloadStatus(array[index]));
        ++index;
      }
      this.HasItems = array.Length != 0;
      // Counts every connection, including filtered ones, and also needs the relay to be ready.
      this.IsCommandEnabled = connections.Length != 0 && this.relay.IsReady;
      this.Status = TransferViewModel.BuildStatus(connections);
    }
    private static string BuildStatus(ConnectionInfo[] connections)
    {
      if (connections.Length < 1)
        return string.Empty;
      // LINQ Sum on long is checked, so totals that overflow throw OverflowException.
      long total = connections.Sum(info => info.Capacity);
      long done = connections.Sum(info => info.Used);
      long rate = connections.Sum(info => info.Available);
      long remaining = total - done;
      // Integer division truncates to whole seconds. For example, total 1000, done 400 and rate
      // 100 give remaining 600 and 6 seconds, shown as 00:00:06, with 40.0 percent. A rate of 0 or
      // less shows fallback text instead.
      string remainingTime = rate > 0L ? TimeSpan.FromSeconds((double) (remaining / rate)).ToString() : Strings.GetText(StringTable.cak(19226));
      return Strings.GetFormattedText(StringTable.cak(19246), connections.Length, total > 0L ? done * 100.0 / (double) total : 0.0, ByteFormatter.Format(remaining, false), ByteFormatter.Format(rate, false), remainingTime);
    }
    private static string GetDriveLabel(MappedDrive drive)
    {
      // The suffix is appended only when the label is non-empty and does not already end with it.
      // A null or empty label is returned as is.
      return !string.IsNullOrEmpty(drive.Label) && !drive.Label.EndsWith(StringTable.cak(18456)) ? drive.Label + StringTable.cak(18456) : drive.Label;
    }
    private void ExecutePause(object parameter)
    {
      // The drive Id is read when the command runs, so after SetSelectedDrive the commands act on
      // the new drive.
      this.relay.PauseTransfers(this.drive.Id);
    }
    private bool CanExecutePause(object parameter)
    {
      return this.IsCommandEnabled;
    }
    private void ExecuteCancel(object parameter)
    {
      this.relay.CancelTransfers(this.drive.Id);
    }
    private bool CanExecuteCancel(object parameter)
    {
      return this.IsCommandEnabled;
    }
    private void ExecuteRetry(object parameter)
    {
      this.relay.RetryTransfers(this.drive.Id);
    }
    private bool CanExecuteRetry(object parameter)
    {
      return this.IsCommandEnabled;
    }
  }
}
