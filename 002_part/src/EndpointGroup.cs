sealed class EndpointGroup : CommandGroup
{
    public override string DisplayName => "endpoint";

    // Nothing in the code supplies this group's subcommands.
    protected override CommandBase[] Commands => new CommandBase[0];
}
