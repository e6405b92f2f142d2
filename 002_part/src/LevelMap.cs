/*
 * Provides one lazily and thread-safely created lookup from levels 2 and 4 to looked-up strings,
 * passing -1 and null as the base's other arguments.
 */
using System;
using System.Collections.Generic;

internal sealed class LevelMap : StrictLookup<int>
{
    public static LevelMap Instance => _Instance.Value;

    private LevelMap() : base(new Dictionary<int, string>
    {
        {2, ResourceLookup.LookupString(17247)},
        {4, ResourceLookup.LookupString(19294)}
    }, -1, null)
    {
    }

    private static readonly Lazy<LevelMap>
        _Instance = new Lazy<LevelMap>(() => new LevelMap(), true);
}
