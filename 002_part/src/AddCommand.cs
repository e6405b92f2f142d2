using System;
using System.Linq;

/// <summary>
/// Adds a new entry built from args[2] (name), args[3] (type name) and any type-specific values. If
/// too few arguments are given, it prints the table of types and fields instead.
/// </summary>
sealed class AddCommand : RouteCommandBase
{
    /// <summary>
    /// Four placeholders, shared by the header and PrintRoute. The header passes null first, which
    /// formats as empty, so its first column stays blank.
    /// </summary>
    string rowFormat =
        ResourceLookup.LookupString(30784)
        ;

    public override string DisplayName =>
        ResourceLookup.LookupString(24785)
        ;

    /// <summary>
    /// Prints every type with its key, then one heading and field list for each distinct field set.
    /// </summary>
    protected override void PrintDetails()
    {
        RouteTypeMap types;
        FieldNames names;
        int[] keys;
        int index;
        int key;

        System.Console.WriteLine(
            rowFormat,
            null,
            ResourceLookup.LookupString(28584),
            ResourceLookup.LookupString(28589),
            ResourceLookup.LookupString(28574)
        )
        ;
        types =
            RouteTypeMap.Instance;
        names =
            FieldNames.Instance;
        keys =
            types.Keys;
        index =
            0
            ;
        while
        (
            index
            <
            keys.Length
        )
        {
            key =
                keys[
                    index
                ]
                ;
            // An extra string goes before single-digit keys so they line up with two-digit keys
            // such as 33 and 44.
            System.Console.WriteLine(
                string.Format(
                    ResourceLookup.LookupString(28558),
                    key < 10
                        ? ResourceLookup.LookupString(28668)
                        : "",
                    key,
                    types[
                        key
                    ]
                )
            )
            ;
            ++index;
        }
        System.Console.WriteLine(
            ResourceLookup.LookupString(28644)
        )
        ;
        using
        (
            var
            groups =
                Enumerable.GroupBy(
                    RouteFields,
                    kvp =>
                        kvp.Value,
                    new IntArrayComparer()
                ).GetEnumerator()
        )
        {
            while
            (
                groups.MoveNext()
            )
            {
                var
                    group =
                        groups.Current
                        ;

                System.Console.WriteLine(
                    ResourceLookup.LookupString(28451)
                    +
                    string.Join(
                        ResourceLookup.LookupString(28462),
                        from
                            entry
                        in
                        @group
                            select
                                types[
                                    entry.Key
                                ]
                    )
                    +
                    ResourceLookup.LookupString(29317)
                )
                ;
                // Every type in a group has an equal field set, so the first type's fields stand
                // for the whole group.
                System.Console.WriteLine(
                    ResourceLookup.LookupString(29431)
                    +
                    string.Join(
                        ResourceLookup.LookupString(28668),
                        from
                            field
                        in
                        RouteFields[
                            Enumerable.First(
                                @group
                            ).Key
                        ]
                            select
                                names[
                                    field
                                ]
                    )
                    +
                    ResourceLookup.LookupString(29250)
                )
                ;
            }
        }
        System.Console.WriteLine(
            ResourceLookup.LookupString(29249)
        )
        ;
    }

    /// <summary>
    /// Usage for one known type: a summary row, then one line per field with its FieldHelp
    /// text. Each listed field needs a FieldHelp entry.
    /// </summary>
    void PrintRoute(
        int routeType
    )
    {
        string typeName =
            RouteTypeMap.Instance[routeType]
            ;

        System.Console.WriteLine(
            rowFormat,
            typeName
            +
            ResourceLookup.LookupString(29866),
            routeType,
            string.Join(
                ResourceLookup.LookupString(29866),
                from
                    field
                in
                RouteFields[routeType]
                    select
                        FieldNames.Instance[field]
            ),
            string.Format(
                ResourceLookup.LookupString(29864),
                routeType,
                typeName
            )
        )
        ;
        System.Console.WriteLine(
            string.Concat(
                from
                    field
                in
                RouteFields[routeType]
                    select
                        ResourceLookup.LookupString(24620)
                        +
                        FieldNames.Instance[field]
                        +
                        ResourceLookup.LookupString(28579)
                        +
                        FieldHelp[field]
                        +
                        ResourceLookup.LookupString(28583)
            )
        )
        ;
    }

