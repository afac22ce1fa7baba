/*
 * Defines how each kind of routing cost is stored in a binary record: every kind is a singleton
 * subclass of CostType with a one-character header flag, a 4-byte width and read/write routines.
 * FromFlags turns a header's flags into an ordered array of kinds, and GetBinarySize sums their
 * widths. Each kind's ReadValueIntoCost fills its own field of a shared ContractionHierarchy.Cost.
 * Equality and hashing depend only on the concrete type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internal.Routing;
using ContractionHierarchy = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    [Serializable]
    public abstract class CostType
    {
        /// <summary>
        /// Static initializers run in textual order, so these four must stay above Default; its
        /// FromFlags call reads their HeaderFlag and would meet null fields if Default came first.
        /// </summary>
        public static readonly CostTypeTime Time = new CostTypeTime();
        public static readonly CostTypePenalty Penalty = new CostTypePenalty();
        public static readonly CostTypeDistance Distance = new CostTypeDistance();
        public static readonly CostTypeAbstract Abstract = new CostTypeAbstract();
        /// <remarks>
        /// Order of elements should not be changed, it is associated with persistent user data
        /// </remarks>
        public static readonly CostType[] Default = FromFlags(new char[] { 'D', 'T', 'A' });

        /// <summary>
        /// Bytes one value of this kind takes in a record.
        /// </summary>
        internal abstract int BinarySize { get; }
        internal abstract char HeaderFlag { get; }

        internal abstract void ReadValueIntoCost(BinaryReader reader, ref ContractionHierarchy.Cost cost);
        [Unobfuscated]
        internal abstract void WriteValueToStream<T>(BinaryWriter writer, T value);

        public CostType()
        {
        }

        /// <summary>
        /// Kinds are equal when they share a concrete type, so separately constructed or
        /// deserialized instances still match the static singletons.
        /// </summary>
        public override bool Equals(object costType)
        {
            return costType != null && GetType() == costType.GetType();
        }

        /// <summary>
        /// Returns a very stable hash code for each child type (because they're singletons)
        /// </summary>
        public override int GetHashCode()
        {
            // Gives each known kind a fixed number consistent with Equals; a new subclass must be
            // added here or this throws.
            var t = GetType();
            if (t == typeof(CostTypeDistance))
            {
                return 0;
            }
            if (t == typeof(CostTypeTime))
            {
                return 1;
            }
            if (t == typeof(CostTypePenalty))
            {
                return 2;
            }
            if (t == typeof(CostTypeAbstract))
            {
                return 3;
            }
            throw new InvalidOperationException("BUG: Someone extended the CostType class without updating CostType.GetHashCode!");
        }

        /// <summary>
        /// Sums the widths in order; for Default (D, T, A) this is 4 + 4 + 4 = 12, and an empty
        /// array gives 0.
        /// </summary>
        public static int GetBinarySize(CostType[] costTypes)
        {
            var ret = 0;
            foreach (var ct in costTypes)
            {
                ret += ct.BinarySize;
            }
            return ret;
        }

        /// <summary>
        /// Keeps the flags' order; unmatched flags are skipped without error and duplicates repeat,
        /// e.g. {'T','X','T'} gives [Time, Time].
        /// </summary>
        public static CostType[] FromFlags(char[] format)
        {
            var costTypes = new List<CostType>();
            foreach (var flag in format)
            {
                if (flag == CostType.Distance.HeaderFlag)
                {
                    costTypes.Add(CostType.Distance);
                }
                else if (flag == CostType.Time.HeaderFlag)
                {
                    costTypes.Add(CostType.Time);
                }
                else if (flag == CostType.Penalty.HeaderFlag)
                {
                    costTypes.Add(CostType.Penalty);
                }
                else if (flag == CostType.Abstract.HeaderFlag)
                {
                    costTypes.Add(CostType.Abstract);
                }
            }
            return costTypes.ToArray();
        }

    }

    [Serializable]
    public class CostTypeAbstract : CostType
    {

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'A'; }
        }

        internal CostTypeAbstract()
        {
        }

        internal override void ReadValueIntoCost(BinaryReader reader, ref ContractionHierarchy.Cost cost)
        {
            cost.RawCost = Convert.ToUInt64(reader.ReadUInt32());
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            writer.Write(Convert.ToUInt32(value));
        }
    }

    [Serializable]
    public class CostTypeDistance : CostType
    {

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'D'; }
        }

        internal CostTypeDistance()
        {
        }

        internal override void ReadValueIntoCost(BinaryReader reader, ref ContractionHierarchy.Cost cost)
        {
            // The stored value is a whole unsigned 32-bit number widened to double, so no fraction
            // of a meter survives a round trip.
            cost.DistanceMeters = Convert.ToDouble(reader.ReadUInt32());
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            // Convert.ToUInt32 rounds fractional input to the nearest integer and throws
            // OverflowException for negative values or values above uint.MaxValue.
            writer.Write(Convert.ToUInt32(value));
        }
    }

    [Serializable]
    public class CostTypeTime : CostType
    {

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'T'; }
        }

        internal CostTypeTime()
        {
        }

        internal override void ReadValueIntoCost(BinaryReader reader, ref ContractionHierarchy.Cost cost)
        {
            // Stored as a 4-byte float, so values keep only single precision (about seven
            // significant digits) even though the field is a double.
            cost.TimeSeconds = Convert.ToDouble(reader.ReadSingle());
        }


        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            writer.Write(Convert.ToSingle(value));
        }
    }
}
