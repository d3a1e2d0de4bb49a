// Stand-in for the engine's bundled LINQ namespace UniLinq: the operators the game calls, forwarded to System.Linq.
using System;
using System.Collections;
using System.Collections.Generic;
using L = System.Linq.Enumerable;

namespace UniLinq
{
	public static class Enumerable
	{
		public static bool All<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.All(s, p); }
		public static bool Any<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.Any(s, p); }
		public static IEnumerable<T> Cast<T>(this IEnumerable s) { return L.Cast<T>(s); }
		public static bool Contains<T>(this IEnumerable<T> s, T v) { return L.Contains(s, v); }
		public static int Count<T>(this IEnumerable<T> s) { return L.Count(s); }
		public static int Count<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.Count(s, p); }
		public static T First<T>(this IEnumerable<T> s) { return L.First(s); }
		public static T First<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.First(s, p); }
		public static T FirstOrDefault<T>(this IEnumerable<T> s) { return L.FirstOrDefault(s); }
		public static T FirstOrDefault<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.FirstOrDefault(s, p); }
		public static T Last<T>(this IEnumerable<T> s) { return L.Last(s); }
		public static T LastOrDefault<T>(this IEnumerable<T> s) { return L.LastOrDefault(s); }
		public static System.Linq.IOrderedEnumerable<T> OrderBy<T, K>(this IEnumerable<T> s, Func<T, K> k) { return L.OrderBy(s, k); }
		public static System.Linq.IOrderedEnumerable<T> OrderByDescending<T, K>(this IEnumerable<T> s, Func<T, K> k) { return L.OrderByDescending(s, k); }
		public static IEnumerable<R> Select<T, R>(this IEnumerable<T> s, Func<T, R> f) { return L.Select(s, f); }
		public static int Sum<T>(this IEnumerable<T> s, Func<T, int> f) { return L.Sum(s, f); }
		public static T[] ToArray<T>(this IEnumerable<T> s) { return L.ToArray(s); }
		public static List<T> ToList<T>(this IEnumerable<T> s) { return L.ToList(s); }
		public static IEnumerable<T> Union<T>(this IEnumerable<T> a, IEnumerable<T> b) { return L.Union(a, b); }
		public static IEnumerable<T> Where<T>(this IEnumerable<T> s, Func<T, bool> p) { return L.Where(s, p); }
	}
}
