using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Zennetia.GeoBase.Compiler.Assembler;

namespace Zennetia.GeoBase.Compiler.Preprocessor {
    /// <summary>
    /// A piece of the template that knows how many source lines it spans, so that left-out
    /// pieces can be replaced by as many empty lines.
    /// </summary>
    internal abstract class TemplateNode : IAST {
        /// <summary>
        /// Source lines this node covers; used to blank a branch not taken.
        /// </summary>
        public abstract int Lines { get; }

        public abstract void Evaluate(Dictionary<string, object> bindings, StringBuilder output);

        protected static void Blank(int lines, StringBuilder output) {
            output.Append('\n', lines);
        }
    }

    internal class Block : TemplateNode {
        public readonly List<TemplateNode> Nodes = new List<TemplateNode>();

        public override int Lines {
            get {
                int lines = 0;
                foreach (var node in Nodes)
                    lines += node.Lines;
                return lines;
            }
        }

        public override void Evaluate(Dictionary<string, object> bindings, StringBuilder output) {
            foreach (var node in Nodes)
                node.Evaluate(bindings, output);
        }
    }

    /// <summary>
    /// A line of style text with its ${NAME} references.
    /// </summary>
    internal class TextLine : TemplateNode {
        private readonly int _line;
        private readonly string _text;

        public TextLine(int line, string text) {
            _line = line;
            _text = text;
        }

        public override int Lines {
            get { return 1; }
        }

        /// <summary>
        /// The name inside ${...} is trimmed. An unbound name faults, and a null value comes out as
        /// empty text. The invariant culture writes 1.5 as "1.5" whatever the current culture.
        /// </summary>
        public override void Evaluate(Dictionary<string, object> bindings, StringBuilder output) {
            var text = new StringBuilder();
            int i = 0;
            while (i < _text.Length) {
                int open = _text.IndexOf("${", i, StringComparison.Ordinal);
                if (open < 0) {
                    text.Append(_text, i, _text.Length - i);
                    break;
                }
                int close = _text.IndexOf('}', open + 2);
                if (close < 0)
                    throw Preprocessor.Fault(_line, "'${' has no closing '}'");
                text.Append(_text, i, open - i);
                string name = _text.Substring(open + 2, close - open - 2).Trim();
                object value;
                if (!bindings.TryGetValue(name, out value))
                    throw Preprocessor.Fault(_line, "Template variable '" + name + "' is not defined");
                text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                // Scanning goes on in the template text, so a value that itself contains "${" is
                // not expanded again.
                i = close + 1;
            }
            string line = text.ToString().Replace("\r\n", "\n");
            output.Append(line).Append('\n');

            int extra = 0;
            foreach (char c in line)
                if (c == '\n') extra++;
            if (extra > 0) {
                // The value spanned lines: from here on processed lines run ahead of the source.
                int processed = 1;
                for (int c = 0; c < output.Length; c++)
                    if (output[c] == '\n') processed++;
                LineNumberMapping.AddMapping(_line + 1, processed);
            }
        }
    }

    internal class Define : TemplateNode {
        private readonly string _name;
        private readonly string _value;

        public Define(string name, string value) {
            _name = name;
            _value = value;
        }

        public override int Lines {
            get { return 1; }
        }

        public override void Evaluate(Dictionary<string, object> bindings, StringBuilder output) {
            // The binding goes into the caller's dictionary. Later lines and #if see it, a later
            // #define of the same name overwrites it, and it remains after Process.
            bindings[_name] = _value;
            Blank(1, output);
        }
    }

    /// <summary>
    /// #if NAME ... [#else ...] #endif. The directive lines come out empty; so does the branch
    /// not taken, whose #define lines do not run.
    /// </summary>
    internal class Conditional : TemplateNode {
        private readonly string _name;
        private readonly bool _negate;
        public Block Then;
        public Block Else;

        public Conditional(string name, bool negate) {
            _name = name;
            _negate = negate;
        }

        public override int Lines {
            // #if and #endif plus #else when present. Example: #if, 3 lines, #else, 2 lines,
            // #endif gives 2 + 3 + 1 + 2 = 8.
            get { return 2 + Then.Lines + (Else != null ? 1 + Else.Lines : 0); }
        }

        /// <summary>
        /// A missing name counts as false. Text that is empty, "0" or "false" in any case is false
        /// after trimming; anything else, such as "no" or "0.0", is true.
        /// </summary>
        static bool IsTrue(object value) {
            if (value == null) return false;
            if (value is bool) return (bool)value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            return text.Length > 0 && text != "0" && !text.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        public override void Evaluate(Dictionary<string, object> bindings, StringBuilder output) {
            object value;
            // Comparing with _negate flips the result for "#if !NAME".
            bool taken = IsTrue(bindings.TryGetValue(_name, out value) ? value : null) != _negate;
            Blank(1, output);
            if (taken) Then.Evaluate(bindings, output);
            else Blank(Then.Lines, output);
            if (Else != null) {
                Blank(1, output);
                if (taken) Blank(Else.Lines, output);
                else Else.Evaluate(bindings, output);
            }
            Blank(1, output);
        }
    }
}
