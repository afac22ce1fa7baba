namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/instruction.h - don't modify manually.
    /// </summary>
    internal enum LabelSymbol {
        /// <summary>
        /// NotSet is 0, so an uninitialised value counts as no symbol placement.
        /// </summary>
        NotSet = 0,
        On = 1,
        Beside = 2,
        BesideCentered = 3,
    }
}
