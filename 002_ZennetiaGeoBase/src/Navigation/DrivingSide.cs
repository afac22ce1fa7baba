/*
 * Left is -1 and Right 1, with Unknown at 0, the default.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Navigation
{
    [MakeNativeEnum("drivingside.h", "DrivingSide", "DrivingSide")]
    public enum DrivingSide
    {
        Unknown = 0,
        Left    = -1,
        Right   = 1
    }
}
