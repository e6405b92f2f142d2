/*
 * Routes the command line to one command group. The first argument picks a group from AllCommands
 * by name, and that group's Dispatch receives the full argument array.
 */
using System;
using System.Linq;

class Program
{
    private static readonly CommandGroup[] AllCommands = new CommandGroup[]
    {
        new EntriesGroup(), new SettingsGroup(), new DrivesGroup(), new SendGroup(), new RulesGroup(), new ListingGroup(),
        new StatusGroup(), new EndpointGroup()
    };

    static void Main(string[] args)
    {

        try
        {
            if (Extensions.IsNullOrEmpty(args))
            {
                ShowUsage();
                return;
            }

            // FirstOrDefault takes the first group whose HasName accepts args[0], so array order
            // decides when several match, and null means none did.
            var command = AllCommands.FirstOrDefault((cmd) => cmd.HasName(args[0]));

            if (command == null)
            {
                Console.WriteLine(ResourceLookup.LookupString(30615));
                return;
            }

            command.Dispatch(args);
        }
        catch (Exception e)
        {
            // Any exception from lookup or dispatch is printed in full rather than rethrown.
            Console.Write(e);
        }
    }

    private static void ShowUsage()
    {
        string usagePhrase = ResourceLookup.LookupString(30691);
        string separator = ResourceLookup.LookupString(30582);

        // Each group's DisplayName is joined with the looked-up separator between two looked-up
        // strings.
        Console.WriteLine(usagePhrase + string.Join(separator, AllCommands.Select(cmd => cmd.DisplayName)) + ResourceLookup.LookupString(30587));
    }
}
