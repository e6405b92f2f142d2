using System;

sealed class DrivesGroup : CommandGroup
{
    public override string DisplayName => "drives";

    protected override CommandBase[] Commands =>
        new CommandBase[]
        {
            new RequestCommand("show", "drive letter", letter => ForEachDrive(letter, drive => Console.Write(drive.ToSummary()))),
            new RequestCommand("open", "drive letter", letter => ForEachDrive(letter, MessageHub.SendOpenItem)),
            new RequestCommand("close", "drive letter", letter => ForEachDrive(letter, MessageHub.SendCloseItem))
        };

    /// <summary>
    /// Runs the action on each of the service's drive mappings whose command starts with the
    /// letter.
    /// </summary>
    static void ForEachDrive(string letter, Action<MappedDrive> action)
    {
        new PrefixFilterStep(letter)
        {
            Filtered = (sender, e) => e.Drives.ForEach(action)
        }.Run();
    }
}
