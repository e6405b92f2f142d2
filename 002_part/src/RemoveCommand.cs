using System;
using System.Linq;

/// <summary>
/// Removes every entry that matches args[2] and sends the remainder. When nothing matches, nothing
/// is sent.
/// </summary>
sealed class RemoveCommand : RouteCommandBase
{
    public override string DisplayName =>
        ResourceLookup.LookupString(25020)
        ;

    protected override void PrintDetails()
    {
        System.Console.WriteLine(
            ResourceLookup.LookupString(27445)
            +
            DisplayName
            +
            ResourceLookup.LookupString(27677)
        )
        ;
    }

    public override void Execute(string[] args)
    {
        if
        (
            !
            this.RequireArgs(
                args,
                3
            )
        )
        {
            return;
        }

        BatchItem[] removed;

        if
        (
            !
            TryGetRoutes(
                args[2],
                out removed
            )
        )
        {
        }
        else
        {
            BatchItem[] routes;

            if
            (
                !
                TryGetRoutes(
                    ResourceLookup.LookupString(28312),
                    out routes
                )
            )
            {
            }
            else
            {
                // Except compares with BatchItem's default equality and also drops duplicates from
                // the result.
                MessageHub.WriteEntries(
                    Enumerable.ToArray(
                        Enumerable.Except(
                            routes,
                            removed
                        )
                    )
                )
                ;
            }
        }
    }
}
