using System;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// String-valued lookup that can throw on misses and match values case-insensitively.
	/// </summary>
	internal class StrictLookup<TKey> : BidirectionalMap<TKey, string>
	{
		public bool ThrowOnMissing;

		public StrictLookup(Dictionary<TKey, string> entries, TKey defaultKey, string defaultValue)
			: base(entries, defaultKey, defaultValue)
		{
		}

		public bool IgnoreCase;

		public override string GetValue(TKey key)
		{
			if (!entries.ContainsKey(key) && ThrowOnMissing)
			{
				throw new Exception(string.Format("Key not found in dictionary: {0}", key));
			}
			return base.GetValue(key);
		}

		public override TKey GetKey(string value)
		{
			// On the case-sensitive path, ThrowOnMissing is not checked and defaultKey is
			// returned.
			if (!IgnoreCase)
			{
				return base.GetKey(value);
			}
			foreach (KeyValuePair<TKey, string> current in entries)
			{
				if (current.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase))
				{
					return current.Key;
				}
			}
			if (ThrowOnMissing)
			{
				throw new Exception("Value not found in dictionary: " + value);
			}
			return defaultKey;
		}
	}
}
