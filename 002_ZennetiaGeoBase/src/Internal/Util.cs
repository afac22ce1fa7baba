/*
 * Packs and unpacks small unsigned fields inside an int. A BitSection names a field by its lowest
 * bit and width, GetSection shifts the field down and masks it, SetSection clears and rewrites it,
 * and ToByteArray emits the low bytes in big-endian order. Bit is a one-bit BitSection used for
 * flags.
 */
using System;

namespace Zennetia.GeoBase.Internal
{
    static class BitUtil
    {
        public static int GetSection(int number, BitSection section)
        {
            var mask = NumBitsToMask(section.NumBits);
            return (number >> section.Offset) & mask;
        }

        public static bool GetBoolSection(int number, BitSection section)
            => AsBool(GetSection(number, section));

        /// <summary>
        /// Clears the section before ORing, so rewriting a field replaces its old value. The value
        /// itself is not masked and must fit in NumBits bits.
        /// </summary>
        public static int SetSection(int originalNumber, int value, BitSection section)
        {
            var mask = NumBitsToMask(section.NumBits);
            var maskInPlace = mask << section.Offset;
            return (originalNumber & ~maskInPlace) | (value << section.Offset);
        }

        public static int SetBoolSection(int originalNumber, bool value, BitSection section)
            => SetSection(originalNumber, AsInt(value), section);

        /// <summary>
        /// Example: 0x00ABCDEF with length 3 gives AB CD EF, and the result is big-endian on any
        /// host.
        /// </summary>
        public static byte[] ToByteArray(int blockValue, int length)
        {
            var bytes = BitConverter.GetBytes(blockValue);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            bytes = Slice(bytes, 4 - length, 4);
            return bytes;
        }

        /// <summary>
        /// numBits 3 gives 0b111, which is 7.
        /// </summary>
        static int NumBitsToMask(int numBits)
        {
            return (1 << numBits) - 1;
        }

        static T[] Slice<T>(T[] array, int startIndexIncl, int endIndexExcl)
        {
            var size = endIndexExcl - startIndexIncl;
            var result = new T[size];
            for (var i = 0; i < size; ++i)
            {
                result[i] = array[i + startIndexIncl];
            }

            return result;
        }

        static int AsInt(bool value) => value ? 1 : 0;

        static bool AsBool(int value) => value != 0;
    }

    class BitSection
    {
        public readonly int Offset;
        public readonly int NumBits;

        public BitSection(int offset, int numBits)
        {
            Offset = offset;
            NumBits = numBits;
        }
    }

    class Bit : BitSection
    {
        public Bit(int offset) : base(offset, 1)
        {
        }
    }
}
