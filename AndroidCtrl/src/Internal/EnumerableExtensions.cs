/*
 * Filters out null items, and empty strings for string sequences, optionally combined with a
 * caller test.
 */
using System;
using System.Collections.Generic;

namespace AndroidCtrl.Internal
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// This is a lazy iterator, so nothing runs until enumeration. A null source throws only
        /// when the result is first enumerated, not at the call.
        /// </summary>
        public static IEnumerable<string> WhereNotNullOrEmpty(this IEnumerable<string> source)
        {
            foreach (var item in source)
            {
                if (!string.IsNullOrEmpty(item)) yield return item;
            }
        }

        /// <summary>
        /// The predicate is called only for non-empty strings, so it never sees null or "".
        /// </summary>
        public static IEnumerable<string> WhereNotNullOrEmpty(this IEnumerable<string> source, Func<string, bool> predicate)
        {
            foreach (var item in source)
            {
                if (!string.IsNullOrEmpty(item) && predicate(item)) yield return item;
            }
        }

        public static IEnumerable<TSource> WhereNotNull<TSource>(this IEnumerable<TSource> source)
        {
            foreach (var item in source)
            {
                if (item != null) yield return item;
            }
        }

        /// <summary>
        /// Null items are skipped before the predicate runs, so the predicate needs no null guard.
        /// </summary>
        public static IEnumerable<TSource> WhereNotNull<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            foreach (var item in source)
            {
                if (item != null && predicate(item)) yield return item;
            }
        }
    }
}
