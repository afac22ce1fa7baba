/*
 * Static helpers that turn a dictionary into lookup delegates, run an action over a sequence,
 * format lists as bracketed text and copy entries between non-generic dictionaries. The delegates
 * from FuncContainsKey and FuncFromDict capture the dictionary itself, so later changes to it show
 * up in later calls.
 */
using System.Collections;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Zennetia.Navigation.Util
{
    public static class CollectionUtils
    {
        public static Func<K, bool> FuncContainsKey<K, V>(IDictionary<K, V> dict)
        {
            return key => dict.ContainsKey(key);
        }

        public static Func<K, V> FuncFromDict<K, V>(IDictionary<K, V> dict)
        {
            return key =>
            {
                // A missing key yields default(V), such as null for reference types or 0 for int,
                // instead of throwing.
                if (!dict.ContainsKey(key))
                {
                    return default(V);
                }

                return dict[key];
            };
        }

        /// <summary>Runs the action on each item, in order.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static string Dump<T>(this List<T> list)
        {
            return "["+string.Join(",", list)+"]";
        }

        public static string Dump<T>(this ImmutableList<T> list)
        {
            return "["+string.Join(",", list)+"]";
        }

        /// <summary>
        /// Every key of source is written into dest through the indexer, so a key already in dest
        /// is overwritten with the source value.
        /// </summary>
        public static void AddAllBang(this IDictionary dest, IDictionary source)
        {
            source.Keys.Cast<object>()
                .ForEach(y =>
                {
                    dest[y] = source[y];
                });
        }
    }
}
