/*
 * Numbers every bitcode instruction from 0 through 78 with no gaps, covering queries, rendering,
 * jumps, object creation and setup steps. MakeNativeEnum names opcodes.h, the OpCodes type and the
 * Op_ prefix. These numbers differ from the Cmd enum in the same namespace: set is 13 here but Set
 * is 17 in Cmd, so one must never be cast to the other.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    /// <summary>
    /// Python's model of the bitcode's opcode set,
    /// required for static assertions and generation as well as
    /// manipulation.
    /// Generated from opcodes.h - don't modify manually.
    /// </summary>
    [Unobfuscated]
    [MakeNativeEnum("opcodes.h", "OpCodes", "Op_")]
    internal enum OpCodes {

        nop = 0,
        nop1 = 1,
        lineNo = 2,
        brk = 3,
        qryPoly = 4,
        qryLine = 5,
        qryPoint = 6,
        qryStreet = 7,
        rndLine = 8,
        rndPoly = 9,
        rndPoint = 10,
        rndStreet = 11,
        rndInter = 12,
        set = 13,
        jump = 14,
        /// <summary>
        /// Each conditional jump is followed by an _f variant one value higher, for example jumpe
        /// 15 and jumpe_f 16, or jumpnb 29 and jumpnb_f 30.
        /// </summary>
        jumpe = 15,
        jumpe_f = 16,
        jumpne = 17,
        jumpne_f = 18,
        jumpg = 19,
        jumpg_f = 20,
        jumpge = 21,
        jumpge_f = 22,
        jumpl = 23,
        jumpl_f = 24,
        jumple = 25,
        jumple_f = 26,
        jumpb = 27,
        jumpb_f = 28,
        jumpnb = 29,
        jumpnb_f = 30,
        createColor = 31,
        createColorParam = 32,
        createPen = 33,
        createBrush = 34,
        createLabel = 35,
        createSymbolFile = 36,
        createSymbolResource = 37,
        createSymbolData = 38,
        createSymbolDot = 39,
        createArrow = 40,
        createShield = 41,
        createShieldBox = 42,
        createFont = 43,
        createShieldMap = 44,
        clear = 45,
        mulF = 46,
        setP = 47,
        antiAliasOn = 48,
        antiAliasOff = 49,
        initDone = 50,
        setIndex1 = 51,
        setIndex3 = 52,
        executeQry = 53,
        createFilePatternBrush = 54,
        createPatternBrush = 55,
        createData = 56,
        qryLinesCustom = 57,
        qryPointsCustom = 58,
        qryPolysCustom = 59,
        rndCustomLine = 60,
        rndCustomPoly = 61,
        rndCustomPoint = 62,
        drawZ = 63,
        initP = 64,
        qryBackwards = 65,
        qryLinkWise = 66,
        grid = 67,
        end = 68,
        setPerspective = 69,
        setAuxLayer = 70,
        overlayLayer = 71,
        qryPointAddresses = 72,
        rndPointAddresses = 73,
        createColorMap = 74,
        createPenMapped = 75,
        createSymbolCircle = 76,
        createSymbolSquare = 77,
        /// <summary>
        /// Every member has an explicit value, so reordering lines changes nothing, but renumbering
        /// changes an instruction's code.
        /// </summary>
        qrySpeedLimits = 78,
    }
}
