/*
 * Runs one request against a service through MessageHub and blocks until the reply has been
 * handled. Run first checks that the service is running and exits with code 1 if it is not. It
 * then subscribes to error logging, starts polling and waits for a connection before creating
 * DoneSignal, calling the subclass's RunWork and waiting. Each event-based subclass subscribes a
 * one-shot handler, issues its request, and in the handler unsubscribes, passes the result to its
 * delegate and sets DoneSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;

internal abstract class ServiceStepBase
{
    /// <summary>
    /// Created only inside Run; a subclass that never calls Set leaves Run blocked, since WaitOne
    /// has no timeout.
    /// </summary>
    protected AutoResetEvent DoneSignal;

    protected abstract void RunWork();

    private void Prepare()
    {
        if (ServiceControllerStatus.Running !=
                new ServiceController(ResourceLookup.LookupString(30310)).Status
           )
        {
            Console.WriteLine(ResourceLookup.LookupString(30292));
            Environment.Exit(1);
        }

        MessageHub.ErrorLogged += (sender, e) => Extensions.ForEach(e.Errors, error => Console.WriteLine(error));

        MessageHub.StartPolling();
        // Polls every 100 ms with no timeout until IsConnected becomes true.
        while (!MessageHub.IsConnected)
            Thread.Sleep(100);
    }

    public void Run()
    {
        Prepare();
        // DoneSignal is assigned before RunWork so that handlers can set it, and it is disposed
        // after WaitOne returns.
        using (var signal = (this.DoneSignal = new AutoResetEvent(false)))
        {
            RunWork();
            this.DoneSignal.WaitOne();
        }
    }
}

internal sealed class FilterEntriesStep : ServiceStepBase
{
    public EventHandler<BatchRequest> Filtered;

    private string pattern = ResourceLookup.LookupString(30294);

    public FilterEntriesStep(string pattern)
    {
        this.pattern = pattern;
    }

    protected override void RunWork()
    {
        MessageHub.EntriesListed += OnEntriesListed;
        MessageHub.ListEntries();
    }

    private void OnEntriesListed(object sender, BatchRequest e)
    {
        // Unsubscribes first so that later EntriesListed events do not reach this finished step.
        MessageHub.EntriesListed -= OnEntriesListed;
        var matcher = new PatternMatcher(pattern, RegexOptions.IgnoreCase);
        // An item is kept if its Name matches the pattern ignoring case, or if its Id equals the
        // pattern exactly.
        IEnumerable<BatchItem> items = e.Items.Where(item => matcher.IsMatch(item.Name) || item.Id == pattern);
        Filtered?.Invoke(null, new BatchRequest(items.ToArray()));
        this.DoneSignal.Set();
    }
}

internal sealed class ReadSettingsStep : ServiceStepBase
{
    public EventHandler<AppConfigEventArgs> Action;

    protected override void RunWork()
    {
        MessageHub.SettingsRead += OnSettingsRead;
        MessageHub.ReadSettings();
    }

    private void OnSettingsRead(object sender, AppConfigEventArgs e)
    {
        MessageHub.SettingsRead -= OnSettingsRead;
        this.Action?.Invoke(null, e);
        this.DoneSignal.Set();
    }
}

internal sealed class PrefixFilterStep : ServiceStepBase
{
    public EventHandler<MappedDrivesArgs> Filtered;

    private string pattern = ResourceLookup.LookupString(30609);

    public PrefixFilterStep(string name)
    {
        // Only the first character of name is kept, followed by a looked-up suffix; an empty name
        // makes Substring throw.
        this.pattern = name.Substring(0, 1) + ResourceLookup.LookupString(30609);
    }

    protected override void RunWork()
    {
        MessageHub.DrivesListed += OnDrivesListed;
        MessageHub.ListDrives();
    }

    private void OnDrivesListed(object sender, MappedDrivesArgs e)
    {
        MessageHub.DrivesListed -= OnDrivesListed;
        var matcher = new PatternMatcher(this.pattern, RegexOptions.IgnoreCase);
        IEnumerable<MappedDrive> drives = e.Drives.Where(drive => matcher.IsMatch(drive.Command));
        Filtered?.Invoke(null, new MappedDrivesArgs(drives.ToArray()));
        this.DoneSignal.Set();
    }
}

internal sealed class SendStep : ServiceStepBase
{
    public Action Send;

    protected override void RunWork()
    {
        // Send runs synchronously on this thread, so the signal is set only after it returns, and
        // WaitOne then returns at once.
        Send();
        this.DoneSignal.Set();
    }
}
