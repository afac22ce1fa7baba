/*
 * Wraps a one-argument function so each distinct argument is computed once and later calls return
 * the stored result.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    static class Functional
    {
        public static Function<TResult, TArg> Memoize<TResult, TArg>(Function<TResult, TArg> function)
        {
            return Memoize(function, new Dictionary<TArg, TResult>());
        }

        /// <summary>
        /// Uses the given dictionary directly, so a caller can pre-fill or share it. Every computed
        /// result is stored and reused, including null or default values.
        /// </summary>
        public static Function<TResult, TArg> Memoize<TResult, TArg>(
            Function<TResult, TArg> function,
            IDictionary<TArg, TResult> cache)
        {
            return key =>
            {
                TResult result;
                if (!cache.TryGetValue(key, out result))
                {
                    result = function(key);
                    cache[key] = result;
                }
                return result;
            };
        }
    }
}
