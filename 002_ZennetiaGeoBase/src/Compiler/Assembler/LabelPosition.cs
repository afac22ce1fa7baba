namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Generated from /regress/tpoolslib/instruction.h - don't modify manually.
    /// </summary>
    internal enum LabelPosition {
        /// <summary>
        /// None is 0, meaning no label is placed.
        /// </summary>
        None = 0,
        OnLine = 1,
        AboveLine = 2,
        BelowLine = 3,
        Floating = 4,
    }
}
