/*
 * Adds the penalty cost kind, header flag 'P', stored as a 4-byte unsigned integer read directly
 * into the cost's RawPenalty.
 */
using System;
using System.IO;
using Zennetia.GeoBase.Internal.Routing;
using ContractionHierarchy = Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    [Serializable]
    public class CostTypePenalty : CostType
    {

        internal override int BinarySize
        {
            get { return 4; }
        }

        internal override char HeaderFlag
        {
            get { return 'P'; }
        }

        internal CostTypePenalty()
        {
        }

        internal override void ReadValueIntoCost(BinaryReader reader, ref ContractionHierarchy.Cost cost)
        {
            cost.RawPenalty = reader.ReadUInt32();
        }

        internal override void WriteValueToStream<T>(BinaryWriter writer, T value)
        {
            // Convert.ToUInt32 rounds fractional input and throws OverflowException for negative
            // or too-large values.
            writer.Write(Convert.ToUInt32(value));
        }
    }
}
