/*
 * Holds a jump with an optional float comparison. It is sized and emitted as one opcode, a
 * relative offset and zero, two or three float operands stored as raw bits. Optimise drops a jump
 * whose target is the word straight after it.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    internal class Jump : Statement
    {
        public JumpTarget target = new JumpTarget();
        public float f1, f2, f3;
        public int numops;
        private bool removed;

        public Jump()
        {
            code = OpCodes.jump;
        }

        public void SetFloat(OpCodes op, int ops)
        {
            numops = ops;
            code = op;
        }

        public override int SizeInWords
        {
            get
            {
                if (removed)
                {
                    return 0;
                }
                if (numops == 0)
                {
                    return 2;
                }
                // numops 1 gives 4 words (opcode, offset, f1, f2), and numops 2 gives 5 words,
                // adding f3.
                return 3 + numops;
            }
        }

        /// <summary>
        /// Reinterprets the float's bits as an int rather than converting its value.
        /// </summary>
        public int to_i(float val)
        {
            var conv = BitConverter.GetBytes(val);
            return BitConverter.ToInt32(conv, 0);
        }

        public override bool Optimise()
        {
            if (removed)
            {
                return false;
            }
            // The offset counts from the word after the opcode, so offset + 1 equal to the size
            // means the target follows directly. Example: a 2-word jump at address 10 aiming at 12
            // gives offset 1, and 1 + 1 = 2, so it is removed. Its size then falls to 0 and
            // addresses must be recomputed.
            var offset = target.Address - (address + 1);
            if (offset + 1 == SizeInWords)
            {
                removed = true;
                return true;
            }
            return false;
        }

        public override void Emit(ArrayList prog)
        {
            if (removed)
            {
                return;
            }
            var offset = target.Address - (address + 1);
            prog.Add((int)code);
            prog.Add(offset);
            if (numops > 0)
            {
                prog.Add(to_i(f1));
                prog.Add(to_i(f2));
            }
            if (numops > 1)
            {
                prog.Add(to_i(f3));
            }
        }
    }
}
