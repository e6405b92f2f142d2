sealed class ConsoleCommand6 : ICommand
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
            new Subcommand1(),
            new Subcommand2(),
            new Subcommand5(),
            new IdSource(),
            new Subcommand3(),
            new Subcommand4(),
            new Subcommand6(),
            new Subcommand7()
        }
        ;
}
