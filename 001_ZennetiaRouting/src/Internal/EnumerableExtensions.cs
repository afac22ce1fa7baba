/*
 * Sequence helpers: dropping the last element lazily, set-based containment checks, and an ordered
 * equality test for non-generic sequences. The containment checks rely on Intersect, which
 * compares with the default equality comparer and yields each shared value once.
 */
namespace Zennetia.Routing.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Collections;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Lags one element behind: each element is held until a later one arrives, so [a, b, c]
        /// yields a and b, and an empty or one-element source yields nothing. The source is
        /// enumerated once.
        /// </summary>
        public static IEnumerable<T> TakeAllExceptLast<T>(this IEnumerable<T> source)
        {
            // Despite its name, this flag means that an element is being held.
            bool first = false;
            T element = default(T);

            foreach (var _element in source)
            {
                if (first)
                {
                    yield return element;
                }
                element = _element;
                first = true;
            }
        }

        /// <summary>
        /// True when both sequences have the same count and every element of second occurs in
        /// first: [1, 2] against [2, 1] matches, [1, 2] against [1, 3] does not. Since Intersect
        /// yields distinct values, a second sequence with a repeated value never matches.
        /// </summary>
        public static bool ContainsExactly<T>(this IEnumerable<T> first, IEnumerable<T> second) =>
            first.Intersect(second).Count() == second.Count() && first.Count() == second.Count();

        public static bool ContainsExactly<T>(this IEnumerable<T> first, params T[] second) =>
            first.ContainsExactly((IEnumerable<T>)second);

        /// <summary>
        /// True when the distinct shared values are at least as many as second's elements: [1, 2,
        /// 3] contains all of [3, 1].
        /// </summary>
        public static bool ContainsAllOf<T>(this IEnumerable<T> first, IEnumerable<T> second) =>
            first.Intersect(second).Count() >= second.Count();

        public static bool ContainsAllOf<T>(this IEnumerable<T> first, params T[] second) =>
            first.ContainsAllOf((IEnumerable<T>)second);

        /// <summary>
        /// A sequence is equal to another sequence when they both contain element that are equal in value and are on the same position.
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns>Returnss true if the sequence of <paramref name="first"/> is equal to the <paramref name="second"/>.</returns>
        public static bool SequenceEquals(this IEnumerable first, IEnumerable second)
        {
            // A null second sequence is never equal.
            if (second == null)
            {
                return false;
            }

            var firstEnumerator = first.GetEnumerator();
            var secondEnumerator = second.GetEnumerator();
            var firstHasNext = firstEnumerator.MoveNext();
            var secondHasNext = secondEnumerator.MoveNext();

            // Walks both in lockstep, comparing with object.Equals, so boxed values compare by
            // value.
            while (firstHasNext && secondHasNext)
            {
                if (!Equals(firstEnumerator.Current, secondEnumerator.Current))
                {
                    return false;
                }
                firstHasNext = firstEnumerator.MoveNext();
                secondHasNext = secondEnumerator.MoveNext();
            }

            // With all compared items equal, the result depends on both running out together: [1,
            // 2] against [1, 2, 3] gives false.
            return firstHasNext == secondHasNext;
        }
    }
}
