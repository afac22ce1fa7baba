namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/instruction.h - don't modify manually.
    /// </summary>
    internal enum JumpType {
        /// <summary>
        /// 'always' is the unconditional jump. b and nb (6 and 7) are tests whose conditions are
        /// defined in the native code.
        /// </summary>
        always = 0,
        less = 1,
        lessEq = 2,
        greater = 3,
        greaterEq = 4,
        eq = 5,
        b = 6,
        nb = 7,
    }
}
