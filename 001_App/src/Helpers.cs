using System;

namespace App
{
	internal sealed class Helpers
	{
		internal static class IdGenerator
		{
			public static string Create()
			{
				// The first 8 characters of a GUID string are hex digits only, for example
				// "3f2a9c1b".
				return Guid.NewGuid().ToString().Substring(0, 8);
			}
		}

		internal static class PrefixTrimmer
		{
			/// <summary>
			/// Strips at most one known prefix, checked in this order, ignoring case. Null or empty
			/// input is returned unchanged.
			/// </summary>
			public static string TrimPrefix(string value)
			{
				if (string.IsNullOrEmpty(value))
				{
					return value;
				}
				if (value.StartsWith("nap://", StringComparison.InvariantCultureIgnoreCase))
				{
					return value.Substring("nap://".Length);
				}
				if (value.StartsWith(StringTable.cak(24950), StringComparison.InvariantCultureIgnoreCase))
				{
					return value.Substring(StringTable.cak(24950).Length);
				}
				if (value.StartsWith(StringTable.cak(24833), StringComparison.InvariantCultureIgnoreCase))
				{
					return value.Substring(StringTable.cak(24833).Length);
				}
				if (value.StartsWith(StringTable.cak(24839), StringComparison.InvariantCultureIgnoreCase))
				{
					return value.Substring(StringTable.cak(24839).Length);
				}
				return value;
			}
		}
	}
}
