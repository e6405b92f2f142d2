sealed class SettingsGroup : CommandGroup
{
    public override string DisplayName =>
        ResourceLookup.LookupString(25784)
        ;

    /// <summary>
    /// Built anew on every read. The order here is both the listing order and the search order in
    /// Dispatch.
    /// </summary>
    protected override CommandBase[] Commands =>
        new CommandBase[]
        {
            new ShowLogLevelCommand(),
            new SetLogLevelCommand(),
            new ShowAutoSaveCommand(),
            new SetAutoSaveCommand(),
            new ShowServerNameCommand(),
            new SetServerNameCommand(),
            new SetUpdatesCommand(),
            new SetTelemetryCommand()
        }
        ;
}
