using System;
using System.Linq;

/// <summary>
/// Sets one field of one entry: args[2] is the entry filter, args[3] the field name and args[4] the
/// new text.
/// </summary>
sealed class UpdateCommand : RouteCommandBase
{
    public override string DisplayName =>
        ResourceLookup.LookupString(24613)
        ;

    protected override void PrintDetails()
    {
        System.Console.WriteLine(
            ResourceLookup.LookupString(24600)
            +
            DisplayName
            +
            ResourceLookup.LookupString(26586)
        )
        ;
    }

    public override void Execute(string[] args)
    {
        int field;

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

        BatchItem route;

        if
        (
            !
            TryGetSingleRoute(
                args[2],
                out route
            )
        )
        {
            return;
        }

        if
        (
            !
            this.ValidateField(
                args[3],
                route,
                out field
            )
        )
        {
            return;
        }

        if
        (
            !this.ApplyValue(
                route,
                field,
                args[4]
            )
        )
        {
            return;
        }

        BatchItem[] routes;

        // The list is read again and the edited entry replaces the item with the same Id. All
        // other items are sent unchanged.
        if
        (
            !
            TryGetRoutes(
                ResourceLookup.LookupString(27064),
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
                        route.Id
                            ? route
                            : item
            )
        );
    }

    /// <summary>
    /// A field is allowed when it is in the entry type's group. Fields 0 and 6 are allowed for
    /// every type on top of that.
    /// </summary>
    bool ValidateField(
        string name,
        BatchItem route,
        out int field
    )
    {
        field =
            FieldNames.Instance[name]
            ;
        if
        (
            !
            Enumerable.Concat(
                RouteFields[route.RouteType],
                new[] { 0, 6 }
            ).Contains(field)
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(27043)
                +
                name
                +
                ResourceLookup.LookupString(30009)
                +
                route.Name
                +
                ResourceLookup.LookupString(29977)
            )
            ;

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false only for a field number with no case. When the text is malformed, int.Parse
    /// and bool.Parse throw instead of returning false.
    /// </summary>
    bool ApplyValue(
        BatchItem route,
        int field,
        string value
    )
    {
        switch
        (
            field
        )
        {
          case 0:
            route.Name =
                value;
            break;

          case 1:
            route.Login =
                value;
            break;

          case 2:
            route.Password =
                value;
            break;

          case 3:
            route.Host =
                value;
            break;

          case 4:
            route.Port =
                int.Parse(
                    value
                );
            break;

          case 5:
            route.Version =
                int.Parse(
                    value
                );
            break;

          case 6:
            route.UseSsl =
                bool.Parse(
                    value
                );
            break;

          case 7:
            (route as FilterRoute).Pattern =
                value;
            break;

          case 8:
            (route as FilterRoute).Prefix =
                value;
            break;

          // If the filter does not match exactly one entry, TargetId stays unchanged. The method
          // still returns true, so the list is resent.
          case 9:
            BatchItem target;

            if
            (
                TryGetSingleRoute(
                    value,
                    out target
                )
            )
            {
                (route as FilterRoute).TargetId =
                    target.Id;
            }
            break;

          case 10:
            (route as ExtendedRoute).SourcePath =
                value;
            break;

          case 11:
            (route as ExtendedRoute).ProfileName =
                value;
            break;

          default:
            System.Console.WriteLine(
                string.Format(
                    ResourceLookup.LookupString(29983),
                    field,
                    FieldNames.Instance[field]
                )
            )
            ;
            return false;
        }

        return true;
    }
}
