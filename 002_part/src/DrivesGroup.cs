using System;

sealed class DrivesGroup : CommandGroup
{
    public override string DisplayName => "drives";

    protected override CommandBase[] Commands =>
        new CommandBase[]
        {
            new RequestCommand("show", "drive letter", letter => ForEachDrive(letter, profile => Console.Write(profile.ToSummary()))),
            new RequestCommand("open", "drive letter", letter => ForEachDrive(letter, MessageHub.SendOpenItem)),
            new RequestCommand("close", "drive letter", letter => ForEachDrive(letter, MessageHub.SendCloseItem))
        };

    /// <summary>
    /// Runs the action on each of the service's drive mappings whose command starts with the
    /// letter.
    /// </summary>
    static void ForEachDrive(string letter, Action<Profile> action)
    {
        new PrefixFilterStep(letter)
        {
            Filtered = (sender, e) => e.Profiles.ForEach(action)
        }.Run();
    }
}
