/*
 * Names the street-matching kinds. Default is 0, and FuncClass, 10, is the highest.
 */
namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/stl_interface.h - don't modify manually.
    /// </summary>
    internal enum StreetMapType {
        Default = 0,
        Country = 1,
        StartsWith = 2,
        Contains = 3,
        Matches = 4,
        EndsIn = 5,
        /// <summary>
        /// The three length tests are greater, less and equal, at values 6, 7 and 8.
        /// </summary>
        LengthGreater = 6,
        LengthLess = 7,
        LengthEquals = 8,
        Ramp = 9,
        FuncClass = 10,
    }
}
