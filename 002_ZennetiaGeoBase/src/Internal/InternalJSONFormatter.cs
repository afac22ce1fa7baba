/*
 * Converts object graphs to and from JSON text while keeping shared and cyclic references. Writing
 * takes two passes: PopulateHashtable walks the whole graph, turns each object into a
 * SerializationInfo (via IJSONSerializable, a registered surrogate or its attributed members) and
 * numbers every object, long string or class name met more than once; InnerSerialize then writes
 * through JSONWriter, either as a _define/_root envelope with {"_r":n} references or with inline
 * _[n]= markers and {"_ref":n} references. Reading runs JSONTokenizer to build an untyped tree,
 * then InnerDeserialize rebuilds typed objects from each _class member and the expected member
 * type. Reflection, type and assembly lookups sit in lock-guarded static caches shared by all
 * instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Mapping.VectorStyles;
using JSONObject = Zennetia.GeoBase.Serialization.JSONObject;
using SerializationException = Zennetia.GeoBase.Exceptions.SerializationException;


namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Holds the per-instance settings used in both directions (surrogates, binder, client version,
    /// GeoStreamMode and the default-type fallback); the nested tokenizer and writer handle the
    /// text, while this class decides how each .NET value maps to JSON and back.
    /// </summary>
    public class InternalJSONFormatter : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Member that carries an object's type as a two-string array [type name, assembly name];
        /// GetObjectType reads it back and GetObjectSerializationInfo skips it when copying
        /// members.
        /// </summary>
        private const string CLASS_MEMBER = "_class";
        /// <summary>
        /// Reference member for JSONFormat.GeoBaseJSON: {"_ref":n} stands for the value marked
        /// earlier in the same document with _[n]=.
        /// </summary>
        private const string REF_MEMBER = "_ref";
        /// <summary>
        /// Reference member for JSONFormat.StandardJSON: {"_r":n} stands for the entry under key
        /// "n" of the _define object.
        /// </summary>
        private const string STDREF_MEMBER = "_r";
        /// <summary>
        /// Strings shorter than this are always written inline. Strings of this length or longer
        /// take part in reference sharing, so a 20-character string used twice is written once and
        /// then referenced, while "hello" is simply repeated.
        /// </summary>
        private const int REF_STRING_MIN_LENGTH = 12;
        /// <summary>
        /// Assembly names that GetDeSerializableAssemblyName and GetSerializableAssemblyName map to
        /// each other when an input matches exactly.
        /// </summary>
        private const string GEOBASE_SERIALIZE_ASSEMBLY_NAME = "geobase.net";
        private const string GEOBASE_DESERIALIZE_ASSEMBLY_NAME = "geobase.net";

        /// <summary>
        /// Client versions at or above this write System IList collections as plain JSON arrays;
        /// see IsArrayLikeTypeForClient.
        /// </summary>
        static readonly Version MIN_VERSION_SERIALIZE_ILIST = new Version("3.5.0.0");
        /// <summary>
        /// Thresholds the ClientVersion setter compares against to switch on the matching
        /// GeoStreamMode flags.
        /// </summary>
        static readonly Version MIN_VERSION_3_5 = new Version("3.5.0.0");
        static readonly Version MIN_VERSION_3_5_1_3 = new Version("3.5.1.3");
        /// <summary>
        /// Version stored when ClientVersion is set to null.
        /// </summary>
        internal static readonly Version UNDEFINED_CLIENT_VERSION = new Version("0.0.0.0");
        internal static readonly Version MIN_VERSION_3_6_0_6 = new Version("3.6.0.6");
        internal static readonly Version MIN_VERSION_3_6_0_9 = new Version("3.6.0.9");
        internal static readonly Version MIN_VERSION_4_3_0_0 = new Version("4.3.0.0");
        internal static readonly Version MIN_VERSION_4_10_0_0 = new Version("4.10.0.0");

        private static readonly Version SILVERLIGHT_VERSION = UNDEFINED_CLIENT_VERSION;
        /// <summary>
        /// Invariant culture for every number, date and format string, so the text produced and
        /// accepted doesn't depend on the machine's locale.
        /// </summary>
        static readonly CultureInfo JSONCultureInfo = CultureInfo.InvariantCulture;
        static readonly NumberFormatInfo JSONCulture = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Per-type caches holding the instance properties and fields of a type together with all
        /// of its base types; being static, they are shared by every formatter and each has its own
        /// lock.
        /// </summary>
        private static ReaderWriterLock __propertyInfoCacheLock = new ReaderWriterLock();
        private static Dictionary<Type, PropertyInfo[]> __propertyInfoCache = new Dictionary<Type, PropertyInfo[]>();

        private static ReaderWriterLock __fieldInfoCacheLock = new ReaderWriterLock();
        private static Dictionary<Type, FieldInfo[]> __fieldInfoCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Matches each character EscapeDelegate rewrites: NUL, backspace, form feed, newline,
        /// carriage return, tab, vertical tab, double quote and backslash.
        /// </summary>
        [Obfuscation(Exclude = true)]
        static readonly Regex __escapeRegex = new Regex("[\0\b\f\n\r\t\v\"\\\\]");
        static Regex rxUnescape = new Regex(@"\\(x[0-9A-Fa-f]{2}|u[0-9A-Fa-f]{4}|[0-3][0-7]{2}|.)", RegexOptions.Compiled);

        private static string EscapeDelegate(Match match)
        {
            switch (match.Value)
            {
                case "\0":
                    return "\\u0000";
                case "\b":
                    return "\\b";
                case "\f":
                    return "\\f";
                case "\n":
                    return "\\n";
                case "\r":
                    return "\\r";
                case "\t":
                    return "\\t";
                case "\v":
                    return "\\u000b";
                case "\"":
                    return "\\\"";
                case "\\":
                    return "\\\\";
                default:
                    return match.Value;
            }
        }

        [Obfuscation(Exclude = true)]
        // Escape a string according to the JSON 1.0 spec
        static internal string Escape(string val)
        {
            string temp = __escapeRegex.Replace(val, EscapeDelegate);
            StringBuilder escaped = new StringBuilder();
            foreach (var c in temp)
            {
                if (char.IsControl(c))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(new[] {c});
                    ushort val2 = bytes[0];
                    if (bytes.Length > 1)
                    {
                        val2 <<= 8;
                        val2 += bytes[1];
                    }
                    escaped.Append(string.Format(@"\u{0:x4}", val2));
                }
                else
                {

                    escaped.Append(c);
                }

            }
            return escaped.ToString();
        }

        [Obfuscation(Exclude = true)]
        static private string UnescapeDelegate(Match match)
        {
            string submatch = match.Value.Substring(1);

            switch (submatch[0])
            {
                case 'u':
                case 'x':
                    char ch = (char)int.Parse(submatch.Substring(1), NumberStyles.HexNumber, JSONCulture);
                    return ch.ToString(JSONCulture);

                case '0':
                case '1':
                case '2':
                case '3':
                    ch = (char)ParseOctal(submatch);
                    return ch.ToString(JSONCulture);

                case 'b':
                    return "\b";
                case 'f':
                    return "\f";
                case 'n':
                    return "\n";
                case 'r':
                    return "\r";
                case 't':
                    return "\t";
                case 'v':
                    return "\v";
                case '"':
                case '\\':
                default:
                    return submatch;
            }
        }

        [Obfuscation(Exclude = true)]
        static private int ParseOctal(string submatch)
        {
            int res = 0;
            for (int i = submatch.Length - 1; i >= 0; i--)
            {
                res *= 8;
                res += submatch[i] - '0';
            }
            return res;
        }

        /// <summary>
        /// Called by NextQuotedString on the raw text between the quotes, which still holds every
        /// backslash, so each escape is resolved exactly once.
        /// </summary>
        [Obfuscation(Exclude = true)]
        static private string Unescape(string val)
        {
            return rxUnescape.Replace(val, UnescapeDelegate);
        }

        /// <summary>
        /// Maps a simple assembly name to its full name, filled from the assemblies loaded in the
        /// current AppDomain; a null value marks a name already searched for and not found.
        /// </summary>
        static ReaderWriterLock __lockAssemblyNameMap = new ReaderWriterLock();
        static Dictionary<string, string> __assemblyMap = new Dictionary<string, string>();

        /// <summary>
        /// Turns the assembly name from a _class member into one Type.GetType can resolve. On a
        /// cache miss every loaded assembly is recorded; if the name is still absent it is stored
        /// with a null full name so later lookups skip the scan. The input is returned unchanged
        /// when no full name is known.
        /// </summary>
        public static string GetDeSerializableAssemblyName(string assemblyName)
        {
            if (assemblyName == GEOBASE_SERIALIZE_ASSEMBLY_NAME)
            {
                return GEOBASE_DESERIALIZE_ASSEMBLY_NAME;
            }
            else
            {
                string fullAssemblyName = null;
                using (new ReleasingLock(__lockAssemblyNameMap))
                {
                    // The scan below runs only when AcquireWrite returns true, the lambda
                    // reporting a miss; on a hit the lambda has already set fullAssemblyName.
                    if (__lockAssemblyNameMap.AcquireWrite(() => !__assemblyMap.TryGetValue(assemblyName, out fullAssemblyName)))
                    {
                        // The whole map is refreshed on each miss, so assemblies loaded since an
                        // earlier scan are picked up here.
                        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            AssemblyName an = assembly.GetName();
                            __assemblyMap[an.Name] = an.FullName;
                        }

                        if (!__assemblyMap.TryGetValue(assemblyName, out fullAssemblyName))
                        {
                            // mark it as not found, so we only check once
                            __assemblyMap[assemblyName] = null;
                        }
                    }
                }
                // A null entry falls back to the short name that was passed in.
                return fullAssemblyName ?? assemblyName;
            }
        }
        /// <summary>
        /// Reverse of the fixed mapping in GetDeSerializableAssemblyName; any other name is written
        /// as given.
        /// </summary>
        public static string GetSerializableAssemblyName(string assemblyName)
        {
            if (assemblyName == GEOBASE_DESERIALIZE_ASSEMBLY_NAME)
            {
                return GEOBASE_SERIALIZE_ASSEMBLY_NAME;
            }
            return assemblyName;
        }

        /// <summary>
        /// Resolved types keyed by type name alone; a null value records a name that could not be
        /// resolved, so it is not looked up again.
        /// </summary>
        static ReaderWriterLock __lockTypeCache = new ReaderWriterLock();
        static Dictionary<string, Type> __typeCache = new Dictionary<string, Type>();

        /// <summary>
        /// Default binder that turns a _class pair into a Type. It first asks for the type
        /// qualified by the named assembly, then falls back to the bare type name, which
        /// Type.GetType looks up in the calling assembly and mscorlib.
        /// </summary>
        private class JSONSerializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                try
                {
                    Type result = null;
                    using (new ReleasingLock(__lockTypeCache))
                    {
                        if (__lockTypeCache.AcquireWrite(() => !__typeCache.TryGetValue(typeName, out result)))
                        {
                            assemblyName = GetDeSerializableAssemblyName(assemblyName);
                            // E.g. ("Ns.Foo", "MyLib") becomes "Ns.Foo, " followed by MyLib's full
                            // name when MyLib is loaded.
                            result = Type.GetType(string.Format(JSONCulture, "{0}, {1}", typeName, assemblyName));
                            if (result == null)
                            {
                                result = Type.GetType(typeName);
                            }
                            // The cache key ignores the assembly, so whatever a type name first
                            // resolved to is returned for every later lookup of that name.
                            __typeCache.Add(typeName, result);
                        }
                        return result;
                    }
                }
                catch (TypeLoadException)
                {
                    // A TypeLoadException yields null, which GetTypeFromJsonTypeArray treats as an
                    // unknown type.
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the whole stream into a flat token list, then builds a tree of JSONObject,
        /// JSONArray, strings, numbers, bools, nulls and special doubles with an explicit stack.
        /// Besides standard JSON it accepts single-quoted strings, unquoted words, NaN and signed
        /// Infinity, and the _[n]= and #n= markers with {"_ref":n} references; a document with
        /// _define and _root is resolved to its root value.
        /// </summary>
        public class JSONTokenizer
        {
            StreamReader stream;
            Token peekToken;

            public static object Tokenize(Stream serializationStream)
            {
                // The StreamReader is not disposed here, so the caller's stream stays open
                // afterwards.
                JSONTokenizer t = new JSONTokenizer(new StreamReader(serializationStream));
                return t.getJSON();
            }

            /// <summary>
            /// Scratch buffer shared by NextUnquotedString, NextQuotedString and NextNumber; each
            /// resets it first, so only one token is built at a time.
            /// </summary>
            StringBuilder _stringBuilder = new StringBuilder();
            public JSONTokenizer(StreamReader r)
            {
                stream = r;
            }

            /// <summary>
            /// Reads one character; at end of stream it returns unchecked((char)-1) instead of
            /// reading.
            /// </summary>
            char NextChar()
            {
                if (EndOfStream)
                {
                    return unchecked((char)-1);
                }
                char r = (char)stream.Read();
                return r;
            }

            /// <summary>
            /// Looks at the next character without consuming it, or returns -1 at end of stream.
            /// </summary>
            int PeekChar()
            {
                if (EndOfStream)
                {
                    return -1;
                }
                return stream.Peek();
            }

            bool EndOfStream
            {
                get { return stream.EndOfStream; }
            }

            /// <summary>
            /// The entire stream is tokenized before any tree is built, so a malformed document is
            /// reported only after all of it has been read.
            /// </summary>
            public object getJSON()
            {
                List<Token> t = new List<Token>();
                FetchTokens(ref t);
                object ret = CreateASTFromTokens(t);
                t.Clear();
                return ret;
            }

            /// <summary>
            /// Runs until the reader reports end of stream; trailing whitespace yields one
            /// EndOfStream token, which CreateASTFromTokens ignores.
            /// </summary>
            void FetchTokens(ref List<Token> tokenList)
            {
                while (!EndOfStream)
                {
                    tokenList.Add(nextToken());
                }
            }

            /// <summary>
            /// Values are pushed; a comma or closing bracket pops the finished value into the
            /// container beneath it, popping a key first when that container is an object. Member
            /// names are pushed as plain strings and colons are skipped, so a key is just the value
            /// below its member value. For {"a":1,"b":[2]} the stack runs o, o "a", o "a" 1,
            /// (comma) o, o "b", o "b" arr, o "b" arr 2, (]) o "b" arr, (}) o.
            /// </summary>
            object CreateASTFromTokens(List<Token> tokenList)
            {
                Stack<object> st = new Stack<object>();
                // Maps each _[n]= or #n= marker to the string, array or object that follows it, so
                // a later {"_ref":n} pushes that same instance.
                Dictionary<int, object> ids = new Dictionary<int, object>();
                const string REF_MEMBER = "_ref";

                for (int i = 0; i < tokenList.Count; i++)
                {
                    Token t = tokenList[i];
                    int id = 0;
                    // An ID token always precedes the value it names, so the value token is taken
                    // from the next slot; id stays 0 for unnamed values, which is why 0 never
                    // serves as a marker.
                    if (t.Tok == Token.TokenType.ID)
                    {
                        id = int.Parse(t.Value, JSONCulture);
                        t = tokenList[++i];
                    }

                    switch (t.Tok)
                    {
                        case Token.TokenType.EndOfStream:
                        case Token.TokenType.EndMemberName:
                            break;
                        // #n# references are produced by the tokenizer but are not resolved by
                        // this builder.
                        case Token.TokenType.IDRef:
                            throw new JSONTokenException(string.Format("Token type {0} is not supported.", t.Tok));
                        case Token.TokenType.Null:
                            st.Push(null);
                            break;
                        case Token.TokenType.True:
                            st.Push(true);
                            break;
                        case Token.TokenType.False:
                            st.Push(false);
                            break;
                        case Token.TokenType.NaN:
                            st.Push(Double.NaN);
                            break;
                        case Token.TokenType.PositiveInfinity:
                            st.Push(Double.PositiveInfinity);
                            break;
                        case Token.TokenType.NegativeInfinity:
                            st.Push(Double.NegativeInfinity);
                            break;
                        case Token.TokenType.Number:
                            st.Push(ParseNumber(t.Value));
                            break;
                        case Token.TokenType.String:
                            st.Push(t.Value);
                            // A marker number used twice makes Dictionary.Add throw.
                            if (id != 0)
                            {
                                ids.Add(id, t.Value);
                            }
                            break;
                        // The new array stays on the stack until its EndArray; elements are pushed
                        // above it and moved in at each comma.
                        case Token.TokenType.StartArray:
                            JSONArray a = new JSONArray();
                            st.Push(a);
                            // If there is no next element directly after a start, then it is an empty array
                            if (tokenList[i + 1].Tok == Token.TokenType.EndArray)
                            {
                                // Consuming the EndArray here keeps the EndArray case, which
                                // always pops an element, from popping the empty array itself.
                                i++;
                            }
                            if (id != 0)
                            {
                                ids.Add(id, a);
                            }
                            break;
                        case Token.TokenType.EndArray:
                            // Pops the last element and adds it to the array now on top; the array
                            // stays on the stack as a value for its own parent.
                            object val = st.Pop();
                            if (st.Peek() is JSONArray)
                            {
                                (st.Peek() as JSONArray).Add(val);
                            }
                            else
                            {
                                throw new JSONTokenException(string.Format("Got {0}, but expected JSONArray.", st.Peek()));
                            }
                            break;
                        case Token.TokenType.StartObject:
                            // A reference object is the tokens StartObject, "_ref", colon, n,
                            // EndObject: i += 3 lands on n, the registered value is pushed, and
                            // i++ lands on EndObject, which the loop's increment then steps past.
                            // An unregistered n makes the ids lookup throw KeyNotFoundException.
                            if (tokenList[i + 1].Value == REF_MEMBER)
                            {
                                i += 3;
                                Token tr = tokenList[i];
                                st.Push(ids[Convert.ToInt32(tr.Value)]);
                                i++;
                            }
                            else
                            {
                                JSONObject o = new JSONObject();
                                st.Push(o);
                                // If there is no next element directly after a start, then it is an empty object
                                if (tokenList[i + 1].Tok == Token.TokenType.EndObject)
                                {
                                    i++;
                                }
                                if (id != 0)
                                {
                                    ids.Add(id, o);
                                }
                            }
                            break;
                        case Token.TokenType.EndObject:
                            // Pops the last member value and its key, adds them to the object
                            // beneath, and leaves the object on the stack.
                            val = st.Pop();
                            object key = st.Pop();
                            if (st.Peek() is JSONObject)
                            {
                                (st.Peek() as JSONObject).Add(key.ToString(), val);
                            }
                            else
                            {
                                throw new JSONTokenException(string.Format("Got {0}, but expected JSONObject.", st.Peek()));
                            }
                            break;
                        // A comma completes the value on top: it goes into an array directly
                        // beneath it, or else the key beneath it is popped and the pair added to
                        // the object beneath that.
                        case Token.TokenType.NextElement:
                            val = st.Pop();
                            if (st.Peek() is JSONArray)
                            {
                                (st.Peek() as JSONArray).Add(val);
                            }
                            else
                            {
                                key = st.Pop();
                                (st.Peek() as JSONObject).Add(key.ToString(), val);
                            }
                            break;
                        default:
                            throw new JSONTokenException(string.Format(JSONCulture, "Got an unexpected token : {0}", t.Tok));
                    }
                }
                // Exactly one value must remain, the document root.
                if (st.Count != 1)
                {
                    throw new JSONTokenException("Stack was not empty when finished parsing, the JSON was malformed.");
                }
                object root = st.Pop();
                JSONObject jroot = root as JSONObject;
                // Only JSONFormat.StandardJSON output carries a _define member; any other document
                // is returned exactly as parsed.
                if (jroot == null || !jroot.ContainsKey("_define")) // Not normalized
                {
                    return root;
                }
                // defines maps ID strings such as "1" and "2" to shared values; each one is walked
                // first and its {"_r":n} members replaced by the shared instances.
                JSONObject defines = (JSONObject)jroot["_define"];
                var ret = jroot["_root"];

                foreach (var pair in defines)
                {
                    IterateAndInterpolate(pair.Value, defines);
                }

                var jsonRet = ret as JSONObject;
                // A root that is itself a reference, such as
                // {"_define":{"1":[...]},"_root":{"_r":1}}, resolves directly to that define.
                if (jsonRet != null && jsonRet.Keys.Contains(STDREF_MEMBER))
                {
                    return defines[jsonRet[STDREF_MEMBER].ToString()];
                }
                IterateAndInterpolate(ret, defines);

                // Clearing only empties the key table of _define; the shared values stay reachable
                // from the returned tree.
                defines.Clear();
                return ret;
            }

            /// <summary>
            /// Visits each member or element of a container and lets InterpolateRefs replace or
            /// descend into it; values that are neither JSONObject nor JSONArray are left as they
            /// are.
            /// </summary>
            private static void IterateAndInterpolate(object obj, JSONObject defines)
            {
                if (obj is JSONObject)
                {
                    // Make a copy of the keys collection so it can be modified
                    string[] props = ArrayUtils.ToArray((obj as JSONObject).Keys);
                    foreach (var key in props)
                    {
                        InterpolateRefs(obj, key, defines);
                    }
                }
                else if (obj is JSONArray)
                {
                    for (int i = 0; i < (obj as JSONArray).Count; i++)
                    {
                        InterpolateRefs(obj, i, defines);
                    }
                }

            }

            /// <summary>
            /// Replaces the child at key (a member name for objects, an index for arrays) with
            /// defines[n] when the child is a {"_r":n} object, and otherwise walks the child
            /// recursively. A replaced child is not walked, which keeps cycles between shared
            /// values from recursing forever; an n missing from defines throws
            /// KeyNotFoundException.
            /// </summary>
            private static void InterpolateRefs(object obj, object key, JSONObject defines)
            {
                if (obj is JSONObject)
                {
                    var o = (JSONObject)obj;
                    string skey = (string)key;
                    var oo = o[skey] as JSONObject;
                    if (oo != null && oo.ContainsKey(STDREF_MEMBER))
                    {
                        o[skey] = defines[oo[STDREF_MEMBER].ToString()];
                    }
                    else
                    {
                        IterateAndInterpolate(o[skey], defines);
                    }
                }
                else if (obj is JSONArray)
                {
                    var o = (JSONArray)obj;
                    int skey = (int)key;
                    var oo = o[skey] as JSONObject;
                    if (oo != null && oo.ContainsKey(STDREF_MEMBER))
                    {
                        o[skey] = defines[oo[STDREF_MEMBER].ToString()];
                    }
                    else
                    {
                        IterateAndInterpolate(o[skey], defines);
                    }
                }
            }

            /// <summary>
            /// Caches one token so the next nextToken call returns it before reading further.
            /// </summary>
            internal Token Peek()
            {
                if (peekToken == null)
                {
                    peekToken = nextToken();
                }
                return peekToken;
            }

            internal Token nextToken()
            {
                if (peekToken != null)
                {
                    Token ret = peekToken;
                    peekToken = null;
                    return ret;
                }

                // Jump over whitespace
                int tmpInt;
                do
                {
                    tmpInt = EndOfStream ? -1 : NextChar();
                    if (tmpInt == -1)
                    {
                        return Token.EndOfStream;
                    }
                } while (char.IsWhiteSpace((char)tmpInt));

                string tmpStr;
                char c = (char)tmpInt;
                switch (c)
                {
                    case '{':
                        return Token.StartObject;
                    case '[':
                        return Token.StartArray;
                    case '}':
                        return Token.EndObject;
                    case ']':
                        return Token.EndArray;
                    case ':':
                        return Token.EndMemberName;
                    case ',':
                        return Token.NextElement;
                    // #n= names the value that follows and #n# refers to a named one; e.g. #4=
                    // yields an ID token with value "4".
                    case '#':
                        tmpInt = NextChar();
                        if (tmpInt == -1)
                        {
                            return Token.Invalid;
                        }
                        tmpStr = NextNumber((char)tmpInt);
                        if (tmpStr == null)
                        {
                            return Token.Invalid;
                        }
                        tmpInt = NextChar();
                        if (tmpInt == -1)
                        {
                            return Token.Invalid;
                        }
                        switch ((char)tmpInt)
                        {
                            case '#':
                                return new Token(Token.TokenType.IDRef, tmpStr);
                            case '=':
                                return new Token(Token.TokenType.ID, tmpStr);
                            default:
                                throw new JSONTokenException("Expected: # or =");
                        }
                    case '+':
                    case '-':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        // A sign, dot or digit not followed by another number character may start
                        // a signed Infinity; for -Infinity the word read is "-Infinity" and
                        // dropping its first character leaves "Infinity".
                        int next = PeekChar();
                        if (!IsStartNumber(next))
                        {
                            tmpStr = NextUnquotedString(c).Substring(1);
                            if (tmpStr == "Infinity")
                            {
                                if (c == '-')
                                {
                                    return Token.NegativeInfinity;
                                }
                                else
                                {
                                    return Token.PositiveInfinity;
                                }
                            }
                        }
                        // Otherwise the rest of the number is read; it stays text here and
                        // ParseNumber converts it when the tree is built.
                        tmpStr = NextNumber(c);

                        if (tmpStr == null)
                        {
                            return Token.Invalid;
                        }
                        return new Token(Token.TokenType.Number, tmpStr);
                    // A word starting with N other than NaN, e.g. Name, becomes a String token.
                    case 'N':
                        tmpStr = NextUnquotedString(c);
                        if (tmpStr == "NaN")
                        {
                            return Token.NaN;
                        }
                        else
                        {
                            return new Token(Token.TokenType.String, tmpStr);
                        }
                    case 'I':
                        tmpStr = NextUnquotedString(c);
                        if (tmpStr == "Infinity")
                        {
                            return Token.PositiveInfinity;
                        }
                        else
                        {
                            return new Token(Token.TokenType.String, tmpStr);
                        }
                    case '"':
                    case '\'':
                        // Either quote character can open a string and only the same one closes
                        // it, so 'a"b' is the three-character string a"b.
                        tmpStr = NextQuotedString(c);
                        if (tmpStr == null)
                        {
                            return Token.Invalid;
                        }
                        return new Token(Token.TokenType.String, tmpStr);
                    default:
                        tmpStr = NextUnquotedString(c);
                        if (tmpStr == null)
                        {
                            return Token.Invalid;
                        }
                        switch (tmpStr)
                        {
                            case "null":
                                return Token.Null;
                            case "true":
                                return Token.True;
                            case "false":
                                return Token.False;
                            // The word _ directly followed by [ is the marker _[n]= that
                            // JSONWriter.WriteID writes; e.g. _[7]= yields an ID token "7". Any
                            // other shape after the [ yields Token.Invalid.
                            case "_":
                                tmpInt = PeekChar();
                                if (tmpInt != -1 && (char)tmpInt == '[')
                                {
                                    if (!EndOfStream)
                                    {
                                        NextChar();
                                    }
                                    tmpInt = NextChar();
                                    if (!IsStartNumber(tmpInt))
                                    {
                                        return Token.Invalid;
                                    }
                                    tmpStr = NextNumber((char)tmpInt);

                                    tmpInt = NextChar();
                                    if (tmpInt == -1 || (char)tmpInt != ']')
                                    {
                                        return Token.Invalid;
                                    }

                                    tmpInt = NextChar();
                                    if (tmpInt == -1 || (char)tmpInt != '=')
                                    {
                                        return Token.Invalid;
                                    }
                                    return new Token(Token.TokenType.ID, tmpStr);
                                }
                                break;
                        }
                        // Any other word stays a string, so unquoted member names such as {a:1}
                        // still parse.
                        return new Token(Token.TokenType.String, tmpStr);
                }
            }

            /// <summary>
            /// Collects c and the following characters up to, but not including, a bracket, brace,
            /// colon, comma, whitespace or end of stream; the stopping character is left for
            /// nextToken.
            /// </summary>
            private string NextUnquotedString(char c)
            {
                _stringBuilder.Length = 0;
                _stringBuilder.Append(c);
                while (true)
                {
                    int next = PeekChar();
                    if (next == -1 || next == '[' || next == ']' || next == ':' ||
                        next == '{' || next == '}' || next == ',' || char.IsWhiteSpace((char)next))
                    {
                        return _stringBuilder.ToString();
                    }
                    _stringBuilder.Append(NextChar());
                }
            }

            /// <summary>
            /// Reads up to the matching unescaped closing quote, keeping every backslash so
            /// Unescape can resolve escapes afterwards. The flag toggles on each backslash, so in
            /// "a\\" the second backslash cancels the first and the quote closes the string, while
            /// in "a\"b" the quote is kept. Returns null if the stream ends first, which nextToken
            /// reports as Token.Invalid.
            /// </summary>
            private string NextQuotedString(char c)
            {
                _stringBuilder.Length = 0;
                bool escape = false;
                while (true)
                {
                    int tmp = EndOfStream ? -1 : NextChar();
                    if (tmp == -1)
                    {
                        return null;
                    }
                    char c2 = (char)tmp;

                    if (c2 == c)
                    {
                        if (!escape)
                        {
                            return Unescape(_stringBuilder.ToString());
                        }
                        else
                        {
                            _stringBuilder.Append(c2);
                            escape = false;
                        }
                    }
                    else if (c2 == '\\')
                    {
                        escape = !escape;
                        _stringBuilder.Append(c2);
                    }
                    else
                    {
                        _stringBuilder.Append(c2);
                        escape = false;
                    }
                }
            }

            /// <summary>
            /// Accepts the characters a number may continue with, including e and E for the
            /// exponent; nextToken uses it to tell a number from a signed word such as -Infinity.
            /// </summary>
            private bool IsStartNumber(int c)
            {
                switch (c)
                {
                    case '+':
                    case '-':
                    case '.':
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'E':
                    case 'e':
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Collects c and every following sign, digit, dot or exponent letter without checking
            /// their order; e.g. -1.5e3 followed by a comma yields "-1.5e3". Returns null when the
            /// stream ends while reading, which callers turn into Token.Invalid.
            /// </summary>
            private string NextNumber(char c)
            {
                _stringBuilder.Length = 0;
                _stringBuilder.Append(c);
                while (true)
                {
                    int nextCharCode = PeekChar();
                    if (nextCharCode == -1)
                    {
                        return null;
                    }
                    switch (nextCharCode)
                    {
                        case '-':
                        case 'E':
                        case 'e':
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                        case '.':
                        case '+':
                            _stringBuilder.Append(NextChar());
                            break;
                        default:
                            return _stringBuilder.ToString();
                    }
                }
            }

            /// <summary>
            /// Immutable token: Tok is its kind and Value the text for numbers, strings and ID
            /// markers; punctuation and literals reuse the static instances below.
            /// </summary>
            internal class Token
            {
                public enum TokenType
                {
                    Invalid = 0,
                    EndOfStream,
                    StartObject,
                    StartArray,
                    EndObject,
                    EndArray,
                    EndMemberName,
                    NextElement,
                    ID,
                    IDRef,
                    Number,
                    String,
                    Null,
                    True,
                    False,
                    NaN,
                    PositiveInfinity,
                    NegativeInfinity
                }
                public readonly TokenType Tok;
                public readonly string Value;

                public Token(TokenType type, string val)
                {
                    Tok = type;
                    Value = val;
                }

                public int ToInt()
                {
                    return int.Parse(Value, JSONCulture);
                }
                public override string ToString()
                {
                    return Value;
                }
                public double ToDouble()
                {
                    return double.Parse(Value, JSONCulture);
                }
                /// <summary>
                /// Shared instances; the builder switches on Tok, so a freshly made token of the
                /// same kind behaves the same.
                /// </summary>
                public static Token Invalid = new Token(TokenType.Invalid, null);
                public static Token EndOfStream = new Token(TokenType.EndOfStream, null);
                public static Token StartObject = new Token(TokenType.StartObject, "{");
                public static Token StartArray = new Token(TokenType.StartArray, "[");
                public static Token EndObject = new Token(TokenType.EndObject, "}");
                public static Token EndArray = new Token(TokenType.EndArray, "]");
                public static Token EndMemberName = new Token(TokenType.EndMemberName, ":");
                public static Token NextElement = new Token(TokenType.NextElement, ",");
                public static Token Null = new Token(TokenType.Null, null);
                public static Token True = new Token(TokenType.True, null);
                public static Token False = new Token(TokenType.False, null);
                public static Token NaN = new Token(TokenType.NaN, null);
                public static Token PositiveInfinity = new Token(TokenType.PositiveInfinity, null);
                public static Token NegativeInfinity = new Token(TokenType.NegativeInfinity, null);
            }
        }

        /// <summary>
        /// Returns the smallest integer type that holds a whole number, or a double when there is a
        /// fraction or exponent. E.g. "42" gives int 42, "3000000000" exceeds int.MaxValue but fits
        /// uint so gives uint, "-3000000000" gives long, and "1.5" or "1e5" give double.
        /// </summary>
        static object ParseNumber(string val)
        {
            if (!StringIsNonFractionalNumber((val)))
            {
                return double.Parse(val, (CultureInfo.InvariantCulture).NumberFormat);
            }
            else
            {
                if (val[0] == '-')
                {
                    // negative numbers are always signed
                    long temp = long.Parse(val);
                    if (temp >= int.MinValue && temp <= int.MaxValue)
                    {
                        return (int)temp;
                    }
                    else
                    {
                        return temp;
                    }
                }
                else
                {
                    ulong temp = ulong.Parse(val);
                    if (temp <= int.MaxValue)
                    {
                        return (int)temp;
                    }
                    else if (temp <= uint.MaxValue)
                    {
                        return (uint)temp;
                    }
                    else if (temp <= long.MaxValue)
                    {
                        return (long)temp;
                    }
                    else
                    {
                        return temp;
                    }
                }
            }
        }

        /// <summary>
        /// True when the text is an optional sign followed only by digits; "-12" is true, while
        /// "1e5" stops at e and is false.
        /// </summary>
        static bool StringIsNonFractionalNumber(string val)
        {
            int pos = 0;
            if (val[pos] == '+' || val[pos] == '-')
            {
                pos++;
            }
            while (pos < val.Length && Char.IsNumber(val[pos]))
            {
                pos++;
            }
            return pos == val.Length;
        }

        /// <summary>
        /// Tracks the position in the output with WriterStates flags and a stack holding the states
        /// of the enclosing containers, inserting commas and rejecting calls that would nest
        /// wrongly. For {"a":1,"b":2}: WriteStartObject sets StartObject; WriteMember "a" writes no
        /// comma because Start is set and sets MemberValue; the value writes no comma and resets
        /// the state to Object; WriteMember "b" sees neither flag and writes the comma.
        /// </summary>
        private class JSONWriter
        {
            // JSONWriter is a helper class that writes correctly formed JSON data,
            // keeping track of any state that may require punctuation
            TextWriter writer;
            private readonly InternalJSONFormatter _formatter;
            /// <summary>
            /// Saved states of the enclosing containers; every WriteStart call pushes and every
            /// WriteEnd call pops, so starts and ends must balance.
            /// </summary>
            Stack s = new Stack();

            /// <summary>
            /// Unknown marks the top level, Start a container with nothing written yet, Identifier
            /// a pending _[n]= marker and MemberValue a member name awaiting its value;
            /// ValueAllowed lists the states in which a value may be written.
            /// </summary>
            [Flags]
            enum WriterStates
            {
                Unknown = 1,
                Start = 2,
                Identifier = 4,
                Array = 8,
                Object = 16,
                MemberValue = 32,

                StartArray = Start | Array,
                StartObject = Start | Object,

                ValueAllowed = Unknown | Array | MemberValue

            }
            /// <summary>
            /// Top level with nothing written yet.
            /// </summary>
            WriterStates state = WriterStates.Unknown | WriterStates.Start;

            public JSONWriter(InternalJSONFormatter jsonFormatter, TextWriter w)
            {
                _formatter = jsonFormatter;
                writer = w;
            }

            /// <summary>
            /// Wraps the stream in a StreamWriter that is only flushed, never disposed; output
            /// reaches the stream only after Flush.
            /// </summary>
            public JSONWriter(InternalJSONFormatter jsonFormatter, Stream s)
            {
                if (!s.CanWrite)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONStreamNotWritable);
                }
                _formatter = jsonFormatter;
                writer = new StreamWriter(s);
            }

            /// <summary>
            /// Writes the separating comma unless this is the first value in its container, it
            /// follows an _[n]= marker, or it follows a member name.
            /// </summary>
            private void BeforeWriteValue()
            {
                if ((state & (WriterStates.Start | WriterStates.Identifier | WriterStates.MemberValue)) == 0)
                {
                    writer.Write(",");
                }
            }

            /// <summary>
            /// Clears Start and Identifier so the next sibling gets a comma; after a member's value
            /// the state drops back to plain Object so the next WriteMember is accepted.
            /// </summary>
            private void AfterWriteValue()
            {
                state &= ~WriterStates.Start &
                         ~WriterStates.Identifier;
                if ((state & WriterStates.MemberValue) != 0)
                {
                    state = WriterStates.Object;
                }
            }

            /// <summary>
            /// Inside an object a value needs WriteMember first, since StartObject and Object are
            /// not in ValueAllowed. The current state is saved so WriteEndObject can restore it,
            /// e.g. restoring MemberValue for an object written as a member's value.
            /// </summary>
            public void WriteStartObject()
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONNewObjectNotExpected);
                }
                BeforeWriteValue();
                s.Push(state);
                state = WriterStates.StartObject;

                writer.Write('{');
            }

            /// <summary>
            /// Restores the parent's saved state before AfterWriteValue, so the comma for the next
            /// sibling is decided by the parent's flags.
            /// </summary>
            public void WriteEndObject()
            {
                if ((state & WriterStates.Object) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONWriteEndObjectButNotObject);
                }
                state = (WriterStates)s.Pop();
                writer.Write('}');
                AfterWriteValue();
            }

            public void WriteStartArray()
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONNewArrayNotExpected);
                }
                BeforeWriteValue();
                s.Push(state);
                state = WriterStates.StartArray;

                writer.Write('[');
            }

            /// <summary>
            /// Accepted at top level or inside an object with no member pending; writes "name": and
            /// switches to MemberValue so exactly one value must follow.
            /// </summary>
            public void WriteMember(string memberName)
            {
                if ((state & (WriterStates.Unknown | WriterStates.Object)) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONMemberNotExpected);
                }

                BeforeWriteValue();
                writer.Write(string.Format(JSONCulture, "\"{0}\":", memberName));
                state = WriterStates.MemberValue;
            }

            /// <summary>
            /// Mirror of WriteEndObject for arrays.
            /// </summary>
            public void WriteEndArray()
            {
                if ((state & WriterStates.Array) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONWriteEndArrayButNotArray);
                }
                state = (WriterStates)s.Pop();
                writer.Write(']');
                AfterWriteValue();
            }

            /// <summary>
            /// Writes the _[n]= marker that JSONFormat.GeoBaseJSON puts in front of the value it
            /// names. Setting Identifier keeps the following value from writing a comma of its own,
            /// and a second marker before that value is rejected.
            /// </summary>
            public void WriteID(int id)
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONIdentifierNotExpected);
                }
                if ((state & WriterStates.Identifier) != 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONIdentifierAlreadyWritten);
                }

                BeforeWriteValue();
                state |= WriterStates.Identifier;
                // ID's are only written in Geobase JSON format
                writer.Write(string.Format(JSONCulture, "_[{0}]=", id));
            }

            /// <summary>
            /// Writes a reference as a one-member object, {"_ref":n} for GeoBaseJSON and {"_r":n}
            /// for StandardJSON, matching what the tokenizer resolves.
            /// </summary>
            public void WriteIDRef(int id, JSONFormat format)
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONIDRefNotExpected);
                }

                WriteStartObject();
                if (format == JSONFormat.GeoBaseJSON)
                {
                    WriteMember(REF_MEMBER);
                }
                else
                {
                    WriteMember(STDREF_MEMBER);
                }
                WriteValue(id);
                WriteEndObject();
            }

            /// <summary>
            /// Doubles and floats use the round-trip "R" format so parsing gives back the same
            /// value; NaN and the infinities become the bare words NaN, Infinity and -Infinity that
            /// nextToken recognizes. int and long use the invariant culture; other numeric types
            /// use their own ToString.
            /// </summary>
            void WriteNumericPrimitive(object value)
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONValueNotExpected);
                }
                BeforeWriteValue();
                if (value is double)
                {
                    if (double.IsNaN((double)value))
                    {
                        writer.Write("NaN");
                    }
                    else if (double.IsPositiveInfinity((double)value))
                    {
                        writer.Write("Infinity");
                    }
                    else if (double.IsNegativeInfinity((double)value))
                    {
                        writer.Write("-Infinity");
                    }
                    else
                    {
                        writer.Write(((double)value).ToString("R", CultureInfo.InvariantCulture));
                    }
                }
                else if (value is float)
                {
                    if (float.IsNaN((float)value))
                    {
                        writer.Write("NaN");
                    }
                    else if (float.IsPositiveInfinity((float)value))
                    {
                        writer.Write("Infinity");
                    }
                    else if (float.IsNegativeInfinity((float)value))
                    {
                        writer.Write("-Infinity");
                    }
                    else
                    {
                        writer.Write(((float)value).ToString("R", CultureInfo.InvariantCulture));
                    }
                }
                else if (value is int)
                {
                    writer.Write(((int)value).ToString(JSONCulture));
                }
                else if (value is long)
                {
                    writer.Write(((long)value).ToString(JSONCulture));
                }
                else
                {
                    writer.Write(value.ToString());
                }
                AfterWriteValue();
            }

            public void WriteValue(bool value)
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONValueNotExpected);
                }
                BeforeWriteValue();
                if (value)
                {
                    writer.Write("true");
                }
                else
                {
                    writer.Write("false");
                }
                AfterWriteValue();
            }

            public void WriteValue(byte value)
            {
                WriteNumericPrimitive(value);
            }

            /// <summary>
            /// A char is written as a one-character string.
            /// </summary>
            public void WriteValue(char value)
            {
                WriteValue(value.ToString(JSONCulture));
            }

            /// <summary>
            /// Converts to UTC and writes the universal sortable "u" pattern ending in Z;
            /// InnerDeserialize parses it back as a UTC time.
            /// </summary>
            public void WriteValue(DateTime value)
            {
                WriteValue(value.ToUniversalTime().ToString("u", JSONCultureInfo.DateTimeFormat));
            }

            public void WriteValue(decimal value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(double value)
            {
                WriteNumericPrimitive(value);
            }

            /// <summary>
            /// Enums whose type carries JSONSerializeAsInt are written as numbers and all others by
            /// name, matching the two branches InnerDeserialize uses to read them.
            /// </summary>
            public void WriteValue(Enum value)
            {
                if (_formatter.AttributeCache.GetCustomAttributes(value.GetType(), typeof(JSONSerializeAsInt), true).Length > 0)
                {
                    WriteValue((int)(object)value);
                    return;
                }

                WriteValue(value.ToString());
            }

            /// <summary>
            /// Written in Guid's default format, which new Guid(string) in InnerDeserialize
            /// accepts.
            /// </summary>
            public void WriteValue(Guid value)
            {
                WriteValue(value.ToString());
            }

            public void WriteValue(short value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(int value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(long value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(sbyte value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(float value)
            {
                WriteNumericPrimitive(value);
            }

            /// <summary>
            /// Every string passes through Escape, so quotes, backslashes and control characters
            /// are written as escapes inside the literal.
            /// </summary>
            public void WriteValue(string value)
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONValueNotExpected);
                }
                BeforeWriteValue();
                writer.Write('"');
                writer.Write(Escape(value));
                writer.Write('"');
                AfterWriteValue();
            }

            /// <summary>
            /// Written as its tick count; InnerDeserialize rebuilds it with new TimeSpan(ticks).
            /// </summary>
            public void WriteValue(TimeSpan value)
            {
                WriteNumericPrimitive(value.Ticks);
            }

            public void WriteValue(ushort value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(uint value)
            {
                WriteNumericPrimitive(value);
            }

            public void WriteValue(ulong value)
            {
                WriteNumericPrimitive(value);
            }

            /// <summary>
            /// Dispatches on the exact runtime type to the typed overloads, covering bool, char,
            /// the numeric types, DateTime, Guid, TimeSpan, enums and string; any other type throws
            /// PrimitiveValueCannotBeSerialized. A null value fails at GetType, so nulls go through
            /// WriteNull.
            /// </summary>
            public void WriteValue(object value)
            {
                var t = value.GetType();
                if (t.Equals(typeof(bool)))
                {
                    WriteValue((bool)value);
                }
                else if (t.Equals(typeof(byte)))
                {
                    WriteValue((byte)value);
                }
                else if (t.Equals(typeof(char)))
                {
                    WriteValue((char)value);
                }
                else if (t.Equals(typeof(DateTime)))
                {
                    WriteValue((DateTime)value);
                }
                else if (t.Equals(typeof(decimal)))
                {
                    WriteValue((decimal)value);
                }
                else if (t.Equals(typeof(double)))
                {
                    WriteValue((double)value);
                }
                else if (typeof(Enum).IsAssignableFrom(t))
                {
                    WriteValue((Enum)value);
                }
                else if (t.Equals(typeof(Guid)))
                {
                    WriteValue((Guid)value);
                }
                else if (t.Equals(typeof(short)))
                {
                    WriteValue((short)value);
                }
                else if (t.Equals(typeof(int)))
                {
                    WriteValue((int)value);
                }
                else if (t.Equals(typeof(long)))
                {
                    WriteValue((long)value);
                }
                else if (t.Equals(typeof(sbyte)))
                {
                    WriteValue((sbyte)value);
                }
                else if (t.Equals(typeof(float)))
                {
                    WriteValue((float)value);
                }
                else if (t.Equals(typeof(string)))
                {
                    WriteValue((string)value);
                }
                else if (t.Equals(typeof(TimeSpan)))
                {
                    WriteValue((TimeSpan)value);
                }
                else if (t.Equals(typeof(ushort)))
                {
                    WriteValue((ushort)value);
                }
                else if (t.Equals(typeof(uint)))
                {
                    WriteValue((uint)value);
                }
                else if (t.Equals(typeof(ulong)))
                {
                    WriteValue((ulong)value);
                }
                else
                {
                    throw new GeoBaseInternalException(InternalExceptions.PrimitiveValueCannotBeSerialized);
                }
            }

            /// <summary>
            /// Accepted wherever a value is; writes the literal null.
            /// </summary>
            public void WriteNull()
            {
                if ((state & WriterStates.ValueAllowed) == 0)
                {
                    throw new GeoBaseInternalException(InternalExceptions.JSONValueNotExpected);
                }
                BeforeWriteValue();
                writer.Write("null");
                AfterWriteValue();
            }

            /// <summary>
            /// Must be called once writing is finished, since the StreamWriter buffers its output.
            /// </summary>
            public void Flush()
            {
                writer.Flush();
            }
        }

        /// <summary>
        /// Every custom-attribute lookup in this class, including JSONWriter's enum check, goes
        /// through this cache.
        /// </summary>
        internal GeoStream.CustomAttributeCache AttributeCache = new GeoStream.CustomAttributeCache(1000);

        // Client version, not geobase version, this indicates what major interoperability mode we are operating in. This allows us to maintain flexibility while providing legacy support.
        private Version _clientVersion = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// When true, a _class the binder can't resolve is replaced by DefaultType instead of
        /// raising an error.
        /// </summary>
        public bool ReplaceUnknownWithDefault;
        /// <summary>
        /// Also used as the type of any object that has no _class member; when null, such an object
        /// throws.
        /// </summary>
        public Type DefaultType;
        private bool isDisposed;

        private StreamingContext _context;
        private ISurrogateSelector _surrogateSelector;
        /// <summary>
        /// Resolves _class pairs during reading; replaceable through the Binder property.
        /// </summary>
        private SerializationBinder _binder = new JSONSerializationBinder();

        /// <summary>
        /// Backing fields of auto-properties are named like &lt;Name&gt;k__BackingField; this
        /// suffix identifies them.
        /// </summary>
        const string BackingFieldSuffix = ">k__BackingField";
        #endregion
        #region Constructors

        /// <summary>
        /// Registers no surrogates; a null selector is replaced by an empty SurrogateSelector.
        /// </summary>
        public InternalJSONFormatter(ISurrogateSelector selector, StreamingContext context)
        {
            if (selector != null)
            {
                _surrogateSelector = selector;
            }
            else
            {
                _surrogateSelector = new SurrogateSelector();
            }
            _context = context;
        }
        /// <summary>
        /// Registers the built-in surrogates. FindSurrogate matches registrations by assignability,
        /// so the Exception and Type entries also cover their subclasses, and one
        /// StreetLinkSurrogate or StreetSurrogate instance serves several related types.
        /// Registering a type twice throws, since AddSurrogate uses Dictionary.Add.
        /// </summary>
        public InternalJSONFormatter()
            : this(null, new StreamingContext())
        {

            AddSurrogate(typeof(ArrayList), new ArrayListSurrogate());
            AddSurrogate(typeof(Hashtable), new HashtableSurrogate());

            AddSurrogate(typeof(Dictionary<string, object>), new DictionarySurrogate<string, object>());
            AddSurrogate(typeof(Dictionary<string, int[]>), new DictionarySurrogate<string, int[]>());
            AddSurrogate(typeof(Dictionary<string, string>), new DictionarySurrogate<string, string>());
            AddSurrogate(typeof(Dictionary<string, VectorStyleVersion[]>), new DictionarySurrogate<string, VectorStyleVersion[]>());
            AddSurrogate(typeof(Dictionary<string, Dictionary<string, VectorStyleVersion[]>>), new DictionarySurrogate<string, Dictionary<string, VectorStyleVersion[]>>());

            AddSurrogate(typeof(JSONObject), new JSONObjectSurrogate());
            AddSurrogate(typeof(JSONArray), new JSONArraySurrogate());

            var streetLinkSurrogate = new StreetLinkSurrogate(this);
            AddSurrogate(typeof(StreetLink), streetLinkSurrogate);
            AddSurrogate(typeof(RemoteStreetLink), streetLinkSurrogate);
            AddSurrogate(typeof(LocalStreetLink), streetLinkSurrogate);

            AddSurrogate(typeof(BoundingBox), new BoundingBoxSurrogate());

            var streetSurrogate = new StreetSurrogate();
            AddSurrogate(typeof(Street), streetSurrogate);
            AddSurrogate(typeof(RemoteStreet), streetSurrogate);
            AddSurrogate(typeof(Zennetia.GeoBase.InternalAPI.Routing.AccessPath.PathPoint), new PathPointSurrogate());
            AddSurrogate(typeof(LatLon), new LatLonSurrogate());
            AddSurrogate(typeof(LatLon[]), new LatLonArraySurrogate());
            AddSurrogate(typeof(Exception), new ExceptionSurrogate());
            AddSurrogate(typeof(Type), new TypeSurrogate());
            AddSurrogate(typeof(System.Drawing.Rectangle), new RectangleSurrogate());
            AddSurrogate(typeof(Point), new PointSurrogate());
            AddSurrogate(typeof(Set<string>), new SetSurrogate<string>());

            AddSurrogate(typeof(Zennetia.GeoBase.Routing.Route), new RouteSurrogate());
            AddSurrogate(typeof(Zennetia.GeoBase.Routing.RouteHighlightData), new RouteHighlightDataSurrogate());
        }
        #endregion

        /// <summary>
        /// Clears the surrogate table, after which FindSurrogate finds nothing; a repeated call
        /// returns at once.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        public void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            if (disposing)
            {
                surrogates.Clear();
            }
        }

        #region Public Properties
        public SerializationBinder Binder
        {
            get { return _binder; }
            set { _binder = value; }
        }

        public StreamingContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get { return _surrogateSelector; }
            set { _surrogateSelector = value; }
        }

        public Version ClientVersion
        {
            get { return _clientVersion; }
            set
            {
                if (value == null)
                {

                    _clientVersion = UNDEFINED_CLIENT_VERSION;
                }
                else
                {
                    _clientVersion = value;
                }
                if (_clientVersion >= MIN_VERSION_3_5)
                {
                    GeoStreamMode |= GeoStreamMode.Version_3_5;
                }
                if (_clientVersion >= MIN_VERSION_3_5_1_3)
                {
                    GeoStreamMode |= GeoStreamMode.Version_3_5_1_3;
                }
            }
        }

        /// <summary>
        /// Matched against SerializeAttribute.OnlyIf in getFilteredAttributes.
        /// </summary>
        public GeoStreamMode GeoStreamMode { get; set; }
        #endregion

        #region Deserialization
        /// <summary>
        /// Parses the stream into the untyped tree without building typed objects; the tree can
        /// later be passed to Deserialize(object, stage).
        /// </summary>
        public object Tokenize(System.IO.Stream serializationStream)
        {
            return JSONTokenizer.Tokenize(serializationStream);
        }

        /// <summary>
        /// The Full stage records each built object on its tree node, so repeated references
        /// resolve to one instance.
        /// </summary>
        public object Deserialize(System.IO.Stream serializationStream)
        {
            return Deserialize(serializationStream, JSONDeserializeStage.Full);
        }

        /// <summary>
        /// The whole stream is tokenized first; with no expected type, the root's type comes from
        /// its own _class member.
        /// </summary>
        public object Deserialize(System.IO.Stream serializationStream, JSONDeserializeStage stage)
        {
            return Deserialize(Tokenize(serializationStream), stage);
        }

        public object Deserialize(object obj, JSONDeserializeStage stage)
        {
            return InnerDeserialize(obj, null, stage);
        }

        /// <summary>
        /// Converts one tree node to a value of expectedType. A JSONObject or JSONArray whose
        /// Object is already set was built earlier in this Full-stage pass, so that instance is
        /// returned; this is how shared references and cycles come back as shared objects. Plain
        /// values are converted by expected type, with enums, DateTime, Guid, TimeSpan and
        /// Nullable&lt;T&gt; handled specially and everything else through Convert.ChangeType.
        /// </summary>
        private object InnerDeserialize(object obj, Type expectedType, JSONDeserializeStage stage)
        {
            if (obj == null)
                return null;

            if (obj is JSONObject)
            {
                JSONObject jo = (obj as JSONObject);
                if (jo.Object != null)
                {
                    return jo.Object;
                }
                else
                {
                    return DeserializeObject(jo, expectedType, stage);
                }
            }
            else if (obj is JSONArray)
            {
                JSONArray ja = (obj as JSONArray);
                if (ja.Object != null)
                {
                    return ja.Object;
                }
                // A Dictionary<,> target is read from an array of [key, value] pairs rather than
                // from an object.
                if (IsDictionaryType(expectedType))
                {
                    return DeserializeDictionary(ja, expectedType, stage);
                }
                return DeserializeArray(ja, expectedType, stage);
            }
            else
            {
                // With no target type, values keep the types the tokenizer and ParseNumber gave
                // them: int, uint, long, ulong, double, bool or string.
                if (expectedType == null || expectedType == typeof(object))
                    return obj;
                if (expectedType.IsEnum)
                {
                    if (AttributeCache.GetCustomAttributes(expectedType, typeof(JSONSerializeAsInt), true).Length > 0)
                    {
                        return Enum.ToObject(expectedType, Convert.ToInt64(obj, JSONCulture));
                    }
                    else
                    {
                        // Enum names are matched ignoring case.
                        return Enum.Parse(expectedType, obj.ToString(), true);
                    }
                }
                else if (expectedType == typeof(DateTime))
                {
                    string val = obj.ToString();
                    // The literal now is accepted as the current local time.
                    if (val == "now")
                    {
                        return DateTime.Now;
                    }

                    // Accepts both the "u" form JSONWriter writes and the "s" form without the
                    // trailing Z, reading either as UTC.
                    return DateTime.ParseExact(val, new[] { "u", "s" }, JSONCultureInfo.DateTimeFormat,
                        DateTimeStyles.AssumeUniversal);
                }
                else if (expectedType == typeof(Guid))
                {
                    return new Guid(obj.ToString());
                }
                else if (expectedType.IsAssignableFrom(typeof(TimeSpan)))
                {
                    // TimeSpan values are read as tick counts, matching
                    // JSONWriter.WriteValue(TimeSpan).
                    return new TimeSpan(Convert.ToInt64(obj, JSONCulture));
                }
                else if (expectedType.IsGenericType && expectedType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // Nullable<T> is read as T; a JSON null has already returned null at the top
                    // of this method.
                    return InnerDeserialize(obj, Nullable.GetUnderlyingType(expectedType), stage);
                }
                else
                {
                    // E.g. an int 5 from the parser becomes 5.0 for a double member; a value that
                    // can't be converted makes Convert throw.
                    return Convert.ChangeType(obj, expectedType, JSONCulture);
                }
            }
        }

        /// <summary>
        /// Builds an Array for array or untyped targets and hands other System list types to
        /// DeserializeList. The dimensions come from the outer array and its first element, so
        /// [[1,2,3],[4,5,6]] read as int[,] gives dims {2, 3}. The array is stored on obj.Object
        /// before its elements are read, so elements referring back to it get the same instance.
        /// </summary>
        private object DeserializeArray(JSONArray obj, Type expectedType, JSONDeserializeStage stage)
        {
            Array ret = null;
            Type elementType = typeof(object);
            if (expectedType != null && expectedType.HasElementType)
            {
                elementType = expectedType.GetElementType();
            }
            if (expectedType == null || expectedType == typeof(object))
            {
                // no expected type, just create an object array
                ret = Array.CreateInstance(typeof(object), obj.Count);
            }
            else if (expectedType.IsArray)
            {
                int[] dims = new int[expectedType.GetArrayRank()];
                JSONArray jadim = obj;
                for (int i = 0; i < dims.Length; i++)
                {
                    if (jadim == null)
                    {
                        throw new JSONFormatException(string.Format("Expected a {0} dimensional array, but JSON array has fewer dimensions", dims.Length));
                    }
                    dims[i] = jadim.Count;
                    if (obj.Count > 0) // protect against Array Index exceptions on empty arrays
                    {
                        jadim = obj[0] as JSONArray;
                    }
                    else
                    {
                        jadim = null;
                    }
                }
                ret = Array.CreateInstance(elementType, dims);
            }
            if (ret != null)
            {
                if (stage == JSONDeserializeStage.Full)
                {
                    // only placeholder on the full step
                    obj.Object = ret;
                }
                DeserializeArray(obj, elementType, ret, new int[ret.Rank], 0, stage);

                return ret;
            }
            if (IsArrayLikeType(expectedType))
            {
                return DeserializeList(obj, expectedType, stage);
            }
            // Any other target, such as a class when the JSON holds an array, can't be filled from
            // an array.
            throw new JSONFormatException("Cannot deserialize a JSON array to a " + expectedType.Name + ".");
        }

        /// <summary>
        /// Fills a by recursion over its dimensions, index holding the current position: the
        /// innermost rank sets elements and the outer ranks descend into sub-arrays. Each JSON
        /// array must have exactly its dimension's length, so [[1,2],[3]] read as int[,] fails on
        /// the second row.
        /// </summary>
        private void DeserializeArray(JSONArray obj, Type expectedElementType, Array a, int[] index, int rank, JSONDeserializeStage stage)
        {
            if (obj == null || obj.Count != (a.GetUpperBound(rank) - a.GetLowerBound(rank) + 1))
            {
                throw new JSONFormatException("Multidimensional array is not regular");
            }
            index[rank] = a.GetLowerBound(rank);
            while (index[rank] <= a.GetUpperBound(rank))
            {
                if (rank == a.Rank - 1)
                {
                    a.SetValue(InnerDeserialize(obj[index[rank]], expectedElementType, stage), index);
                }
                else
                {
                    DeserializeArray(obj[index[rank]] as JSONArray, expectedElementType, a, index, rank + 1, stage);
                }
                index[rank]++;
            }
        }

        /// <summary>
        /// Returns a jagged object[][] of [key, value] pairs rather than a dictionary instance;
        /// e.g. [["a",1],["b",2]] for Dictionary&lt;string,object&gt; gives {{"a",1},{"b",2}}. Each
        /// element of obj must itself be a JSONArray with at least two items.
        /// </summary>
        private Array DeserializeDictionary(JSONArray obj, Type expectedType, JSONDeserializeStage stage)
        {
            // Dictionaries are represented in JSON using an array of key-value pair arrays
            // A align two arrays is formed, representing the keys of the dictionary and the values
            // respectively, then deserialized as normal arrays. An array of key-value pairs
            // with length of the dictionary is then created to accomodate the (unsortable) dictionary.
            var JSONKeys = new JSONArray();
            var JSONValues = new JSONArray();
            foreach (JSONArray pair in obj)
            {
                JSONKeys.Add(pair[0]);
                JSONValues.Add(pair[1]);
            }

            var generics = expectedType.GetGenericArguments();
            var keys = (object[])DeserializeArray(JSONKeys, generics[0].MakeArrayType(), stage);
            var values = (object[])DeserializeArray(JSONValues, generics[1].MakeArrayType(), stage);
            var ret = new object[obj.Count][];
            for (int i = 0; i < keys.Length; i++)
            {
                ret.SetValue(new[] { keys[i], values[i] }, i);
            }
            
            if (stage == JSONDeserializeStage.Full)
            {
                obj.Object = ret;
            }
            
            return ret;
        }

        /// <summary>
        /// Creates the list through a constructor taking a capacity, passing the element count, or
        /// else a parameterless one, and fills it with Add. A List&lt;T&gt; uses T as element type,
        /// while an open generic parameter, which has no FullName, leaves it as object. The list is
        /// stored on obj.Object before its elements are read, so self-references resolve to it.
        /// </summary>
        private IList DeserializeList(JSONArray obj, Type expectedType, JSONDeserializeStage stage)
        {
            IList ret = null;
            ConstructorInfo ctor = null;
            if ((ctor = expectedType.GetConstructor(new Type[] { typeof(int) })) != null)
            {
                ret = (IList)ctor.Invoke(new object[] { obj.Count });
            }
            else if ((ctor = expectedType.GetConstructor(new Type[] { })) != null)
            {
                ret = (IList)ctor.Invoke(new object[] { });
            }

            if (ret == null)
            {
                throw new JSONFormatException("No suitable constructor could be found to deserialize a " + expectedType.Name + ".");
            }

            Type elementType = typeof(object);
            if (expectedType.IsGenericType)
            {
                var genericArgs = expectedType.GetGenericArguments();
                if (genericArgs.Length != 1)
                {
                    throw new JSONFormatException("Cannot deserialize an IList implementation with " + genericArgs.Length + " generic arguments.");
                }
                if (genericArgs[0].FullName != null)
                {
                    elementType = genericArgs[0];
                }
            }
            if (stage == JSONDeserializeStage.Full)
            {
                obj.Object = ret;
            }
            for (int i = 0; i < obj.Count; i++)
            {
                ret.Add(InnerDeserialize(obj[i], elementType, stage));
            }
            return ret;
        }

        /// <summary>
        /// Resolves a _class pair [type name, assembly] through Binder. An unresolved type becomes
        /// DefaultType when ReplaceUnknownWithDefault is set, throws when throwNotFoundError is
        /// set, and is returned as null otherwise; a value that isn't exactly two strings always
        /// throws.
        /// </summary>
        private Type GetTypeFromJsonTypeArray(JSONArray jaType, bool throwNotFoundError)
        {
            if (jaType == null || jaType.Count != 2 || !(jaType[0] is string) || !(jaType[1] is string))
            {
                throw new SerializationException(string.Format("'{0}' member does not consist of an array of two strings", CLASS_MEMBER));
            }
            string className = (string)jaType[0];
            string assembly = (string)jaType[1];
            Type c = Binder.BindToType(assembly, className);
            if (c == null)
            {
                if (ReplaceUnknownWithDefault)
                {
                    c = DefaultType;
                }
                else if (throwNotFoundError)
                {
                    string typeName = string.Format("{0},{1}", assembly, className);
                    throw new SerializationException(string.Format("Type {0} not found.", typeName));
                }
            }
            return c;
        }

        /// <summary>
        /// Objects without _class fall back to DefaultType, so setting DefaultType lets plain JSON
        /// objects be read into one known type.
        /// </summary>
        private Type GetObjectType(JSONObject obj)
        {
            Type objectType = null;
            if (!obj.ContainsKey(CLASS_MEMBER))
            {
                if (DefaultType == null)
                {
                    throw new SerializationException(string.Format("JSONObject does not contain expected '{0}' key", CLASS_MEMBER));
                }
                objectType = DefaultType;
            }
            else
            {
                JSONArray jaType = obj[CLASS_MEMBER] as JSONArray;
                objectType = GetTypeFromJsonTypeArray(jaType, true);
            }
            return objectType;
        }

        /// <summary>
        /// Returns the first registration in the dictionary's enumeration whose key is assignable
        /// from objectType and whose MinVersion does not exceed ClientVersion; when several keys
        /// match, that enumeration order decides which wins.
        /// </summary>
        private IJSONSerializationSurrogate FindSurrogate(Type objectType)
        {
            IJSONSerializationSurrogate surrogate = null;
            foreach (KeyValuePair<Type, IJSONSerializationSurrogate> pair in surrogates)
            {
                if (pair.Key.IsAssignableFrom(objectType) && (ClientVersion >= pair.Value.MinVersion))
                {
                    surrogate = pair.Value;
                    break;
                }
            }
            return surrogate;
        }

        private bool HasSurrogate(Type objectType)
        {
            return FindSurrogate(objectType) != null;
        }

        /// <summary>
        /// Chooses how to build the object, in this order: IJSONSerializable types construct
        /// themselves from the JSONObject; a Quick stage skips anything not marked for it; types
        /// without JSONSerializableAttribute go to their surrogate through a SerializationInfo;
        /// marked types are created by their parameterless constructor and filled field by field
        /// and property by property.
        /// </summary>
        private object DeserializeObject(JSONObject obj, Type expectedType, JSONDeserializeStage stage)
        {
            if (expectedType == typeof(JSONObject))
            {
                return obj;
            }
            Type objectType = GetObjectType(obj);

            // IJSONSerializable types need a public parameterless constructor for
            // Activator.CreateInstance.
            if (typeof(IJSONSerializable).IsAssignableFrom(objectType))
            {
                IJSONSerializable deserializeObj = (IJSONSerializable)Activator.CreateInstance(objectType);
                deserializeObj.FromJSON(obj);
                return deserializeObj;
            }

            // In the Quick stage a type is built only if one of its JSONSerializableAttribute
            // instances sets DeserializeStage to Quick or, when it has none, a surrogate handles
            // it; anything else yields null.
            if (stage == JSONDeserializeStage.Quick)
            {
                var serAttribs = AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializableAttribute), true);
                bool success = false;
                if (serAttribs.Length > 0)
                {
                    foreach (JSONSerializableAttribute a in serAttribs)
                    {
                        if (a.DeserializeStage == JSONDeserializeStage.Quick)
                        {
                            success = true;
                            break;
                        }
                    }
                }
                else if (HasSurrogate(objectType))
                {
                    success = true;
                }
                if (!success)
                {
                    return null;
                }
            }
            // Lookup the type of the object
            IJSONSerializationSurrogate surrogate = null;
            if (AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializableAttribute), true).Length == 0)
            {
                surrogate = FindSurrogate(objectType);
            }
            object ret;
            if (surrogate != null)
            {
                // guessFields is true for types that don't implement ISerializable, letting each
                // member value be typed from a field of the same name.
                var serInfo = GetObjectSerializationInfo(obj, objectType, !(typeof(ISerializable).IsAssignableFrom(objectType)), stage);
                // Let it decide how to construct its own type
                ret = surrogate.Deserialize(serInfo, objectType);
            }
            else
            {
                // See if its flagged as Serializable
                if (AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializableAttribute), true).Length == 0)
                {
                    throw new SerializationException(string.Format("Cannot deserialize object of type \"{0}\": Class is not flagged as JSONSerializable", objectType.Name));
                }
                // default constructor
                if (objectType.IsClass)
                {
                    // Non-public parameterless constructors are accepted as well.
                    ConstructorInfo defaultCtor = objectType.GetConstructor(BindingFlags.Public | BindingFlags.Instance |
                                                                            BindingFlags.NonPublic, null, new Type[] { }, null);
                    if (defaultCtor == null)
                    {
                        throw new SerializationException(string.Format("Cannot deserialize object of type \"{0}\": Object has no parameterless constructor", objectType.Name));
                    }
                    ret = defaultCtor.Invoke(new object[] { });
                }
                else
                {
                    // Value types always have a default instance; members are then set on the
                    // boxed copy that is returned.
                    ret = Activator.CreateInstance(objectType);
                }

                if (ret == null)
                {
                    throw new SerializationException(string.Format("Cannot deserialize object of type \"{0}\": Unable to construct using default constructor", objectType.Name));
                }
                if (stage == JSONDeserializeStage.Full)
                {
                    // only placeholder on the full step
                    obj.Object = ret;
                }
                // Fields are set before properties, so property setters see the field values
                // already read.
                DeserializeFields(obj, stage, objectType, ret);
                DeserializeProperties(obj, stage, objectType, ret);
            }

            return ret;
        }

        /// <summary>
        /// Walks every instance field of the type and its bases; a field takes part only if it
        /// isn't [NonSerialized] and IsFieldDeserialized accepts it. The JSON key is the
        /// attribute's SerializeAs name or else the field name, and a missing key throws unless the
        /// field is optional.
        /// </summary>
        private void DeserializeFields(JSONObject obj, JSONDeserializeStage stage, Type objectType, object ret)
        {
            FieldInfo[] fields = GetFieldsForType(objectType);

            foreach (FieldInfo fi in fields)
            {
                bool optional;
                string deserializeFrom;
                if (!fi.IsNotSerialized && IsFieldDeserialized(fi, out deserializeFrom, out optional))
                {
                    string key;
                    if (deserializeFrom != null)
                    {
                        key = deserializeFrom;
                    }
                    else
                    {
                        key = fi.Name;
                    }
                    if (obj.ContainsKey(key))
                    {
                        fi.SetValue(ret, InnerDeserialize(obj[key], fi.FieldType, stage));
                    }
                    else if (!optional)
                    {
                        throw new SerializationException(string.Format("Could not deserialize class \"{0}\": Required field \"{1}\" is not present in serialized data.",
                                                                        objectType.Name, key));
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme for properties accepted by IsPropertyDeserialized; a missing key throws
        /// unless the property carries OptionalMemberAttribute.
        /// </summary>
        private void DeserializeProperties(JSONObject obj, JSONDeserializeStage stage, Type objectType, object ret)
        {
            var props = GetPropertiesForType(objectType);

            foreach (PropertyInfo pi in props)
            {
                string deserializeFrom;
                if (IsPropertyDeserialized(pi, out deserializeFrom))
                {
                    if (obj.ContainsKey(deserializeFrom))
                    {
                        pi.SetValue(ret, InnerDeserialize(obj[deserializeFrom], pi.PropertyType, stage), null);
                    }
                    else if (AttributeCache.GetCustomAttributes(pi, typeof(OptionalMemberAttribute), true).Length == 0)
                    {
                        throw new SerializationException(string.Format("Could not deserialize class \"{0}\": Required property \"{1}\" is not present in serialized data.",
                                                                        objectType.Name, deserializeFrom));
                    }
                }
            }
        }

        /// <summary>
        /// Collects the properties declared on the type and on each base type, DeclaredOnly keeping
        /// each level's own private members, and caches the array per type in the shared static
        /// cache.
        /// </summary>
        static PropertyInfo[] GetPropertiesForType(Type objectType)
        {
            PropertyInfo[] props = null;
            using (new ReleasingLock(__propertyInfoCacheLock))
            {
                // On a hit the lambda's lookup sets props; only on a miss is the list built and
                // stored.
                if (__propertyInfoCacheLock.AcquireWrite(() => !__propertyInfoCache.TryGetValue(objectType, out props)))
                {
                    var tmpProps = new List<PropertyInfo>();
                    for (Type t = objectType; t != null; t = t.BaseType)
                    {
                        tmpProps.AddRange(t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                    }

                    __propertyInfoCache.Add(objectType, tmpProps.ToArray());
                    props = tmpProps.ToArray();
                }
                return props;
            }
        }

        /// <summary>
        /// Field counterpart of GetPropertiesForType; including private fields of base classes lets
        /// a derived instance restore state declared in its bases.
        /// </summary>
        static FieldInfo[] GetFieldsForType(Type objectType)
        {
            FieldInfo[] fields = null;
            using (new ReleasingLock(__fieldInfoCacheLock))
            {
                if (__fieldInfoCacheLock.AcquireWrite(() => !__fieldInfoCache.TryGetValue(objectType, out fields)))
                {
                    var tmpFields = new List<FieldInfo>();
                    for (Type t = objectType; t != null; t = t.BaseType)
                    {
                        tmpFields.AddRange(t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly));
                    }
                    __fieldInfoCache.Add(objectType, tmpFields.ToArray());
                    fields = tmpFields.ToArray();
                }
            }
            return fields;
        }

        /// <summary>
        /// Copies every member except _class into a SerializationInfo for a surrogate. Each value
        /// is deserialized with the type of the field of the same name when guessFields finds one,
        /// and untyped otherwise. A child object whose _class can't be resolved is left out instead
        /// of raising an error, so a surrogate must cope with absent entries.
        /// </summary>
        private SerializationInfo GetObjectSerializationInfo(JSONObject obj, Type objectType, bool guessFields, JSONDeserializeStage stage)
        {
            SerializationInfo ret = new SerializationInfo(objectType, new FormatterConverter());

            foreach (KeyValuePair<string, object> pair in obj)
            {
                if (pair.Key != CLASS_MEMBER)
                {
                    FieldInfo field = null;
                    Type expectedType = null;
                    if (guessFields)
                    {
                        field = objectType.GetField(pair.Key, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                    }
                    if (field != null)
                    {
                        expectedType = field.FieldType;
                    }
                    else if (IsDictionaryType(objectType))
                    {
                        expectedType = objectType;
                    }

                    JSONObject childObj = pair.Value as JSONObject;
                    // Resolving with throwNotFoundError false drops an unknown child quietly,
                    // unless ReplaceUnknownWithDefault substitutes DefaultType.
                    bool hasUnresolvableType = childObj != null && childObj.ContainsKey(CLASS_MEMBER) && GetTypeFromJsonTypeArray(childObj[CLASS_MEMBER] as JSONArray, false) == null;
                    if (!hasUnresolvableType)
                    {
                        ret.AddValue(pair.Key, InnerDeserialize(pair.Value, expectedType, stage));
                    }
                }
            }

            return ret;
        }
        #endregion Deserialization

        /// <summary>
        /// True only for constructed Dictionary&lt;TKey,TValue&gt; types, not for other dictionary
        /// implementations.
        /// </summary>
        static bool IsDictionaryType(Type objectType)
        {
            return objectType != null && objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        /// <summary>
        /// Registers a surrogate for t and, through FindSurrogate, for any type assignable to t; a
        /// second registration for the same t throws ArgumentException.
        /// </summary>
        public void AddSurrogate(Type t, IJSONSerializationSurrogate surrogate)
        {
            surrogates.Add(t, surrogate);
        }

        #region Serialization
        struct MemberContext
        {
            public int ParentOid;
            public MemberInfo Member;
            public int[] MemberIndex;
            public MemberContext(int parentOid)
            {
                ParentOid = parentOid;
                Member = null;
                MemberIndex = null;
            }
            public MemberContext(int parentOid, MemberInfo member)
            {
                ParentOid = parentOid;
                Member = member;
                MemberIndex = null;
            }
            public MemberContext(int parentOid, MemberInfo member, int[] memberIndex)
            {
                ParentOid = parentOid;
                Member = member;
                MemberIndex = memberIndex;
            }
        }

        /// <summary>
        /// Surrogate registrations keyed by the type given to AddSurrogate.
        /// </summary>
        private readonly Dictionary<Type, IJSONSerializationSurrogate> surrogates = new Dictionary<Type, IJSONSerializationSurrogate>();
        /// <summary>
        /// StandardJSON writes {"_define":{...},"_root":...} with each shared value listed once
        /// under its ID and referenced as {"_r":n}; GeoBaseJSON writes a shared value inline at its
        /// first use, prefixed by _[n]=, and later uses as {"_ref":n}.
        /// </summary>
        public enum JSONFormat
        {
            StandardJSON,
            GeoBaseJSON
        }

        /// <summary>
        /// Record PopulateHashtable keeps per value: Object holds the value itself for strings and
        /// arrays, a SerializationInfo for objects, or a [name, assembly] pair for class names.
        /// </summary>
        class FormattedObject
        {
            public int ID;                          // Identifier of the object (only used during serialization)
            public bool Written;                    // True if the object has been written once (only used during serialization)
            public object Object;                   // Underlying object
            public Type SerializationInfoType;      // Represents the type of the object when stored as SerializationInfo (only usd during serialization)

            public FormattedObject()
            {
            }

            /// <summary>
            /// Called when a value is met again: the first repeat takes the next number from idSeq
            /// and later repeats keep it, so ID stays 0 exactly for values used once. E.g. an
            /// object seen three times with idSeq at 4 gets ID 4 and leaves idSeq at 5.
            /// </summary>
            public void Visit(ref int idSeq)
            {
                if (ID == 0)
                {
                    ID = idSeq++;
                }
            }
        }

        /// <summary>
        /// SerializeDefine writes a value's content even though it has an ID, as the _define block
        /// needs; SerializeDefault writes a reference for values already written or listed there.
        /// </summary>
        enum SerializeOption
        {
            SerializeDefault,
            SerializeDefine
        }

        /// <summary>
        /// State for one Serialize call. Objects keys reference types by their ObjectIDGenerator id
        /// and strings and structs by value, so equal long strings or equal struct values share one
        /// entry; ClassNames keys by assembly-qualified type name. Both tables draw IDs from the
        /// single IDSeq counter starting at 1, so their keys never collide in _define.
        /// </summary>
        class SerializationContext
        {
            public JSONFormat Format;
            private ObjectIDGenerator oidgen = new ObjectIDGenerator();
            public Hashtable Objects = new Hashtable();
            public Hashtable ClassNames = new Hashtable(); // SerializationInfo's type names
            public int IDSeq = 1;

            public SerializationContext(JSONFormat format)
            {
                Format = format;
            }

            /// <summary>
            /// ObjectIDGenerator returns the same id for the same instance for the whole life of
            /// the context.
            /// </summary>
            public long GetId(object o)
            {
                bool firstTime;
                return oidgen.GetId(o, out firstTime);
            }
        }

        // DeserializeCallback is a function that maps a JSONObject to a
        // specific object type
        internal delegate object DeserializeCallback(JSONObject obj);

        // For each type that needs to handle custom serialization, it needs
        // to register a new surrogate

        public void Serialize(System.IO.Stream serializationStream, object graph, JSONFormat format)
        {
            // PopulateHashtable must visit the whole graph before anything is written, because IDs
            // are known only once every repeat has been counted and InnerSerialize looks each
            // value up in ctx.Objects.
            var w = new JSONWriter(this, serializationStream);
            var ctx = new SerializationContext(format);
            PopulateHashtable(ctx, graph);
            if (graph == null)
            {
                w.WriteNull();
                w.Flush();
                return;
            }
            else if (IsValueType(graph.GetType()) || graph is string && ((string)graph).Length < REF_STRING_MIN_LENGTH)
            {
                w.WriteValue(graph);
                w.Flush();
                return;
            }
            // Only StandardJSON needs the shared values listed ahead of the root; GeoBaseJSON
            // emits each one where it is first reached.
            if (format == JSONFormat.StandardJSON)
            {
                w.WriteStartObject();
                w.WriteMember("_define");
                SerializeDefines(w, ctx);
                w.WriteMember("_root");
                InnerSerialize(w, ctx, graph, SerializeOption.SerializeDefault);
                w.WriteEndObject();
            }
            else
            {
                InnerSerialize(w, ctx, graph, SerializeOption.SerializeDefault);
            }
            w.Flush();
        }

        /// <summary>
        /// Types JSONWriter.WriteValue(object) writes directly and that are never shared:
        /// primitives, Guid, TimeSpan, DateTime, decimal and enums. Other structs, such as Point,
        /// take the object path.
        /// </summary>
        private bool IsValueType(Type t)
        {
            return t.IsPrimitive || t.Equals(typeof(Guid)) || t.Equals(typeof(TimeSpan)) || t.Equals(typeof(DateTime)) || t.Equals(typeof(decimal))
                || t.IsEnum;
        }

        /// <summary>
        /// First pass of serialization: records each non-trivial value in ctx.Objects when first
        /// seen and calls Visit on each later sighting so it gets an ID. Arrays and System lists
        /// are walked element by element, and other objects become a SerializationInfo whose
        /// entries are walked in turn.
        /// </summary>
        private void PopulateHashtable(SerializationContext ctx, object graph)
        {
            if (graph == null)
            {
                return;
            }
            Type t = graph.GetType();
            if (IsValueType(t) || graph is string && ((string)graph).Length < REF_STRING_MIN_LENGTH)
            {
                return;
            }
            // Reference types are keyed by identity, strings and structs by value, so two
            // separately built equal strings of 12 or more characters count as one shared value.
            var oo = t.IsValueType || graph is string ? graph : ctx.GetId(graph);
            if (ctx.Objects.ContainsKey(oo))
            {
                ((FormattedObject)ctx.Objects[oo]).Visit(ref ctx.IDSeq);
                return;
            }

            var fo = new FormattedObject();
            if (graph is string)
            {
                fo.Object = graph;
                ctx.Objects.Add(oo, fo);
                return;
            }
            // The entry is added before the children are walked, so a cycle back to this object
            // reaches the ContainsKey branch and stops instead of recursing.
            ctx.Objects.Add(oo, fo);

            // Arrays are walked element by element unless a surrogate covers the array type, as
            // one does for LatLon[].
            if (t.IsArray && !HasSurrogateForClient(t))
            {
                fo.Object = graph;
                Array arr = (Array)graph;
                HandleArray(ctx, arr, new int[arr.Rank], 0);
            }
            else if (IsArrayLikeTypeForClient(t))
            {
                fo.Object = graph;
                IList arr = (IList)graph;
                foreach (object o in arr)
                {
                    PopulateHashtable(ctx, o);
                }
            }
            else
            {
                // Object
                var si = new SerializationInfo(t, new FormatterConverter());
                // Generic types get FullTypeName from Type.ToString, the form with bracketed type
                // arguments that GetSerializableTypeName also uses.
                if (t.IsGenericType)
                {
                    si.FullTypeName = t.ToString();
                }
                fo.Object = si;
                fo.SerializationInfoType = t;
                SerializeObject(ctx, si, graph);
            }
        }
        private bool HasSurrogateForClient(Type objectType)
        {
            return FindSurrogate(objectType) != null;
        }
        /// <summary>
        /// Walks every element of an array of any rank in row-major order, indexes holding the
        /// current position, and passes each element to PopulateHashtable.
        /// </summary>
        private void HandleArray(SerializationContext ctx, Array obj, int[] indexes, int indexNo)
        {
            indexes[indexNo] = obj.GetLowerBound(indexNo);
            while (indexes[indexNo] <= obj.GetUpperBound(indexNo))
            {
                if (indexNo == obj.Rank - 1)
                {
                    PopulateHashtable(ctx, obj.GetValue(indexes));
                }
                else
                {
                    HandleArray(ctx, obj, indexes, indexNo + 1);
                }
                indexes[indexNo]++;
            }
        }

        /// <summary>
        /// Fills serializationInfo for one object and records its class name. The entries come from
        /// IJSONSerializable.ToJSON, else from a surrogate when the type lacks
        /// JSONSerializableAttribute, else from the fields and properties whose SerializeAttribute
        /// applies to the current mode and version. Each entry value is then visited, and the
        /// type's [name, assembly] pair is added to ctx.ClassNames or, if already there, visited so
        /// repeated types share one _class definition.
        /// </summary>
        private void SerializeObject(SerializationContext ctx, SerializationInfo serializationInfo, object graph)
        {
            Type objectType = graph.GetType();
            string class_name = null;
            string class_assembly = null;
            IJSONSerializationSurrogate surrogate = null;
            if (AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializableAttribute), true).Length == 0)
            {
                surrogate = FindSurrogate(objectType);
            }

            object[] serAttribs = AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializableAttribute), true);

            if (typeof(IJSONSerializable).IsAssignableFrom(objectType))
            {
                IJSONSerializable serObj = (IJSONSerializable)graph;
                JSONObject jo = serObj.ToJSON();
                JSONFormatter.Serialize(jo);
                foreach (string key in jo.Keys)
                {
                    object val;
                    if (jo.TryGetValue(key, out val))
                    {
                        serializationInfo.AddValue(key, val);
                    }
                }
                class_name = GetSerializableTypeName(objectType);
                class_assembly = objectType.Assembly.GetName().Name;
            }
            else if (surrogate != null)
            {
                surrogate.Serialize(graph, serializationInfo);
                class_name = serializationInfo.FullTypeName;
                // Only the simple assembly name before the first comma is kept; the version,
                // culture and key parts are dropped.
                class_assembly = serializationInfo.AssemblyName.Split(new char[] { ',' })[0];
            }
            else if (serAttribs.Length > 0)
            {
                foreach (FieldInfo fi in GetFieldsForType(objectType))
                {
                    string serializeName;
                    if (!fi.IsNotSerialized && IsFieldSerialized(fi, out serializeName))
                    {
                        string key;
                        if (serializeName != null)
                        {
                            key = serializeName;
                        }
                        else if (fi.Name.EndsWith(BackingFieldSuffix))
                        {
                            key = fi.Name.Substring(1, fi.Name.Length - BackingFieldSuffix.Length - 1);
                        }
                        else
                        {
                            key = fi.Name;
                        }
                        serializationInfo.AddValue(key, fi.GetValue(graph));
                    }
                }
                foreach (PropertyInfo pi in GetPropertiesForType(objectType))
                {
                    string name = null;
                    if (IsPropertySerialized(pi, out name))
                    {
                        if (name != null)
                        {
                            serializationInfo.AddValue(name, pi.GetValue(graph, null));
                        }
                        else
                        {
                            serializationInfo.AddValue(pi.Name, pi.GetValue(graph, null));
                        }
                    }
                }

                class_name = GetSerializableTypeName(objectType);
                class_assembly = objectType.Assembly.GetName().Name;

                // The attribute can replace the written class and assembly names, so the data
                // binds to a different type when read.
                if (serAttribs.Length > 0)
                {
                    string serializeAs = (serAttribs[0] as JSONSerializableAttribute).SerializeAs;
                    if (!string.IsNullOrEmpty(serializeAs))
                    {
                        class_name = serializeAs;
                    }
                    string serializeAssembly = (serAttribs[0] as JSONSerializableAttribute).UseAssembly;
                    if (!string.IsNullOrEmpty(serializeAssembly))
                    {
                        class_assembly = serializeAssembly;
                    }
                }

                // A version-specific attribute may rename the class further, but only when it
                // applies to ClientVersion.
                var jsonAttribs = AttributeCache.GetCustomAttributes(objectType, typeof(JSONSerializeVersionSpecific), true);
                if (jsonAttribs.Length > 0)
                {
                    JSONSerializeVersionSpecific ja = (JSONSerializeVersionSpecific)jsonAttribs[0];
                    if (ja.appliesForVersion(ClientVersion))
                    {
                        class_name = ja.GetClassName(class_name);
                    }
                }
            }
            else
            {
                throw new SerializationException(string.Format("Type \"{0}\" is not marked as JSONSerializable", objectType.Name));
            }

            // Visiting each entry value registers nested objects and counts repeats among them.
            foreach (SerializationEntry entry in serializationInfo)
            {
                PopulateHashtable(ctx, entry.Value);
            }
            var fo = new FormattedObject();
            // A second object of the same type gives the class-name record an ID, so StandardJSON
            // lists the pair once in _define and GeoBaseJSON writes it once behind an _[n]=
            // marker.
            if (ctx.ClassNames.ContainsKey(objectType.AssemblyQualifiedName))
            {
                ((FormattedObject)ctx.ClassNames[objectType.AssemblyQualifiedName]).Visit(ref ctx.IDSeq);
                return;
            }
            ctx.ClassNames.Add(objectType.AssemblyQualifiedName, fo);
            fo.Object = new[] { class_name, class_assembly };
        }

        /// <summary>
        /// Generic types use Type.ToString, which spells out their type arguments; other types use
        /// FullName.
        /// </summary>
        static string GetSerializableTypeName(Type type)
        {
            if (type.IsGenericType)
            {
                return (type).ToString();
            }
            else
            {
                return type.FullName;
            }
        }

        private bool IsArrayLikeTypeForClient(Type type)
        {
            return _clientVersion >= MIN_VERSION_SERIALIZE_ILIST && IsArrayLikeType(type) ||
                _clientVersion == SILVERLIGHT_VERSION && IsArrayLikeType(type);
        }

        /// <summary>
        /// Only IList implementations from namespaces starting with System qualify, e.g.
        /// List&lt;T&gt;; IList types from other namespaces are serialized as objects.
        /// </summary>
        private bool IsArrayLikeType(Type type)
        {
            return typeof(IList).IsAssignableFrom(type) && type.Namespace.StartsWith("System");
        }

        /// <summary>
        /// Writes the _define object: every value and class name with an ID, keyed by that ID as a
        /// string. Class names become two-string arrays, arrays and strings are written in full
        /// with SerializeDefine, and objects become {"_class":...,members} whose members go through
        /// InnerSerialize, so nested shared values turn into {"_r":n} references.
        /// </summary>
        private void SerializeDefines(JSONWriter w, SerializationContext ctx)
        {
            var defs = new List<FormattedObject>();

            foreach (DictionaryEntry de in ctx.Objects)
            {
                if (((FormattedObject)de.Value).ID > 0)
                {
                    defs.Add((FormattedObject)de.Value);
                }
            }
            foreach (DictionaryEntry de in ctx.ClassNames)
            {
                if (((FormattedObject)de.Value).ID > 0)
                {
                    defs.Add((FormattedObject)de.Value);
                }
            }
            // Sorting puts the keys "1", "2" and so on in ID order.
            defs.Sort((FormattedObject a, FormattedObject b) => a.ID - b.ID);
            w.WriteStartObject();
            foreach (FormattedObject fo in defs)
            {
                w.WriteMember(fo.ID.ToString());

                string[] str;
                if ((str = fo.Object as string[]) != null && str.Length == 2)
                {
                    // ClassNames
                    w.WriteStartArray();
                    w.WriteValue(str[0]);
                    w.WriteValue(str[1]);
                    w.WriteEndArray();
                }
                else if (!(fo.Object is SerializationInfo))
                {
                    // arrays and primitives
                    InnerSerialize(w, ctx, fo.Object, SerializeOption.SerializeDefine);
                }
                else
                {
                    // serializationy things
                    SerializationInfo si = (SerializationInfo)fo.Object;
                    w.WriteStartObject();
                    w.WriteMember(CLASS_MEMBER);
                    // The class pair is a reference when more than one object of this type was
                    // seen, and inline otherwise.
                    FormattedObject fcn = (FormattedObject)ctx.ClassNames[fo.SerializationInfoType.AssemblyQualifiedName];
                    if (fcn.ID > 0)
                    {
                        w.WriteIDRef(fcn.ID, ctx.Format);
                    }
                    else
                    {
                        string[] name = (string[])fcn.Object;
                        w.WriteStartArray();
                        w.WriteValue(name[0]);
                        w.WriteValue(GetSerializableAssemblyName(name[1]));
                        w.WriteEndArray();
                    }
                    foreach (SerializationEntry entry in si)
                    {
                        w.WriteMember(entry.Name);
                        InnerSerialize(w, ctx, entry.Value, SerializeOption.SerializeDefault);
                    }
                    w.WriteEndObject();
                }
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Second pass: writes one value from the records PopulateHashtable made. With
        /// SerializeDefault, a value that has an ID becomes a reference once it is already out
        /// (GeoBaseJSON) or listed in _define (StandardJSON); otherwise its content is written,
        /// preceded in GeoBaseJSON by the _[n]= marker on first output.
        /// </summary>
        private void InnerSerialize(JSONWriter w, SerializationContext ctx, object graph, SerializeOption option)
        {
            if (graph == null)
            {
                w.WriteNull();
                return;
            }
            Type t = graph.GetType();
            if (IsValueType(t) || graph is string && ((string)graph).Length < REF_STRING_MIN_LENGTH)
            {
                w.WriteValue(graph);
                return;
            }
            var oo = t.IsValueType || graph is string ? graph : ctx.GetId(graph);
            // Every value reaching this lookup was recorded by PopulateHashtable for this context,
            // which is why that pass must cover the whole graph first.
            var m = (FormattedObject)ctx.Objects[oo];
            if (option == SerializeOption.SerializeDefault)
            {
                if (ctx.Format == JSONFormat.GeoBaseJSON && m.Written || ctx.Format == JSONFormat.StandardJSON && m.ID > 0)
                {
                    w.WriteIDRef(m.ID, ctx.Format);
                    return;
                }
            }
            // Only output the id in GB format because normal json will reference the defines hash instead
            if (ctx.Format == JSONFormat.GeoBaseJSON && m.ID > 0)
            {
                // Marking before the content is written makes a reference back to this value from
                // inside its own content come out as {"_ref":n}, which the tokenizer resolves
                // because it registers the marker as soon as the container opens.
                m.Written = true;
                w.WriteID(m.ID);
            }
            if (graph is string)
            {
                w.WriteValue(graph);
                return;
            }
            // JSONObject and JSONArray graphs are written as their plain members or elements, with
            // no _class member.
            if (graph is JSONObject)
            {
                w.WriteStartObject();
                foreach (var pair in (JSONObject)graph)
                {
                    w.WriteMember(pair.Key);
                    InnerSerialize(w, ctx, pair.Value, SerializeOption.SerializeDefault);
                }
                w.WriteEndObject();
            }
            else if (graph is JSONArray)
            {
                w.WriteStartArray();
                foreach (object el in (JSONArray)graph)
                {
                    InnerSerialize(w, ctx, el, SerializeOption.SerializeDefault);
                }
                w.WriteEndArray();
            }
            else
            {
                Array arr = null;
                if (t.IsArray && !HasSurrogateForClient(t))
                {
                    arr = (Array)graph;
                }
                else if (IsArrayLikeTypeForClient(t))
                {
                    // A System list is copied into an object[] so it is written like a
                    // one-dimensional array.
                    IList cc = (IList)graph;
                    arr = new object[cc.Count];
                    int i = 0;
                    foreach (object o in cc)
                    {
                        arr.SetValue(o, i++);
                    }
                }
                if (arr != null)
                {
                    SerializeArray(w, ctx, arr, new int[arr.Rank], 0);
                }
                else
                {
                    w.WriteStartObject();
                    w.WriteMember(CLASS_MEMBER);
                    // The class pair follows the same rules as values: a reference once written or
                    // defined, and marked with _[n]= on its first output in GeoBaseJSON.
                    FormattedObject fc = (FormattedObject)ctx.ClassNames[t.AssemblyQualifiedName];
                    if (ctx.Format == JSONFormat.GeoBaseJSON && fc.Written || ctx.Format == JSONFormat.StandardJSON && fc.ID > 0)
                    {
                        w.WriteIDRef(fc.ID, ctx.Format);
                    }
                    else
                    {
                        string[] name = (string[])fc.Object;
                        // Only output the id in GB format because normal json will reference the defines hash instead
                        if (ctx.Format == JSONFormat.GeoBaseJSON && fc.ID > 0)
                        {
                            fc.Written = true;
                            w.WriteID(fc.ID);
                        }
                        w.WriteStartArray();
                        w.WriteValue(name[0]);
                        w.WriteValue(GetSerializableAssemblyName(name[1]));
                        w.WriteEndArray();
                    }
                    // m.Object is the SerializationInfo built in the first pass; its entries
                    // become the remaining members.
                    var si = (SerializationInfo)m.Object;
                    foreach (SerializationEntry entry in si)
                    {
                        w.WriteMember(entry.Name);
                        InnerSerialize(w, ctx, entry.Value, SerializeOption.SerializeDefault);
                    }
                    w.WriteEndObject();
                }
            }
        }

        /// <summary>
        /// Writes an array as nested JSON arrays, one level per rank; e.g. an int[2,3] holding 1 to
        /// 6 becomes [[1,2,3],[4,5,6]], the shape DeserializeArray reads back.
        /// </summary>
        private void SerializeArray(JSONWriter w, SerializationContext ctx, Array obj, int[] indexes, int indexNo)
        {
            w.WriteStartArray();
            indexes[indexNo] = obj.GetLowerBound(indexNo);
            while (indexes[indexNo] <= obj.GetUpperBound(indexNo))
            {
                if (indexNo == obj.Rank - 1)
                {
                    InnerSerialize(w, ctx, obj.GetValue(indexes), SerializeOption.SerializeDefault);
                }
                else
                {
                    SerializeArray(w, ctx, obj, indexes, indexNo + 1);
                }
                indexes[indexNo]++;
            }
            w.WriteEndArray();
        }

        internal SerializeAttribute[] getFilteredAttributes(MemberInfo info, bool inherited)
        {
            var serAttribs = AttributeCache.GetCustomAttributes(info, typeof(SerializeAttribute), inherited);

            List<SerializeAttribute> filtered = new List<SerializeAttribute>();

            foreach (SerializeAttribute s in serAttribs)
            {
                bool filteredIn = (s.OnlyIf & GeoStreamMode) != 0;
                bool unfiltered = s.OnlyIf == GeoStreamMode.NotSpecified;
                bool included = filteredIn || unfiltered;

                included = included && ClientVersion >= s.m_StartAtVersion;
                included = included && ClientVersion < s.m_StopAtVersion;

                if (included)
                {
                    filtered.Add(s);
                }
            }
            return filtered.ToArray();
        }

        /// <summary>
        /// A field is written when at least one SerializeAttribute survives filtering; the first
        /// surviving attribute's SerializeAs, when set, renames it.
        /// </summary>
        [Unobfuscated]
        internal bool IsFieldSerialized(FieldInfo fi, out string serializeAs)
        {
            serializeAs = null;
            var serAttribs = getFilteredAttributes(fi, true);
            if (serAttribs.Length > 0)
            {
                serializeAs = serAttribs[0].SerializeAs;
                return true;
            }
            return false;
        }

        /// <summary>
        /// As IsFieldSerialized, but the property must also be readable and take no index
        /// parameters.
        /// </summary>
        [Unobfuscated]
        internal bool IsPropertySerialized(PropertyInfo pi, out string serializeAs)
        {
            serializeAs = null;
            var serAttribs = getFilteredAttributes(pi, true);
            if (serAttribs.Length > 0 && pi.CanRead && pi.GetIndexParameters().Length == 0)
            {
                serializeAs = serAttribs[0].SerializeAs;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether a field is read back and how strictly. Auto-property backing fields are
        /// never read here. A field qualifies if a SerializeAttribute survives filtering, or if any
        /// of its SerializeAttribute instances names an OnlyIf mode even when none applies now; in
        /// that second case the field is always optional, so data written under another mode that
        /// lacks it still reads.
        /// </summary>
        internal bool IsFieldDeserialized(FieldInfo fieldinfo, out string deserializeFrom, out bool optional)
        {
            deserializeFrom = null;
            if (fieldinfo.Name.EndsWith(BackingFieldSuffix, StringComparison.Ordinal))
            {
                optional = false;
                return false;
            }
            var serAttribs = getFilteredAttributes(fieldinfo, true);

            // no filter, GeoStreamMode unspecified, or specified matches local mode
            var filterAttribs = AttributeCache.GetCustomAttributes(fieldinfo, typeof(SerializeAttribute), true);

            // if the filter attributes are specified, then we need to provide more
            // flexibility when deserializing, lest we generate invalid requests
            // in order to maintain legacy support
            bool specificRequired = false;
            foreach (SerializeAttribute fa in filterAttribs)
            {
                if (fa.OnlyIf != GeoStreamMode.NotSpecified)
                {
                    specificRequired = true;
                }
            }
            bool isDeserialized = specificRequired || serAttribs.Length > 0;
            if (isDeserialized)
            {
                if (serAttribs.Length > 0 && serAttribs[0].SerializeAs != null)
                {
                    deserializeFrom = serAttribs[0].SerializeAs;
                }
                optional = AttributeCache.GetCustomAttributes(fieldinfo, typeof(OptionalMemberAttribute), true).Length > 0;
                if (specificRequired)
                {
                    optional = true;
                }
                return true;
            }
            optional = false;
            return false;
        }

        /// <summary>
        /// A property is read back when a filtered SerializeAttribute applies and the property is
        /// writable and not indexed; its JSON key is SerializeAs or else the property name.
        /// </summary>
        [Unobfuscated]
        internal bool IsPropertyDeserialized(PropertyInfo pi, out string propertyName)
        {
            propertyName = null;
            var serAttribs = getFilteredAttributes(pi, true);
            if (serAttribs.Length > 0 && pi.GetIndexParameters().Length == 0 && pi.CanWrite)
            {
                if (serAttribs[0].SerializeAs != null)
                {
                    propertyName = serAttribs[0].SerializeAs;
                }
                else
                {
                    propertyName = pi.Name;
                }
                return true;
            }
            return false;
        }
        #endregion
    }
}
