/*
 * Pairs a dataset name with its bounding-box data for JSON serialization.
 */
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Authentication {
    [JSONSerializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct NameBoundingBoxPair {
        [Serialize]
        public string DataSetName;
        [Serialize]
        public RepositoryBoundingBoxData[] BoundingBoxData;
    }
}
