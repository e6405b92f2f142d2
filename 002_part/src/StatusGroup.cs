sealed class StatusGroup : CommandGroup
{
    public override string DisplayName => "status";

    // Nothing in the code supplies this group's subcommands.
    protected override CommandBase[] Commands => new CommandBase[0];
}
