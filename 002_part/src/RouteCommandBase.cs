using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shared tables and entry lookups for the route subcommands. Field numbers mean the same thing in
/// FieldHelp, RouteFields and FieldNames.
/// </summary>
abstract class RouteCommandBase : CommandBase
{
    /// <summary>
    /// Per-field help text, keyed by field number from 1 to 11. PrintRoute indexes this directly
    /// for each field of a type.
    /// </summary>
    protected static readonly Dictionary<int, string> FieldHelp =
        new Dictionary<int, string>
        {
            {
                1,
                ResourceLookup.LookupString(32234)
            },
            {
                2,
                ResourceLookup.LookupString(32099)
            },
            {
                3,
                ResourceLookup.LookupString(32417)
            },
            {
                4,
                ResourceLookup.LookupString(32310)
            },
            {
                5,
                ResourceLookup.LookupString(17799)
                +
                string.Format(
                    ResourceLookup.LookupString(17804),
                    0,
                    ModeMap.Instance[0]
                )
                +
                ResourceLookup.LookupString(17913)
                +
                string.Format(
                    ResourceLookup.LookupString(17890),
                    1,
                    ModeMap.Instance[1]
                )
            },
            {
                6,
                ResourceLookup.LookupString(17902)
            },
            {
                7,
                ResourceLookup.LookupString(17770)
            },
            {
                8,
                ResourceLookup.LookupString(18174)
            },
            {
                9,
                ResourceLookup.LookupString(17929)
            },
            {
                10,
                ResourceLookup.LookupString(18322)
            },
            {
                11,
                ResourceLookup.LookupString(18420)
            }
        };

    /// <summary>
    /// Maps each route type to the field numbers it takes, in argument order. Types with equal
    /// arrays share one group in the table listing.
    /// </summary>
    protected static readonly Dictionary<int, int[]> RouteFields;

    static RouteCommandBase()
    {
        Dictionary<int, int[]> groups;

        groups = new Dictionary<int, int[]>();
        groups.Add(0, new[] { 1, 2 });
        groups.Add(7, new[] { 1, 2 });
        groups.Add(2, new[] { 1, 2 });
        groups.Add(3, new[] { 1, 2 });
        groups.Add(33, new[] { 1, 2 });
        groups.Add(8, new[] { 1, 2 });
        // Type 1's order matches BuildRoute's argument layout: host at args[4], then login,
        // password, port and version.
        groups.Add(1, new[] { 3, 1, 2, 4, 5 });
        // Types 4 and 5 list only field 12, and BuildRoute builds them from the name alone.
        groups.Add(4, new[] { 12 });
        groups.Add(5, new[] { 12 });
        groups.Add(44, new[] { 7, 8, 9 });
        groups.Add(6, new[] { 10, 11 });
        RouteFields = groups;
    }

    /// <summary>
    /// Same as FindRoutes, except it prints a message when nothing matches.
    /// </summary>
    public static bool TryGetRoutes(
    string filter,
    out BatchItem[] routes
) =>
    FindRoutes(
        filter,
        false,
        out routes
    )
    ;

    /// <summary>
    /// Returns true only when at least one entry matches. Routes is never null: it is an empty
    /// array when nothing arrives through Filtered. Quiet suppresses the no-match message.
    /// </summary>
    public static bool FindRoutes(
        string filter,
        bool quiet,
        out BatchItem[] routes
    )
    {
        BatchItem[] found = new BatchItem[0];

        // Found is read as soon as Run returns, so only items handed to Filtered before then are
        // counted.
        new FilterEntriesStep(filter)
        {
            Filtered = (object sender, BatchRequest request) =>
                found =
                request.Items
        }.Run()
        ;
        if (
            !found.Any()
            &&
            !quiet
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(24789)
                +
                filter
                +
                ResourceLookup.LookupString(24593)
            )
            ;
        }
        routes =
            found;

        return
            found.Any()
            ;
    }

    /// <summary>
    /// Succeeds only when exactly one entry matches, and route is null on every failure. The
    /// no-match case prints through TryGetRoutes and the several-matches case prints here.
    /// </summary>
    public static bool TryGetSingleRoute(
        string filter,
        out BatchItem route
    )
    {
        BatchItem[] found;

        route =
            null;
        if (
            !TryGetRoutes(
                filter,
                out found
            )
        )
        {
            return false;
        }
        if (
            Enumerable.Count(
                found
            )
            >
            1
        )
        {
            System.Console.WriteLine(
                ResourceLookup.LookupString(25041)
                +
                filter
                +
                ResourceLookup.LookupString(25207)
            )
            ;
            return false;
        }
        route =
            Enumerable.First(
                found
            )
            ;
        // The single match must also be non-null to count as a success.
        return
            null != route;
    }

    /// <summary>
    /// Field-number names. The 13 passed to the base is the value FindKey treats as no match; it is
    /// one past the last key.
    /// </summary>
    internal class FieldNames :
        StrictLookup<int>
    {
        static readonly Lazy<FieldNames>
            lazyInstance =
            new Lazy<FieldNames>(
                () =>
                    new
                    FieldNames()
            )
            ;

        public static FieldNames Instance =>
            lazyInstance.Value
            ;

        private FieldNames()
            : base(
                new Dictionary<int, string>
                {
                    {
                        0,
                        ResourceLookup.LookupString(24812)
                    },
                    {
                        1,
                        ResourceLookup.LookupString(28318)
                    },
                    {
                        2,
                        ResourceLookup.LookupString(28296)
                    },
                    {
                        3,
                        ResourceLookup.LookupString(28414)
                    },
                    {
                        4,
                        ResourceLookup.LookupString(28392)
                    },
                    {
                        5,
                        ResourceLookup.LookupString(28382)
                    },
                    {
                        6,
                        ResourceLookup.LookupString(28367)
                    },
                    {
                        7,
                        ResourceLookup.LookupString(28218)
                    },
                    {
                        8,
                        ResourceLookup.LookupString(28195)
                    },
                    {
                        9,
                        ResourceLookup.LookupString(28205)
                    },
                    {
                        10,
                        ResourceLookup.LookupString(28188)
                    },
                    {
                        11,
                        ResourceLookup.LookupString(28173)
                    },
                    {
                        12,
                        ResourceLookup.LookupString(28266)
                    }
                },
                13,
                null
            )
        {
        }

        /// <summary>
        /// On a miss, tries again with the name wrapped in two fixed resource strings. If that also
        /// fails, 13 comes back.
        /// </summary>
        public override int FindKey(
            string name
        )
        {
            int key;

            key =
                base.FindKey(
                    name
                )
                ;
            if (
                13
                ==
                key
            )
            {
                key =
                    base.FindKey(
                        ResourceLookup.LookupString(28596)
                        +
                        name
                        +
                        ResourceLookup.LookupString(28602)
                    )
                    ;
            }
            return
                key;
        }
    }

    /// <summary>
    /// Compares sets rather than sequences, so {1,2} equals {2,1}. The hash is the sum of element
    /// hashes, which ignores order as well. For example, {1,2} hashes to 3.
    /// </summary>
    internal class IntArrayComparer :
    IEqualityComparer<int[]>
    {
        public bool Equals(
            int[]
            first,
            int[]
            second
        ) =>
            first.Length
            ==
            second.Length
            &&
            Enumerable.Count(
                Enumerable.Intersect(
                    first,
                    second
                )
            )
            ==
            first.Length
            ;

        public int GetHashCode(
            int[]
            values
        ) =>
            Enumerable.Sum(
                from
                    value
                in
            values
                select
                    value.GetHashCode()
            )
            ;
    }
}
