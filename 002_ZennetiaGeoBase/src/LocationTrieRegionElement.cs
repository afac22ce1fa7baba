/*
 * Wraps one region record from RegionFileReader as a RegionElement of the drill-down geocoder,
 * taking its offset, level, name, parent offset, bounding box and neighbour offsets; the
 * neighbour-inclusive box is left for others to set.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase
{
    internal class LocationTrieRegionElement : RegionElement
    {
        internal LocationTrieRegionElement(IndividualDrillDownGeoCoder owner, RegionFileReader.Region region)
            : base(owner)
        {
            Id = (int)region.Offset;
            Level = region.Level;
            Displayname = region.Name;
            ParentID = (int) region.ParentOffset;
            SourceBoundingBox = region.BoundingBox;
            NeighbourOffsets = region.NeighbourOffsets;
        }

        internal BoundingBox SourceBoundingBox { get; private set; }

        internal List<uint> NeighbourOffsets { get; private set; }

        /// <summary>
        /// Only this property has a non-private setter.
        /// </summary>
        internal BoundingBox BoundingBoxWithNeighbours { get; set; }
        
    }
}
