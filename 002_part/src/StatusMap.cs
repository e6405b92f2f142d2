/*
 * Provides one lazily created lookup between status codes 0 to 12 and looked-up strings, with 13
 * and null passed to the base. FindKey uppercases its input and sends one special string to code 3
 * before the base lookup. Names lists the strings for DefaultCodes in that array's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class StatusMap : StrictLookup<int>
{
    private static readonly Lazy<StatusMap> _Instance = new Lazy<StatusMap>(() => new StatusMap(), true);

    private static int[] ReservedCodes = new[] { 4, 6, 12 };

    public static int[] AllowedCodes = new[] { 1, 2, 4, 5, 6, 7 };

    public static int[] DefaultCodes = new[] { 0, 1, 2, 4, 5, 6, 7 };

    public static StatusMap Instance => _Instance.Value;

    private StatusMap() : base(new Dictionary<int, string>
    {
        { 0, ResourceLookup.LookupString(17593) },
        { 1, ResourceLookup.LookupString(17578) },
        { 2, ResourceLookup.LookupString(17558) },
        { 3, ResourceLookup.LookupString(17565) },
        { 4, ResourceLookup.LookupString(17661) },
        { 5, ResourceLookup.LookupString(17637) },
        { 6, ResourceLookup.LookupString(17616) },
        { 7, ResourceLookup.LookupString(17629) },
        { 8, ResourceLookup.LookupString(17457) },
        { 9, ResourceLookup.LookupString(17434) },
        { 10, ResourceLookup.LookupString(17504) },
        { 11, ResourceLookup.LookupString(17513) },
        { 12, ResourceLookup.LookupString(17490) },
    }, 13, null)
    {
    }

    public override int FindKey(string key)
    {
        // key.ToUpper throws NullReferenceException on null, and the base always receives the
        // uppercased form.
        string xKey = key.ToUpper();
        if (ResourceLookup.LookupString(17494) == xKey) return 3;
        return base.FindKey(xKey);
    }

    /// <summary>
    /// Computed on each access: with DefaultCodes as shown, it yields seven strings for codes 0, 1,
    /// 2, 4, 5, 6 and 7, skipping 3.
    /// </summary>
    public static string[] Names => DefaultCodes.Select(i => Instance[i]).ToArray();
}
