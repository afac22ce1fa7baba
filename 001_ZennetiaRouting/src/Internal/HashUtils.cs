/*
 * Null-tolerant hash helpers. Values and collections map to nullable hashes, and CombineHashCodes
 * folds them by rotating the running hash left five bits and XORing in the next one, with null
 * counted as 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zennetia.Routing.Internal
{
    internal static class HashUtils
    {
        public static int? GetHashCode(object o)
        {
            return o?.GetHashCode();
        }

        /// <summary>
        /// A null or empty collection gives null; otherwise each element's hash is combined in
        /// order.
        /// </summary>
        public static int? GetHashCode<T>(IEnumerable<T> collection)
        {
            // ReSharper disable PossibleMultipleEnumeration
            if (collection == null
                || collection.Count() == 0)
                return null;
            var collectionOfHashes = collection.Select(o => GetHashCode(o));
            return CombineHashCodes(collectionOfHashes.First(), collectionOfHashes.Skip(1).ToArray());
            // ReSharper restore PossibleMultipleEnumeration
        }

        private static int HashShift = 5;

        public static int CombineHashCodes(int? firstHash, params int?[] restHashes)
        {
            int hash = firstHash ?? 0;
            if (restHashes == null)
                return hash;
            foreach (int? restHash in restHashes)
            {
                int hashCode = restHash ?? 0;
                // Example: combining 1 and 2 rotates 1 left by 5 to get 32, then 32 ^ 2 = 34.
                hash = ShiftAndWrap(hash, HashShift) ^ hashCode;
            }
            return hash;
        }

        /// <summary>
        /// Rotates left by pos bits. The byte round trip reinterprets the int as unsigned, so the
        /// right shift brings in zeros rather than copies of the sign bit.
        /// </summary>
        private static int ShiftAndWrap(int value, int pos)
        {
            pos = pos & 31;
            var u = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            // When pos is 0 the shift count 32 is masked to 0, so wrapped equals u and the value
            // comes back unchanged.
            uint wrapped = u >> (32 - pos);
            return BitConverter.ToInt32(BitConverter.GetBytes((u << pos) | wrapped), 0);
        }
    }
}
