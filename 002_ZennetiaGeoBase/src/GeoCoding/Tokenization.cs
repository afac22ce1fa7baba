using System.Collections.Generic;
using Zennetia.GeoBase.Compiler.Preprocessor;
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase.GeoCoding {
    /// <summary>
    /// Returns a bool taken from the callback. The list pairs each token's details with its text.
    /// </summary>
    public delegate bool TokeniserCallback(List<KeyValuePair<Tokenization, string>> result);

    /// <summary>
    /// Provides detailed information about how a token was produced.
    /// </summary>
    public struct Tokenization {
        /// <summary>
        /// Details about one token: its number, the tokenizer that produced it, and extra text.
        /// </summary>
        public uint tokNum;
        public TokenizedBy tokenizer;
        public string misc;
    }

    /// <summary>
    /// A rough indication of how a particular tokenization was produced, mostly for debugging.
    /// </summary>
    public enum TokenizedBy {
        /// <summary>
        /// No explicit values, so the order numbers them from Regex = 0.
        /// </summary>
        Regex, SuperRegex, Lexicon, InbuiltRegex, EndOfLine
    }
}
