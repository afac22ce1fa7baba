/*
 * Checks, while writing each statement's words into the shared output list, that the program's
 * trailing opcodes come last and in order: overlay-layer instructions first, then end. Each
 * statement is ranked by the first word it emits, and statements that emit nothing are skipped.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    class Emitter
    {
        private static readonly List<OpCodes> _programSuffixOrder = new List<OpCodes> {OpCodes.overlayLayer, OpCodes.end};

        private int _previousSuffixIndex = -1;
        private Statement _previousCheckedStatement;
        private readonly ArrayList _emit;

        public Emitter(ArrayList emit)
        {
            _emit = emit;
        }

        public void Emit(Statement stmt)
        {
            var startCount = _emit.Count;
            stmt.Emit(_emit);
            if (_emit.Count > startCount)
            {
                var op = (OpCodes) _emit[startCount];
                int suffixIndex = _programSuffixOrder.IndexOf(op);
                // A lower rank than the last one means a suffix opcode is out of order. A suffix
                // statement at fault reports itself, while an ordinary statement (rank -1) after a
                // suffix blames that earlier suffix statement.
                if (suffixIndex < _previousSuffixIndex)
                {
                    if (suffixIndex >= 0)
                        stmt.ReportBadSuffixLocation();
                    else
                        _previousCheckedStatement.ReportBadSuffixLocation();
                }
                _previousSuffixIndex = suffixIndex;
                _previousCheckedStatement = stmt;
            }
        }
    }
}
