using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Compiler.Preprocessor {
    /// <summary>
    /// The style template language that runs before the assembler. A line whose first non-blank
    /// character is '#' is a directive:
    /// <code>
    /// #define NAME value     binds NAME to the rest of the line (trimmed)
    /// #if NAME / #if !NAME   keeps the lines up to #else or #endif when NAME is bound and not
    /// #else                  false, "0" or empty (or, with '!', when it is not)
    /// #endif
    /// </code>
    /// In other lines ${NAME} is replaced by the bound value, in the invariant culture. Directive
    /// and left-out lines come out as empty lines, so a processed line keeps its source line
    /// number; only a bound value that spans lines moves the lines after it, and then the shift is
    /// recorded in LineNumberMapping. Faults throw InvalidCamFileException naming the line.
    /// </summary>
    internal static class Preprocessor {
        public static void Process(Stream template, Dictionary<string, object> bindings, StringBuilder output) {
            string text;
            using (var reader = new StreamReader(template, Encoding.UTF8, true)) {
                text = reader.ReadToEnd();
            }
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int index = 0;
            var root = ParseBlock(lines, ref index, null);
            root.Evaluate(bindings, output);
        }

        /// <summary>
        /// Reads nodes up to the end, or up to the #else/#endif that closes the enclosing #if
        /// (left unread for the caller).
        /// </summary>
        static Block ParseBlock(string[] lines, ref int index, Conditional owner) {
            var block = new Block();
            while (index < lines.Length) {
                int lineNo = index + 1;
                string line = lines[index];
                string trimmed = line.Trim();
                if (!trimmed.StartsWith("#", StringComparison.Ordinal)) {
                    block.Nodes.Add(new TextLine(lineNo, line));
                    index++;
                    continue;
                }
                string directive = trimmed.Substring(1).TrimStart();
                string word = FirstWord(directive);
                string rest = directive.Substring(word.Length).Trim();
                switch (word) {
                    case "define":
                        string name = FirstWord(rest);
                        if (name.Length == 0)
                            throw Fault(lineNo, "#define needs a name");
                        block.Nodes.Add(new Define(name, rest.Substring(name.Length).Trim()));
                        index++;
                        break;
                    case "if":
                        bool negate = rest.StartsWith("!", StringComparison.Ordinal);
                        string condition = (negate ? rest.Substring(1) : rest).Trim();
                        if (condition.Length == 0 || FirstWord(condition) != condition)
                            throw Fault(lineNo, "#if needs one name");
                        var conditional = new Conditional(condition, negate);
                        index++;
                        conditional.Then = ParseBlock(lines, ref index, conditional);
                        if (index < lines.Length && FirstWord(lines[index].Trim().Substring(1).TrimStart()) == "else") {
                            index++;
                            conditional.Else = new Block(); // a second #else now has no #if to close
                            conditional.Else = ParseBlock(lines, ref index, conditional);
                        }
                        if (index >= lines.Length)
                            throw Fault(lineNo, "#if has no #endif");
                        index++;
                        block.Nodes.Add(conditional);
                        break;
                    case "else":
                    case "endif":
                        if (owner == null || (word == "else" && owner.Else != null))
                            throw Fault(lineNo, "#" + word + " without #if");
                        return block;
                    default:
                        throw Fault(lineNo, "Unknown directive '#" + word + "'");
                }
            }
            return block;
        }

        static string FirstWord(string s) {
            int end = 0;
            while (end < s.Length && (char.IsLetterOrDigit(s[end]) || s[end] == '_'))
                end++;
            return s.Substring(0, end);
        }

        internal static InvalidCamFileException Fault(int line, string message) {
            return new InvalidCamFileException(string.Format(CultureInfo.InvariantCulture, "-- line {0}: {1}", line, message));
        }
    }
}