    /// <summary>
    /// Needs at least four arguments. A null route with routeType -1 means the type name was not
    /// recognised. Any other null means the type-specific arguments did not fit or the target
    /// lookup failed, so that type's usage is printed.
    /// </summary>
    public override void Execute(string[] args)
    {
        BatchItem route;
        int routeType;
        BatchItem[] existing;

        if
        (
            !
            this.RequireArgs(
                args,
                4
            )
        )
        {
            return;
        }
        route =
            this.BuildRoute(
                args,
                out routeType
            )
            ;
        if
        (
            null
            ==
            route
        )
        {
            if
            (
                -1
                ==
                routeType
            )
            {
                System.Console.WriteLine(
                    ResourceLookup.LookupString(30496)
                )
                ;
            }
            else
            {
                this.PrintRoute(
                    routeType
                )
                ;
            }
            return;
        }
        // Quiet, so an empty list adds no message. Existing is then an empty array, and only the
        // new entry is sent.
        FindRoutes(
            ResourceLookup.LookupString(30581),
            true,
            out existing
        )
        ;
        // The service receives the whole list each time, so the new entry is appended to what
        // already exists.
        MessageHub.WriteEntries(
            Enumerable.ToArray(
                Enumerable.Concat(
                    existing,
                    new[] { route }
                )
            )
        )
        ;
    }

    /// <summary>
    /// RouteType is always set, even when the result is null. Each new entry gets a fresh random
    /// Id, which later commands use to find and replace it.
    /// </summary>
    BatchItem BuildRoute(
        string[] args,
        out int routeType
    )
    {
        routeType =
            RouteTypeMap.Instance[args[3]]
            ;
        // Types 0, 7, 2, 3, 33 and 8 share one layout: login at args[4] and password at args[5],
        // so six arguments are needed.
        if
        (
            0
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new DirectRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        if
        (
            7
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new FlowRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        // Needs nine arguments. The address goes through UriBuilder, which supplies a default
        // scheme when none is given. UseSsl comes from comparing the scheme to a fixed resource
        // string. int.Parse throws if the port or version is not numeric.
        if
        (
            1
            ==
            routeType
        )
        {
            if
            (
                args.Length
                >=
                9
            )
            {
                Uri
                    address =
                        new
                        UriBuilder(
                            args[4]
                        )
                        .Uri;
                UrlRoute route;

                route =
                    new UrlRoute
                    {
                        Name =
                            args[2],
                        Id =
                            TextUtils.RandomIds.Generate(),
                        Host =
                            Extensions.GetHostAuthority(
                                address
                            ),
                        Login =
                            args[5]
                    };
                route.Password =
                    args[6];
                route.Port =
                    int.Parse(
                        args[7]
                    );
                route.Version =
                    int.Parse(
                        args[8]
                    );
                route.UseSsl =
                    ResourceLookup.LookupString(30775)
                    !=
                    address.Scheme;
                return
                    route;
            }
        }
        if
        (
            2
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new ProxyRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        if
        (
            3
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new PatternRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        if
        (
            33
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new StreamRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        if
        (
            8
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new ListRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Login =
                        args[4],
                    Password =
                        args[5]
                };
        }
        // Types 4 and 5 need only the four arguments Execute has already checked.
        if
        (
            4
            ==
            routeType
        )
        {
            return
                new SimpleRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate()
                }
                ;
        }
        // With seven or more arguments, args[5] is the prefix and args[6] the target filter. With
        // exactly six, args[5] is the target filter and the prefix is null. The target must match
        // exactly one existing entry.
        if
        (
            44
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            BatchItem target;

            if
            (
                !
                TryGetSingleRoute(
                    args.Length
                    >
                    6
                        ? args[6]
                        : args[5],
                    out target
                )
            )
            {
                return
                    null;
            }
            return
                new FilterRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    Pattern =
                        args[4],
                    Prefix =
                        args.Length
                        >
                        6
                            ? args[5]
                            : null
                        ,
                    TargetId =
                        target.Id
                };
        }
        if
        (
            5
            ==
            routeType
        )
        {
            return
                new ConfigRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate()
                }
                ;
        }
        // SourcePath comes from args[4] and ProfileName from args[5].
        if
        (
            6
            ==
            routeType
            &&
            args.Length
            >=
            6
        )
        {
            return
                new ExtendedRoute
                {
                    Name =
                        args[2],
                    Id =
                        TextUtils.RandomIds.Generate(),
                    SourcePath =
                        args[4],
                    ProfileName =
                        args[5]
                }
                ;
        }
        return
            null;
    }
}
