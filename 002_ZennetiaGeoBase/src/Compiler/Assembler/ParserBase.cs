/*
 * Holds shared state and helpers for the assembler's parser. Statements collect in Create until
 * BeginMap switches Program to a fresh list, and symbol, variable-type and layer bookkeeping is
 * kept alongside. Pass2 merges both lists behind an initDone marker, then repeatedly assigns
 * addresses, resolves jump targets and lets statements shrink until nothing changes, and finally
 * writes words through an Emitter. Write runs Pass2, writes a header of counts and sizes, then the
 * words and the string table, and finally patches the code length field in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zennetia.GeoBase.Compiler.Assembler
{
    abstract class ParserBase
    {
        public bool linkwise;
        public bool Debug = false;
        /// <summary>
        /// Program starts as the same list as Create, so statements appended before BeginMap go
        /// into the create section.
        /// </summary>
        public ArrayList Create = new ArrayList();
        public ArrayList Program;
        public DrawObject null_obj = new DrawObject();
        /// <summary>
        /// Maps an exposed parameter's name to its id.
        /// </summary>
        public Hashtable ExposedParams = new Hashtable();
        private SymbolTable _Params;
        public Hashtable Properties = new Hashtable();
        public StringSymbolTable Strings = new StringSymbolTable();
        public SymbolTable Variables = new SymbolTable(1);
        public float MaxObjects = 0;
        public Warnings warnings;

        private int _streetsAuxLayer;
        /// <summary>
        /// Largest auxiliary layer number seen so far, raised only by AuxiliaryLayerSeen.
        /// </summary>
        internal int HighestAuxiliaryLayer;

        private ObjectSymbolTable _Objects;
        private Hashtable varTypes = new Hashtable();
        /// <summary>
        /// Debug line-number instructions, in the order they were added.
        /// </summary>
        private ArrayList LineNo = new ArrayList();
        /// <summary>
        /// Highest line number given to LineNoIns; it is written in the file header.
        /// </summary>
        private int max_lineno = 0;
        private int next_lab = 0;

        internal List<LayerOverlay> LayerOverlays = new List<LayerOverlay>();

        protected ParserBase()
        {
            Program = Create;
            warnings = new Warnings();
        }

        public abstract void Error(string fmt, params object[] objs);
        public abstract void Warning(string fmt, params object[] objs);

        /// <summary>
        /// Reads the _Params field rather than the Params property, so Params must have been built
        /// before this is called.
        /// </summary>
        protected void ExposeParam(int p)
        {
            string s = (string)_Params.Strings[p];
            ExposedParams[s] = p;
        }

        protected void AuxiliaryLayerSeen(int auxiliaryLayer)
        {
            HighestAuxiliaryLayer = Math.Max(auxiliaryLayer, HighestAuxiliaryLayer);
        }

        internal int StreetsAuxLayer
        {
            get { return _streetsAuxLayer; }
            set
            {
                AuxiliaryLayerSeen(value);
                _streetsAuxLayer = value;
            }
        }

        /// <summary>
        /// Alpha is cut to an int toward zero, so 127.9 becomes 127.
        /// </summary>
        protected void AddLayerOverlay(int sourceLayer, int targetLayer, float alpha, RenderMode mode)
        {
            LayerOverlays.Add(new LayerOverlay(sourceLayer, targetLayer, (int)alpha, mode));
        }

        public SymbolTable Params
        {
            get
            {
                // Built on first use, with each default parameter name registered in list order
                // before any other name.
                if (_Params == null)
                {
                    _Params = new SymbolTable(0);
                    MapStyle.DefaultParams.ForEach(delegate(string s) { _Params.Id(s); });
                }
                return _Params;
            }
        }

        protected ObjectSymbolTable Objects
        {
            get { return _Objects; }
        }

        /// <summary>
        /// Later statements go to a new Program list, and the object table is built over Create.
        /// </summary>
        protected void BeginMap()
        {
            Program = new ArrayList();
            _Objects = new ObjectSymbolTable(Create);
        }

        protected void Append(Statement stmt)
        {
            Program.Add(stmt);
        }

        /// <summary>
        /// Records the object type a variable first receives and rejects a different one later.
        /// Object 0 always passes. A negative object takes its type from varTypes under that key,
        /// and a positive one from the object string up to the first ':', so 'a:b' gives 'a'.
        /// </summary>
        protected bool CheckVarObjType(int var, int obj)
        {
            if (obj == 0) return true;

            string type;

            if (obj < 0)
                type = (string) varTypes[obj];
            else
            {
                type = Objects.GetString(obj).Split(':')[0];
            }

            if (varTypes[var] != null)
            {
                string stored = (string) varTypes[var];
                if (stored != type)
                {
                    Error("Can not set from object type '{0}' to '{1}'", stored, type);
                    return false;
                }
            }
            else
            {
                varTypes[var] = type;
            }
            return true;
        }
        
        /// <summary>
        /// Only checks and never records: a variable with no recorded type passes.
        /// </summary>
        protected bool CheckVarObjType(int var, string type)
        {
            string str = (string) varTypes[var];
            if (type != str && str != null)
            {
                Error("Variable is a '{0}': Expected a '{1}'", str, type);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does nothing outside Debug. Otherwise the instruction goes into both LineNo and the
        /// program, and max_lineno keeps the highest line.
        /// </summary>
        protected void LineNoIns(int lineNo)
        {
            if (Debug == false) return;
            var linenoOps = new Instruction(OpCodes.lineNo, lineNo);
            LineNo.Add(linenoOps);
            Program.Add(linenoOps);
            max_lineno = Math.Max(lineNo, max_lineno);
        }

        protected void AppendObjects(OpCodes code, params object[] Par)
        {
            Program.Add(new Instruction(code, Par));
        }

        protected void Append(OpCodes code, params int[] Par)
        {
            Program.Add(new Instruction(code, Par));
        }

        /// <summary>
        /// Removes spaces, so 'a b' is looked up as 'ab', then parses the Country enum ignoring
        /// case. Any failure reports an error and returns 0.
        /// </summary>
        protected int LookupCountry(string strval)
        {
            try
            {
                string[] elems = strval.Split(' ');
                string total = "";
                foreach (string s in elems)
                    total += s.Trim();

                int country = (int) Enum.Parse(typeof(Country), total, true);
                return country;
            }
            catch
            {
                Error("Country '{0}' Unknown", strval);
                return 0;
            }

        }

        /// <summary>
        /// Expects 'Type:Member'. The first loaded assembly holding a type of that name, ignoring
        /// case, decides the result. A member the type lacks, a missing ':' or a non-enum type all
        /// end in the catch, after which the error is reported and 0 returned.
        /// </summary>
        protected int GetConstantVal(string val)
        {
            try
            {
                var split = val.Split(':');
                var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (System.Reflection.Assembly temp in allAssemblies)
                {
                    Type enumType = temp.GetType(split[0], false, true);
                    if (enumType != null)
                    {
                        return (int)Enum.Parse(enumType, split[1], true);
                    }
                }
            }
            catch
            { }

            Error("Constant Value '{0}' not found", val);
            return 0;
        }

        /// <summary>
        /// Returns -1 for any character that is not a hex digit.
        /// </summary>
        protected int hexval(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }

        /// <summary>
        /// Skips non-hex characters and packs each pair of digits into one byte, so '1f-2A 3' adds
        /// 0x1F and 0x2A. A lone final digit is dropped.
        /// </summary>
        protected void ParseHexString(ArrayList ar, string s)
        {
            int i = 0;
            int ans = 0;
            int count = 0;
            while (i < s.Length)
            {
                char c = s[i++];
                int val = hexval(c);
                if (val >= 0)
                {
                    ans <<= 4;
                    ans |= val;
                    if (count == 1)
                    {
                        ar.Add((byte)ans);
                        ans = 0;
                        count = 0;
                    }
                    else
                        count++;

                }
            }
        }

        /// <summary>
        /// Reads the first two characters as the high nibble and then the low nibble, so '3C' gives
        /// 0x3C. It needs at least two characters.
        /// </summary>
        protected byte GetByte(string t)
        {
            int b = hexval(t[0]) << 4 | hexval(t[1]);
            return (byte)b;
        }

        /// <summary>
        /// Labels are numbered per parser instance, so each call gives a new name.
        /// </summary>
        protected string GetLabel()
        {
            return string.Format("parser_lab_{0}", next_lab++);
        }

        public void Pass2(ArrayList emit)
        {
            int address = 0;
            // end is appended while Program is still the map list, so it closes the map section.
            // initDone then marks where the create section ends.
            Append(OpCodes.end);
            Create.Add(new Instruction(OpCodes.initDone));
            Create.AddRange(Program);
            Program = Create;

            bool retr;
            // Repeats because a removed jump shrinks the program and moves every later address.
            // This can leave other jumps needing new offsets or becoming removable.
            do
            {
                address = 0;

                for (int i = 0; i < Program.Count; i++)
                {
                    Statement stmt = Program[i] as Statement;
                    stmt.address = address;
                    address += stmt.SizeInWords;
                }

                for (int i = 0; i < Program.Count; i++)
                {
                    Statement stmt = Program[i] as Statement;
                    if (stmt is Jump)
                    {
                        bool found = false;
                        Jump jump = stmt as Jump;
                        // A numbered target means the Nth label after the jump, and the count is
                        // used up in place as labels are passed.
                        if (jump.target.Number > 0)
                        {
                            for (int j = i + 1; j < Program.Count; j++)
                            {
                                Statement s2 = Program[j] as Statement;
                                if (s2 is LabelStatement)
                                {
                                    jump.target.Number--;
                                    if (jump.target.Number == 0)
                                    {
                                        jump.target.Address = s2.address;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A named target takes the first later label with that name; only
                            // labels after the jump are searched.
                            for (int j = i + 1; j < Program.Count; j++)
                            {
                                Statement s2 = Program[j] as Statement;
                                if (s2 is LabelStatement && jump.target.Name == ((LabelStatement)s2).name)
                                {
                                    jump.target.Address = s2.address;
                                    found = true;
                                    break;
                                }
                            }
                        }
                        if (!found)
                            Error("Jumptarget {0} was not found", jump.target.Name);
                    }
                }


                retr = false;
                // Every statement gets a chance to optimise, and any change starts another pass.
                for (int i = 0; i < Program.Count; i++)
                {
                    Statement stmt = Program[i] as Statement;
                    retr |= stmt.Optimise();
                }
            } while (retr);


            // The Emitter also checks that overlay and end instructions come last.
            Emitter e = new Emitter(emit);
            foreach (Statement stmt in Program)
                e.Emit(stmt);
        }

        /// <summary>
        /// Does the same bit reinterpretation as Jump.to_i.
        /// </summary>
        public static int FtoInt(float f)
        {
            var conv = BitConverter.GetBytes(f);
            return (BitConverter.ToInt32(conv, 0));

        }

        /// <summary>
        /// Needs a seekable stream, and BeginMap must have run so that Objects is set. Numbers are
        /// written with BitConverter in machine byte order.
        /// </summary>
        public void Write(Stream s)
        {
            var program = new ArrayList();
            Pass2(program);
            s.Write(BitConverter.GetBytes(Params.Count), 0, 4);
            s.Write(BitConverter.GetBytes(Variables.Count), 0, 4);
            s.Write(BitConverter.GetBytes(Objects.Count), 0, 4);
            s.Flush();
            // Position of the code length field, which is patched once the words are written.
            long pos = s.Position;

            // Provisional length that assumes four bytes per word. Doubles take eight, which is
            // why the real length is written back later.
            s.Write(BitConverter.GetBytes(program.Count * 4), 0, 4);
            s.Write(BitConverter.GetBytes(Strings.Size), 0, 4);
            s.Write(BitConverter.GetBytes(max_lineno), 0, 4);
            s.Flush();
            long start = s.Position;
            for (var i = 0; i < program.Count; i++)
            {
                // Each entry is written by its runtime type: doubles as 8 bytes, and ints and
                // floats as 4. Anything else throws.
                if (program[i] is double)
                {
                    var dummy = (double)program[i];
                    s.Write(BitConverter.GetBytes(dummy), 0, 8);
                }
                else if (program[i] is int)
                {
                    var dummy = (int)program[i];
                    s.Write(BitConverter.GetBytes(dummy), 0, 4);
                }
                else if (program[i] is float)
                {
                    var dummy = (float)program[i];
                    s.Write(BitConverter.GetBytes(dummy), 0, 4);
                }
                else
                    throw new Exception("Cam file parser broken");
            }
            s.Flush();

            // Only the first four bytes of the 64-bit length are written, which on a little-endian
            // machine are its low half.
            long length = s.Position - start;
            s.Seek(pos, SeekOrigin.Begin);
            s.Write(BitConverter.GetBytes(length), 0, 4);
            // Returns to the end so that the string table follows the code.
            s.Seek(0, SeekOrigin.End);

            Strings.Write(s);

        }
    }
}
