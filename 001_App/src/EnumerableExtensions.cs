using System;
using System.Collections.Generic;

namespace App
{
	internal static class EnumerableExtensions
	{
		/// <summary>
		/// Runs eagerly and stops at the first exception from action.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source)
			{
				action(item);
			}
		}
	}
}
