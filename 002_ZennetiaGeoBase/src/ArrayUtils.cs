using System;
using System.Collections;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Array helpers in the manner of LINQ. The methods that build arrays return new ones and
	/// leave their inputs as they were; Find, FirstOrNull and LastOrNull give the default value
	/// when nothing matches.
	/// </summary>
	public static class ArrayUtils
	{
		public static TOut[] ConvertAll<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> converter)
		{
			var result = new List<TOut>();
			foreach (var item in items)
				result.Add(converter(item));
			return result.ToArray();
		}

		public static T[] FindAll<T>(this IEnumerable<T> items, Func<T, bool> match)
		{
			var result = new List<T>();
			foreach (var item in items)
				if (match(item))
					result.Add(item);
			return result.ToArray();
		}

		public static T Find<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			foreach (var item in items)
				if (match(item))
					return item;
			return default(T);
		}

		/// <summary>Index of the first match, or -1.</summary>
		public static int FindIndex<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			int i = 0;
			foreach (var item in items)
			{
				if (match(item))
					return i;
				i++;
			}
			return -1;
		}

		public static bool Any<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			return FindIndex(items, match) >= 0;
		}

		public static bool Exists<T>(this T[] items, Func<T, bool> match)
		{
			return FindIndex(items, match) >= 0;
		}

		public static bool Exists<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			return FindIndex(items, match) >= 0;
		}

		public static bool All<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			foreach (var item in items)
				if (!match(item))
					return false;
			return true;
		}

		public static int Count<T>(IEnumerable<T> items, Func<T, bool> match)
		{
			int count = 0;
			foreach (var item in items)
				if (match(item))
					count++;
			return count;
		}

		public static bool Contains<T>(IEnumerable<T> items, T value)
		{
			var comparer = EqualityComparer<T>.Default;
			foreach (var item in items)
				if (comparer.Equals(item, value))
					return true;
			return false;
		}

		/// <summary>True when the two share at least one element.</summary>
		public static bool Intersects<T>(IEnumerable<T> items1, IEnumerable<T> items2)
		{
			var set = new HashSet<T>(items2);
			foreach (var item in items1)
				if (set.Contains(item))
					return true;
			return false;
		}

		public static bool IsNullOrEmpty(this ICollection items)
		{
			return items == null || items.Count == 0;
		}

		/// <summary>Both null, or the same length with equal elements in order.</summary>
		public static bool AreEqual<T>(IList<T> items1, IList<T> items2)
		{
			if (items1 == null || items2 == null)
				return items1 == items2;
			if (items1.Count != items2.Count)
				return false;
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < items1.Count; i++)
				if (!comparer.Equals(items1[i], items2[i]))
					return false;
			return true;
		}

		public static bool Equals<T>(T[] items1, T[] items2)
		{
			return AreEqual(items1, items2);
		}

		/// <summary>The arrays one after another; null arrays count as empty.</summary>
		public static T[] Concat<T>(params T[][] arrays)
		{
			var result = new List<T>();
			foreach (var array in arrays)
				if (array != null)
					result.AddRange(array);
			return result.ToArray();
		}

		public static T[] Append<T>(T[] items, T item)
		{
			var result = new T[items == null ? 1 : items.Length + 1];
			if (items != null)
				Array.Copy(items, result, items.Length);
			result[result.Length - 1] = item;
			return result;
		}

		/// <summary>The item followed by the array.</summary>
		public static T[] Insert<T>(T item, T[] items)
		{
			return Concat(new[] { item }, items);
		}

		public static T[] RemoveAt<T>(T[] items, int index)
		{
			var result = new List<T>(items);
			result.RemoveAt(index);
			return result.ToArray();
		}

		/// <summary>Keeps the first item of each key, in order.</summary>
		public static T[] RemoveDuplicates<T, TKey>(T[] items, Func<T, TKey> key)
		{
			var seen = new HashSet<TKey>();
			var result = new List<T>();
			foreach (var item in items)
				if (seen.Add(key(item)))
					result.Add(item);
			return result.ToArray();
		}

		public static T[] Reverse<T>(IEnumerable<T> items)
		{
			var result = new List<T>(items).ToArray();
			Array.Reverse(result);
			return result;
		}

		public static T[] SubArray<T>(this T[] items, int start, int length)
		{
			var result = new T[length];
			Array.Copy(items, start, result, 0, length);
			return result;
		}

		public static T[] ToArray<T>(IEnumerable<T> items)
		{
			return new List<T>(items).ToArray();
		}

		public static IEnumerable<T> Take<T>(IEnumerable<T> items, int count)
		{
			foreach (var item in items)
			{
				if (count-- <= 0)
					yield break;
				yield return item;
			}
		}

		public static IEnumerable<T> Skip<T>(IEnumerable<T> items, int count)
		{
			foreach (var item in items)
				if (count-- <= 0)
					yield return item;
		}

		public static IEnumerable<T> Cast<T>(IEnumerable items)
		{
			foreach (var item in items)
				yield return (T)item;
		}

		public static void ForEach<T>(IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		/// <summary>Folds the items from the left; the default value for none.</summary>
		public static T Aggregate<T>(IEnumerable<T> items, Func<T, T, T> func)
		{
			bool first = true;
			T result = default(T);
			foreach (var item in items)
			{
				result = first ? item : func(result, item);
				first = false;
			}
			return result;
		}

		/// <summary>The smallest key; throws InvalidOperationException for no items.</summary>
		public static TKey Min<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			return Extreme(items, key, -1).Value;
		}

		public static TKey Max<T, TKey>(this T[] items, Func<T, TKey> key)
		{
			return Max((IEnumerable<T>)items, key);
		}

		public static TKey Max<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			return Extreme(items, key, 1).Value;
		}

		/// <summary>The first item with the smallest key; throws InvalidOperationException for no items.</summary>
		public static T MinBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			return Extreme(items, key, -1).Key;
		}

		static KeyValuePair<T, TKey> Extreme<T, TKey>(IEnumerable<T> items, Func<T, TKey> key, int sign)
		{
			var comparer = Comparer<TKey>.Default;
			bool found = false;
			var best = default(KeyValuePair<T, TKey>);
			foreach (var item in items)
			{
				var k = key(item);
				if (!found || comparer.Compare(k, best.Value) * sign > 0)
					best = new KeyValuePair<T, TKey>(item, k);
				found = true;
			}
			if (!found)
				throw new InvalidOperationException("The sequence holds no items.");
			return best;
		}

		/// <summary>A sorted copy in which equal items keep their order.</summary>
		public static List<T> StableSort<T>(IEnumerable<T> items, Comparison<T> comparison)
		{
			var indexed = new List<KeyValuePair<int, T>>();
			foreach (var item in items)
				indexed.Add(new KeyValuePair<int, T>(indexed.Count, item));
			indexed.Sort((a, b) =>
			{
				int c = comparison(a.Value, b.Value);
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			return new List<T>(ConvertAll(indexed, pair => pair.Value));
		}

		/// <summary>A copy sorted by key, equal keys keeping their order.</summary>
		public static T[] SortBy<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			var comparer = Comparer<TKey>.Default;
			return StableSort(items, (a, b) => comparer.Compare(key(a), key(b))).ToArray();
		}

		public static T FirstOrNull<T>(this IEnumerable<T> items) where T : class
		{
			if (items != null)
				foreach (var item in items)
					return item;
			return null;
		}

		public static T LastOrNull<T>(this T[] items) where T : class
		{
			return items == null || items.Length == 0 ? null : items[items.Length - 1];
		}

		/// <summary>The items without repeats, in the order they first appear.</summary>
		public static T[] Distinct<T>(this T[] items)
		{
			return Distinct(new List<T>(items));
		}

		/// <summary>The items without repeats, in the order they first appear.</summary>
		public static T[] Distinct<T>(this List<T> items)
		{
			var seen = new HashSet<T>();
			var result = new List<T>();
			foreach (var item in items)
				if (seen.Add(item))
					result.Add(item);
			return result.ToArray();
		}

		/// <summary>One result per index of the array, in index order.</summary>
		public static TOut[] ForeachIndexIn<T, TOut>(this T[] items, Func<int, TOut> converter)
		{
			var result = new TOut[items.Length];
			for (int i = 0; i < items.Length; i++)
				result[i] = converter(i);
			return result;
		}
	}
}
