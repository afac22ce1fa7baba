using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;
using System;

namespace Zennetia.GeoBase.Transactional
{
    /// <summary>
    /// Datatypes that can be stored in the database
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Type Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Type String
        /// </summary>
        String,
        /// <summary>
        /// Type Time
        /// </summary>
        Time,
        /// <summary>
        /// Type Int
        /// </summary>
        Integer,
        /// <summary>
        /// Type Polygon
        /// </summary>
        Polygon,
        /// <summary>
        /// Type LatLon
        /// </summary>
        LatLon,
        /// <summary>
        /// Type Text
        /// </summary>
        Text,
    }

    /// <summary>
    /// BTree and RTree choose the kind of database index; RTree is the one used for spatial
    /// lookups.
    /// </summary>
    internal enum IndexType
    {
        BTree,
        RTree
    }
}
