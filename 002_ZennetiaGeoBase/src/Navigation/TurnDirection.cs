/*
 * Encodes turn side as a sign: Left -1, Right 1, None 0.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Navigation
{
    [JSONSerializeAsInt]
    public enum TurnDirection
    {
        None = 0,
        Left = -1,
        Right = 1,
    }
}
