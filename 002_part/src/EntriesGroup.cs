sealed class EntriesGroup : CommandGroup
{
    public override string DisplayName =>
        ResourceLookup.LookupString(24804)
        ;

    /// <summary>
    /// A new array is built on every read. Dispatch takes the first name match, so this order also
    /// sets precedence.
    /// </summary>
    protected override CommandBase[] Commands =>
        new CommandBase[]
        {
            new AddCommand(),
            new UpdateCommand(),
            new ListCommand(),
            new RemoveCommand(),
            new ResolveCommand()
        }
        ;
}
