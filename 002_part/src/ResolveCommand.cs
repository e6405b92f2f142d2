using System;
using System.Linq;

/// <summary>
/// Copies credentials into one entry: args[2] is the entry filter, args[3] the source path and
/// args[4] the profile name.
/// </summary>
sealed class ResolveCommand : RouteCommandBase
{
    public override string DisplayName =>
        ResourceLookup.LookupString(24649)
        ;

    protected override void PrintDetails()
    {
        System.Console.WriteLine(
            ResourceLookup.LookupString(24935)
            +
            DisplayName
            +
            ResourceLookup.LookupString(25199)
        )
        ;
    }

    public override void Execute(string[] args)
    {
        BatchItem target;

        if
        (
            !
            this.RequireArgs(
                args,
                5
            )
        )
        {
            return;
        }

        if
        (
            !
            this.ResolveCredentials(
                args[2],
                args[3],
                args[4],
                out target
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
                ResourceLookup.LookupString(25762),
                out routes
            )
        )
        {
            return;
        }

        MessageHub.WriteEntries(
            Enumerable.ToArray(
                from
                    item
                in
                routes
                    select
                        item.Id
                        ==
                        target.Id
                            ? target
                            : item
            )
        );
    }

    /// <summary>
    /// On false, target may already be set, but it is not changed and nothing is sent.
    /// </summary>
    bool ResolveCredentials(
        string filter,
        string sourcePath,
        string profileName,
        out BatchItem target
    )
    {
        ExtendedRoute source;
        string label;

        if
        (
            !
            TryGetSingleRoute(
                filter,
                out target
            )
        )
        {
            return
                false;
        }

        // Only a holder for reading Login, Password and Token for the given path and profile. It
        // is never added to the list.
        source =
            new
            ExtendedRoute
            {
                SourcePath =
                    sourcePath,
                ProfileName =
                    profileName
            }
            ;
        label =
            ResourceLookup.LookupString(27030)
            +
            sourcePath
            +
            ResourceLookup.LookupString(27020)
            +
            profileName;
        // Both login and password must be non-empty, while an empty Token is copied as is. Target
        // changes only after both checks pass.
        if
        (
            string.IsNullOrEmpty(
                source.Login
            )
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(27083)
                +
                label
            )
            ;

            return
                false;
        }
        if
        (
            string.IsNullOrEmpty(
                source.Password
            )
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(26936)
                +
                label
            )
            ;

            return
                false;
        }
        target.Login =
            source.Login;
        target.Password =
            source.Password;
        target.Token =
            source.Token;

        return
            true;
    }
}
