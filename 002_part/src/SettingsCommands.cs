/*
 * Commands that show or change single settings. Each builds a ReadSettingsStep whose Action
 * receives the current settings. Show commands print one field. Set commands first require three
 * arguments, write a value taken from args[2] into the settings, and send the whole settings
 * object back with MessageHub.WriteSettings. The write is called inside the read callback, before
 * the step sets its signal, so Run returns only after WriteSettings has been called.
 */
using System;

internal sealed class ShowLogLevelCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29323);

    protected override void PrintDetails()
    {
    }

    public override void Execute(string[] args)
    {
        var step = new ReadSettingsStep
        {
            Action = (sender, e) => Console.WriteLine(CodeLookup.Instance[e.Settings.LogLevel.IntValue])
        };
        step.Run();
    }
}

internal sealed class SetLogLevelCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29436);

    protected override void PrintDetails()
    {
        // Prints every CodeLookup value, joined by a looked-up separator between two looked-up
        // strings.
        Console.WriteLine(ResourceLookup.LookupString(29423) + string.Join(ResourceLookup.LookupString(29268), CodeLookup.Instance.Values) + ResourceLookup.LookupString(29275));
    }

    public override void Execute(string[] args)
    {
        // The value comes from args[2], so at least three arguments are needed; when RequireArgs
        // returns false, no step is started.
        if (!RequireArgs(args, 3))
            return;

        new ReadSettingsStep
        {
            Action = delegate (object sender, AppConfigEventArgs e)
            {
                // The argument text is mapped back to an integer level through CodeLookup's string
                // indexer.
                e.Settings.LogLevel.IntValue = CodeLookup.Instance[args[2]];
                MessageHub.WriteSettings(e.Settings);
            }
        }.Run();
    }
}

internal sealed class ShowAutoSaveCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29278);

    protected override void PrintDetails()
    {
    }

    public override void Execute(string[] args)
    {
        var step = new ReadSettingsStep
        {
            Action = (sender, e) => Console.WriteLine(string.Concat(
                SimpleChoice.Instance[e.Settings.AutoSave.BoolValue],
                e.Settings.AutoSave.BoolValue ? string.Format(ResourceLookup.LookupString(29684), e.Settings.AutoSaveInterval.Value) : null))
        };
        step.Run();
    }
}

internal sealed class SetAutoSaveCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29678);

    protected override void PrintDetails()
    {
        Console.WriteLine(ResourceLookup.LookupString(29650));
    }

    public override void Execute(string[] args)
    {
        if (!RequireArgs(args, 3))
            return;

        new ReadSettingsStep
        {
            Action = delegate (object sender, AppConfigEventArgs e)
            {
                // int.Parse throws on non-numeric text here, before WriteSettings is reached.
                int number = int.Parse(args[2]);
                // Example: 5 turns AutoSave on and sets the interval to 5, while 0 or -3 turns it
                // off and leaves the stored interval unchanged.
                e.Settings.AutoSave.BoolValue = number > 0;
                if (number > 0)
                    e.Settings.AutoSaveInterval.IntValue = number;
                MessageHub.WriteSettings(e.Settings);
            }
        }.Run();
    }
}

internal sealed class ShowServerNameCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29855);

    protected override void PrintDetails()
    {
    }

    public override void Execute(string[] args)
    {
        var step = new ReadSettingsStep
        {
            Action = (sender, e) => Console.WriteLine(e.Settings.ServerName.Value)
        };
        step.Run();
    }
}

internal sealed class SetServerNameCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29827);

    protected override void PrintDetails()
    {
        Console.WriteLine(ResourceLookup.LookupString(29834));
    }

    public override void Execute(string[] args)
    {
        if (!RequireArgs(args, 3))
            return;

        new ReadSettingsStep
        {
            Action = delegate (object sender, AppConfigEventArgs e)
            {
                // The argument is stored as the server name without any checking or trimming.
                e.Settings.ServerName.Value = args[2];
                MessageHub.WriteSettings(e.Settings);
            }
        }.Run();
    }
}

internal sealed class SetUpdatesCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(29700);

    protected override void PrintDetails()
    {
        Console.WriteLine(ResourceLookup.LookupString(29813));
    }

    public override void Execute(string[] args)
    {
        if (!RequireArgs(args, 3))
            return;

        new ReadSettingsStep
        {
            Action = delegate (object sender, AppConfigEventArgs e)
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace; other text throws before WriteSettings.
                e.Settings.Updates.BoolValue = bool.Parse(args[2]);
                MessageHub.WriteSettings(e.Settings);
            }
        }.Run();
    }
}

internal sealed class SetTelemetryCommand : CommandBase
{
    public override string DisplayName => ResourceLookup.LookupString(30069);

    protected override void PrintDetails()
    {
        Console.WriteLine(ResourceLookup.LookupString(30036));
    }

    public override void Execute(string[] args)
    {
        if (!RequireArgs(args, 3))
            return;

        new ReadSettingsStep
        {
            Action = delegate (object sender, AppConfigEventArgs e)
            {
                // Same rule as SetUpdatesCommand, applied to Telemetry.
                e.Settings.Telemetry.BoolValue = bool.Parse(args[2]);
                MessageHub.WriteSettings(e.Settings);
            }
        }.Run();
    }
}
