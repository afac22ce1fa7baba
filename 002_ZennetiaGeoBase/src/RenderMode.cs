using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase {
    /// <summary>
    /// Generated from rendermode_gen.h - don't modify manually.
    /// </summary>
    [Flags]
    [MakeNativeEnum("rendermode_gen.h", "RenderMode", "RenderMode")]
    public enum RenderMode {
        /// <summary>
        /// This is a flags enum. The pass values 1, 2, 4 and 8 can be combined, and None (0) means
        /// no pass.
        /// </summary>
        None = 0,
        PreMap = 1,
        PreLabelling = 2,
        Labelling = 4,
        PostLabelling = 8,
    }
}
