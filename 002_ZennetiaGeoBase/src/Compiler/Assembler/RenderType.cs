using Zennetia.GeoBase.Internal;
using System.Linq;

namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/RenderType.h - don't modify manually.
    /// </summary>
    [MakeNativeEnum("RenderType.h", "RenderType")]
    internal enum RenderType {
        /// <summary>
        /// The values 0 to 3 must match the native RenderType. ForceAll (3) is ForcePoint (1)
        /// combined with ForceLabel (2).
        /// </summary>
        Default = 0,
        ForcePoint = 1,
        ForceLabel = 2,
        ForceAll = 3,
    }
}
