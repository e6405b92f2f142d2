/*
 * Builds a string-to-integer count table from text through the static Parse factory, since the
 * constructor is private.
 */
using System;
using System.Collections.Generic;



sealed class CounterMap
{
	Dictionary<string, int> counts = new Dictionary<string, int>();

	CounterMap() { }

	public static CounterMap Parse(string text)
	{
		string[] entries = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		Dictionary<string, int> value = new Dictionary<string, int>();

		for (int i = 0; i < entries.Length; ++i)
		{
			// Empty pieces are dropped, so "a:1;;b:2" gives a=1 and b=2, while "c" alone is
			// skipped. A repeated name makes Add throw.
			string[] parts = entries[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 1)
				value.Add(parts[0], int.Parse(parts[1]));
		}
		return new CounterMap { counts = value };
	}
	
	private static readonly Lazy<CounterMap> defaultInstance = new Lazy<CounterMap>(() => new CounterMap());
}
