using System;
using System.Linq;

/// <summary>
/// Prints every entry that matches args[2]. The separator is also written after the last entry, so
/// the output ends with it.
/// </summary>
sealed class ListCommand : RouteCommandBase
{
    public override string DisplayName =>
        ResourceLookup.LookupString(24599)
        ;

    protected override void PrintDetails()
    {
        System.Console.WriteLine(
            ResourceLookup.LookupString(24891)
            +
            DisplayName
            +
            ResourceLookup.LookupString(25240)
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

        BatchItem[] routes;

        if
        (
            !
            TryGetRoutes(
                args[2],
                out routes
            )
        )
        {
            return;
        }

        System.Console.Write(
            string.Join(
                ResourceLookup.LookupString(25781),
                from
                    route
                in
                routes
                    select
                        route.ToText(true)
            )
            +
            ResourceLookup.LookupString(25781)
        )
        ;
    }
}
