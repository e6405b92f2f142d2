sealed class RulesGroup : CommandGroup
{
    public override string DisplayName => "rules";

    // Nothing in the code supplies this group's subcommands.
    protected override CommandBase[] Commands => new CommandBase[0];
}
