/*
 * Combinable stream-mode bits; NotSpecified is 0, meaning no bit is set.
 */
using System;

namespace Zennetia.GeoBase.Internal
{
    [Flags]
    public enum GeoStreamMode
    {
        NotSpecified                = 0x0000,
        Navigation                  = 0x0001,
        Version_3_5                 = 0x0002,
        Version_3_5_1_3             = 0x0004,
    }
}
