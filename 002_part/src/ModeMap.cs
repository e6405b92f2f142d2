/*
 * Same shape as LevelMap, for modes 0 and 1: one lazily built, thread-safe instance, with -1 and
 * null passed to the base.
 */
using System;
using System.Collections.Generic;

internal sealed class ModeMap : StrictLookup<int>
{
    public static ModeMap Instance => _Instance.Value;

    private ModeMap() : base(new Dictionary<int, string>()
    {
        {0, ResourceLookup.LookupString(17289)},
        {1, ResourceLookup.LookupString(17396)},
    }, -1, null)
    {
    }

    private static readonly Lazy<ModeMap> _Instance = new Lazy<ModeMap>(() => new ModeMap(), true);
}
