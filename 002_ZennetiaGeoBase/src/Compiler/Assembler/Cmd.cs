namespace Zennetia.GeoBase.Compiler.Assembler {
    /// <summary>
    /// Preprocessor's model of the bitcode's opcode set,
    /// required for static assertions and generation as well as
    /// manipulation.
    /// Generated from /regress/tpoolslib/instruction.h - don't modify manually.
    /// </summary>
    internal enum Cmd {
        /// <summary>
        /// These are the opcode numbers for the instruction set. They must stay in step with the
        /// native header.
        /// </summary>
        FilterPoints = 0,
        FilterPolys = 1,
        FilterLines = 2,
        FilterStreets = 3,
        FilterCustom = 4,
        Label = 5,
        Color = 6,
        Pen = 7,
        Brush = 8,
        QueryPolys = 9,
        QueryLines = 10,
        QueryStreets = 11,
        QueryPoints = 12,
        QueryCustom = 13,
        RenderPolys = 14,
        RenderLines = 15,
        RenderPoints = 16,

        // Flow control and data manipulation
        Set = 17,
        Jump = 18,
    }
}
