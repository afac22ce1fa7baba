using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Zennetia.Routing.Internal;
using System.Linq;

namespace Zennetia.Routing
{
    /// <summary>
    ///     A read-only resolvable value.
    /// </summary>
    public class Resolvable<T> : IResolvable<T>
    {
        /// <summary>
        /// Only meaningful when IsResolved is true. The unresolved constructor leaves it at
        /// default(T), and nothing ever reads it in that state.
        /// </summary>
        private readonly T _resolvedValue;

        #region Cosntructors

        /// <summary>
        ///     Initializes a Resolvable setting IsResolved to false.
        /// </summary>
        public Resolvable()
        {
            // An unresolved instance stays unresolved for its whole life because IsResolved is
            // get-only.
            IsResolved = false;
            _resolvedValue = default(T);
        }

        /// <summary>
        ///     Initializes a Resolvable setting IsResolved to true.
        /// </summary>
        public Resolvable(T value)
        {
            // A null value still counts as resolved, so callers must test IsResolved and not the
            // value to tell "not given" from "given as null".
            IsResolved = true;
            _resolvedValue = value;
        }

        #endregion

        #region IResolvable<T> Members

        /// <summary>
        ///     Indicates whether the request values been resolved.
        /// </summary>
        public bool IsResolved { get; }

        /// <summary>
        ///     Gets the resolved value.
        /// </summary>
        /// <exception cref="NotResolvedException">
        ///     Thrown when the value has not been resolved.
        /// </exception>
        public T ResolvedValue
        {
            get
            {
                // Reading this when unresolved throws. Use GetResolvedValueOrDefault when an
                // unresolved value is expected.
                if (IsResolved)
                    return _resolvedValue;

                throw new NotResolvedException();
            }
        }

        /// <summary>
        ///     Get the resolved value or default if not resolved.
        /// </summary>
        public T GetResolvedValueOrDefault(T defaultValue)
        {
            // The fallback is used only when unresolved. A resolved value that happens to be
            // default(T) is still returned as it is.
            return IsResolved ? ResolvedValue : defaultValue;
        }

        #endregion

        /// <summary>
        ///     Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj"> The <see cref="System.Object" /> to compare with this instance. </param>
        /// <returns>
        ///     <c> true </c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c> false </c> .
        /// </returns>
        public override bool Equals(object obj)
        {
            // The exact runtime type must match, so a subclass instance is never equal to a plain
            // Resolvable<T> holding the same value.
            return obj != null && GetType() == obj.GetType() && Equals((Resolvable<T>) obj);
        }

        /// <summary>
        ///     Determines whether the specified ReadOnlyRequestValue is equal to this instance.
        /// </summary>
        /// <param name="obj"> The ReadOnlyRequestValue <see cref="Resolvable<T>" /> to compare with this instance. </param>
        /// <returns> A <see cref="System.Boolean" /> indicating equality. </returns>
        public bool Equals(Resolvable<T> obj)
        {
            // Two unresolved instances compare equal only if their stored values also match, and
            // both hold default(T).
            if (obj == null)
            {
                return false;
            }
            if (IsResolved != obj.IsResolved)
            {
                return false;
            }

            // Enumerable values are compared element by element, so two separate lists with the
            // same items are equal.
            var resolveableEnumerable = _resolvedValue as IEnumerable;

            if (resolveableEnumerable != null)
            {
                return resolveableEnumerable.SequenceEquals(obj._resolvedValue as IEnumerable);
            }
            // The static object.Equals handles a null on either side, so resolved nulls compare
            // equal.
            return Equals(_resolvedValue, obj._resolvedValue);
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns> A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        public override int GetHashCode()
        {
            // IsResolved is part of the hash, which keeps it consistent with Equals rejecting a
            // resolved/unresolved pair.
            return HashUtils.CombineHashCodes(HashUtils.GetHashCode(IsResolved), HashUtils.GetHashCode(_resolvedValue));
        }

        /// <summary>
        ///     Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (IsResolved)
            {
                // A string is IEnumerable, so a resolved string prints as its characters. For
                // example "ab" gives "String: [a, b, ]".
                var resolveableEnumerable = ResolvedValue as IEnumerable;

                if (resolveableEnumerable != null)
                {
                    var sb = new StringBuilder();
                    sb.Append(typeof (T).Name).Append(": [");
                    foreach (var item in resolveableEnumerable)
                    {
                        // Every item, including the last, is followed by ", ", so the output ends
                        // with ", ]".
                        sb.Append(item.ToString()).Append(", ");
                    }
                    sb.Append("]");
                    return sb.ToString();
                }

                return string.Format("{0}: {1}", typeof (T).Name, ResolvedValue);
            }
            // Only the type name is shown, because no value exists to print.
            return string.Format("{0}: Not resolved", typeof (T).Name);
        }
    }

    /// <summary>
    ///     Factory to create Resolvables.
    /// </summary>
    public static class Resolvable
    {
        /// <summary>
        ///     Creates a Resolvable with IsResolved = true, where Equals is false if the contained value is different.
        /// </summary>
        public static Resolvable<T> Create<T>(T value)
        {
            // The overload is chosen by argument count: passing a value gives a resolved instance
            // and passing none gives an unresolved one.
            return new Resolvable<T>(value);
        }

        /// <summary>
        ///     Creates an unresolved Resolvable of the given type.
        /// </summary>
        public static Resolvable<T> Create<T>()
        {
            return new Resolvable<T>();
        }

        /// <summary>
        ///     Creates a resolved Resolvable holding the given collection.
        /// </summary>
        public static Resolvable<IEnumerable<T>> CreateEnumerable<T>(IEnumerable<T> collection)
        {
            // Fixes T as IEnumerable<T>, so the result can be assigned to properties typed as
            // IResolvable<IEnumerable<T>>.
            return new Resolvable<IEnumerable<T>>(collection);
        }
    }
}
