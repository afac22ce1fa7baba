/*
 * Evaluate receives variable bindings by name and an output StringBuilder.
 */
using System.Collections.Generic;
using System.Text;

namespace Zennetia.GeoBase.Compiler.Preprocessor {
    internal interface IAST {
        void Evaluate(Dictionary<string, object> bindings, StringBuilder output);
    }
}
