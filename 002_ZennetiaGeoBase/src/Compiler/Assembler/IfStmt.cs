/*
 * Builds the conditional jump for an if/else-if chain. The jump goes to the branch's else label,
 * and helper methods make the label statements and the unconditional jump to the shared end label.
 * SetUp turns the comparison text and the Not flag into a float-comparison jump opcode and its
 * operand count.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
    internal class IfStmt : Jump
    {
        public bool IsFloat;
        public string op = "!=";
        public bool Not;
        public string else_label;
        public string end_label;
        Jump _Else;

        /// <summary>
        /// Starts a chain. The condition's jump is aimed at this branch's else label, and end_label
        /// is kept for every later branch.
        /// </summary>
        public IfStmt(string else_label, string end_label)
        {
            target.Name = else_label;
            this.else_label = else_label;
            this.end_label = end_label;
        }

        /// <summary>
        /// Continues a chain as an else-if. It takes the end label from the previous branch, so all
        /// branches leave to the same point.
        /// </summary>
        public IfStmt(string else_label, IfStmt previous)
        {
            target.Name = else_label;
            end_label = previous.end_label;
            this.else_label = else_label;
        }

        /// <summary>
        /// This jump goes after a branch's body so that it skips the remaining branches. It is
        /// stored in _Else, replacing any earlier one.
        /// </summary>
        public Statement JumpEnd()
        {
            _Else = new Jump();
            _Else.target.Name = end_label;
            return _Else;
        }

        public Statement EndLabel()
        {
            return new LabelStatement(end_label);
        }

        public Statement ElseLabel()
        {
            return new LabelStatement(else_label);
        }

        /// <summary>
        /// Works like JumpEnd, but aims at any given label.
        /// </summary>
        public Statement Else(string label)
        {
            _Else = new Jump();
            _Else.target.Name = label;
            return _Else;
        }

        public void SetUp()
        {
            var numOps = 1;

            if (Not)
            {
                // With Not, the jump is taken when the comparison holds, so each operator keeps
                // its own opcode.
                switch (op)
                {
                    case ">":
                        code = OpCodes.jumpg_f;
                        break;
                    case "<":
                        code = OpCodes.jumpl_f;
                        break;
                    case "<=":
                        code = OpCodes.jumple_f;
                        break;
                    case ">=":
                        code = OpCodes.jumpge_f;
                        break;
                    case "==":
                        code = OpCodes.jumpe_f;
                        break;
                    case "!=":
                        code = OpCodes.jumpne_f;
                        break;
                    // The three-part operator needs a third float, so numOps becomes 2 and the
                    // jump emits f1, f2 and f3.
                    case "<=<":
                        code = OpCodes.jumpb_f;
                        numOps = 2;
                        break;
                }
            }
            else
            {
                // Without Not, the jump skips the body, so it fires when the comparison fails: '>'
                // maps to jumple_f, and '==' maps to jumpne_f.
                switch (op)
                {
                    case ">":
                        code = OpCodes.jumple_f;
                        break;
                    case "<":
                        code = OpCodes.jumpge_f;
                        break;
                    case "<=":
                        code = OpCodes.jumpg_f;
                        break;
                    case ">=":
                        code = OpCodes.jumpl_f;
                        break;
                    case "==":
                        code = OpCodes.jumpne_f;
                        break;
                    case "!=":
                        code = OpCodes.jumpe_f;
                        break;
                    case "<=<":
                        code = OpCodes.jumpnb_f;
                        numOps = 2;
                        break;
                }
            }


            // An operator outside these cases leaves code as it was. SetFloat then sets the
            // operand count that decides SizeInWords.
            SetFloat(code, numOps);
        }
    }
}
