/*
 * Two wire formats for the protocol: JSON or binary.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    [Unobfuscated]
    enum ProtocolFormat
    {
        Json,
        Binary
    }
}
