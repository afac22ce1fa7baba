using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/renderoptions.h - don't modify manually.
    /// </summary>
    [MakeNativeEnum("renderoptions.h", "RenderOptions", "RendOpt_")]
    public enum RenderOptions {
        offset = 0,
        singleDigitisedStreetOffset = 1,
        /// <summary>
        /// invalid (2) marks an unrecognized option and is not a usable setting.
        /// </summary>
        invalid = 2,
        
    }
}
