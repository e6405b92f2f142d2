using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// Two-way lookup over one dictionary. A miss returns the stored default key or value instead
	/// of throwing.
	/// </summary>
	internal class BidirectionalMap<TKey, TValue>
	{
		protected readonly Dictionary<TKey, TValue> entries;

		protected readonly TKey defaultKey;

		protected readonly TValue defaultValue;

		public TValue this[TKey key]
		{
			get
			{
				return GetValue(key);
			}
		}

		public TKey this[TValue value]
		{
			get
			{
				return GetKey(value);
			}
		}

		public BidirectionalMap(Dictionary<TKey, TValue> entries, TKey defaultKey, TValue defaultValue)
		{
			this.entries = entries;
			this.defaultKey = defaultKey;
			this.defaultValue = defaultValue;
		}

		public virtual TValue GetValue(TKey key)
		{
			if (!entries.ContainsKey(key))
			{
				return defaultValue;
			}
			return entries[key];
		}

		/// <summary>
		/// Linear scan. With duplicate values, the first match in enumeration order wins. A null
		/// value in the dictionary throws on Equals.
		/// </summary>
		public virtual TKey GetKey(TValue value)
		{
			foreach (KeyValuePair<TKey, TValue> current in entries)
			{
				if (current.Value.Equals(value))
				{
					return current.Key;
				}
			}
			return defaultKey;
		}
	}
}
