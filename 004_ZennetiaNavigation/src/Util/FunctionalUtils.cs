/*
 * Fluent extension helpers for any value: Tee runs a side effect and returns the same value, Map
 * transforms it, and When applies fn only when the predicate holds and otherwise returns the value
 * unchanged.
 */
using System;

namespace Zennetia.Navigation.Util
{
    public static class FunctionalUtils
    {
        public static T Tee<T>(this T @this, Action<T> action)
        {
            action(@this);
            return @this;
        }

        public static TResult Map<TSource, TResult>(this TSource @this, Func<TSource, TResult> fn)
        {
            return fn(@this);
        }

        public static T When<T>(this T @this, Func<T, bool> predicate, Func<T, T> fn)
        {
            return predicate(@this) ? fn(@this) : @this;
        }
    }
}
