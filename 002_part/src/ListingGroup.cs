sealed class ListingGroup : CommandGroup
{
    public override string DisplayName => "listing";

    // Nothing in the code supplies this group's subcommands.
    protected override CommandBase[] Commands => new CommandBase[0];
}
