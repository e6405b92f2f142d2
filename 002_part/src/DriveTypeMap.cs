/*
 * Provides one lazily created lookup between two drive types and looked-up strings, passing
 * DriveType.Unknown and null as the base's other arguments; the Lazy's true flag makes its
 * creation thread-safe.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class DriveTypeMap : StrictLookup<DriveType>
{
    public static DriveTypeMap Instance => _Instance.Value;

    private DriveTypeMap() : base(new Dictionary<DriveType, string>
    {
        { DriveType.Removable, ResourceLookup.LookupString(21991) },
        { DriveType.Network, ResourceLookup.LookupString(21997) }
    }, DriveType.Unknown, null)
    {
    }

    private static readonly Lazy<DriveTypeMap>
        _Instance = new Lazy<DriveTypeMap>(() => new DriveTypeMap(), true);
}
