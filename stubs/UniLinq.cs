// Stand-in for UniLinq, the engine's LINQ: hands on to System.Linq, and adds ForEach.
using System;
using System.Collections.Generic;

namespace UniLinq
{
	public static class Enumerable
	{
		public static bool Any<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.Any(source);
		}

		public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return System.Linq.Enumerable.All(source, predicate);
		}

		public static T FirstOrDefault<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.FirstOrDefault(source);
		}

		public static T Single<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return System.Linq.Enumerable.Single(source, predicate);
		}

		public static List<T> ToList<T>(this IEnumerable<T> source)
		{
			return System.Linq.Enumerable.ToList(source);
		}

		public static IEnumerable<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return System.Linq.Enumerable.Where(source, predicate);
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}
	}
}
