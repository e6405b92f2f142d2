using System;
using System.Linq;

/// <summary>
/// Groups subcommands under one name. Args[0] selects the group and args[1] the subcommand.
/// </summary>
abstract class CommandGroup : NamedCommand
{
    protected abstract CommandBase[] Commands
    {
        get;
    }

    public void Dispatch(string[] args)
    {
        // With no subcommand name, prints the available names and this group's usage.
        if
        (
            args.Length
            <
            2
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(24999)
                +
                string.Join(
                    ResourceLookup.LookupString(30776),
                    from
                        command
                    in
                    Commands
                        select
                            command.DisplayName
                )
            )
            ;
            System.Console.WriteLine(
                ResourceLookup.LookupString(30783)
                +
                DisplayName
                +
                ResourceLookup.LookupString(30756)
            )
            ;

            return;
        }

        CommandBase selected;

        // The first subcommand whose name matches is run. The full args array is passed on, so
        // subcommands read their own values from index 2.
        selected =
            Enumerable.FirstOrDefault(
                from
                    command
                in
                Commands
                    where
                        command.HasName(
                            args[1]
                        )
                    select
                        command
            );
        if
        (
            null
            ==
            selected
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(30836)
            )
            ;
        }
        else
        {
            selected.Execute(
                args
            )
            ;
        }
    }
}
