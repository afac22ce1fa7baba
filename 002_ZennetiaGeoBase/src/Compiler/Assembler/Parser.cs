using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Zennetia.GeoBase.Compiler.Assembler {

/// <summary>
/// The MDL assembler: reads the preprocessed style text and builds the program ParserBase lays
/// out and writes.
/// <code>
/// Mdl          = { Declaration } "BEGIN" "MAP" { Statement } "END" "MAP".
/// Declaration  = "PROPERTY" ident "=" string
///              | "PARAM" param [ "=" SignedNumber ] [ "EXPOSED" ].
/// Statement    = SetStatement | IfStatement | QueryStatement | RenderStatement | Command.
/// SetStatement = "SET" ( ident "=" Item | param "=" SignedNumber ).
/// IfStatement  = "IF" Condition { Statement } { "ELSEIF" Condition { Statement } }
///                [ "ELSE" { Statement } ] "ENDIF".
/// Condition    = [ "NOT" ] ( param [ CompOp SignedNumber ] | SignedNumber "&lt;=" param "&lt;=" SignedNumber ).
/// QueryStatement  = "QUERY" ident [ Args ].
/// RenderStatement = "RENDER" ident Args.
/// Command      = ident [ Args ].
/// Args         = "(" [ Arg { "," Arg } ] ")".
/// Arg          = Item { Item }.
/// Item         = SignedNumber | string | param | ident [ Args ] | CompOp.
/// </code>
/// An ident followed by Args builds a drawing object (COLOR, COLORMAP, PEN, BRUSH, FONT, LABEL,
/// ICON, DOT, CIRCLE, SQUARE, SHIELDBOX, SHIELD, SHIELDMAP); a bare ident names a variable, NULL
/// or an option. Render and object options are arguments that begin with their name, as in
/// RENDER LINES(PEN road, LABEL NULL, COUNTRY "Canada"). Keywords and names ignore case;
/// comments are // to the end of the line and /* */.
/// </summary>
internal class Parser : ParserBase {
	public const int _EOF = 0;
	public const int _ident = 1;
	public const int _number = 2;
	public const int _string = 3;
	public const int _param = 4;
	public const int maxT = 30;

	const bool T = true;
	const bool x = false;
	const int minErrDist = 2;

	public Scanner scanner;
	public Errors  errors;

	public Token t;    // last recognized token
	public Token la;   // lookahead token
	int errDist = minErrDist;

	const int ObjectKind = -1;   // an Operand that holds a built object
	const int OperatorKind = -2; // an Operand that holds a comparison

	/// <summary>
	/// One word of an argument, with where it stood in the text.
	/// </summary>
	internal class Operand {
		public int Kind;
		public double Number;
		public string Text;
		public int Object;
		public readonly int Line, Col;

		public Operand(Token at) {
			Line = at.line;
			Col = at.col;
			Text = at.val;
		}
	}

	/// <summary>
	/// The word that semantic errors are reported at; null means the last token read.
	/// </summary>
	Operand at;

	public override void Error(string fmt, params object[] objs) {
		string msg = string.Format(CultureInfo.InvariantCulture, fmt, objs);
		// Semantic errors come through here and, unlike SynErr and SemErr below, are never held
		// back by errDist.
		if (at != null) errors.SemErr(at.Line, at.Col, msg);
		else errors.SemErr(t.line, t.col, msg);
	}

	public override void Warning(string fmt, params object[] objs) {
		string msg = string.Format(CultureInfo.InvariantCulture, fmt, objs);
		if (at != null) warnings.Warning(at.Line, at.Col, msg);
		else warnings.Warning(t.line, t.col, msg);
	}

	static string Unquote(string s) {
		// A lone quote, or a value without surrounding quotes, is returned unchanged.
		if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2);
		return s;
	}

	double ToNumber(bool negative) {
		double v;
		// If Expect(2) failed, t is not a number, so the value becomes 0 rather than coming from
		// some other token.
		if (t.kind != _number || !double.TryParse(t.val, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) v = 0;
		return negative ? -v : v;
	}

	/// <summary>
	/// A stand-in for a word that is missing; reading it gives 0 and reports nothing more.
	/// </summary>
	Operand Missing() {
		return new Operand(t) { Kind = _EOF };
	}

	/// <summary>
	/// The only word of positional argument i.
	/// </summary>
	Operand Single(List<List<Operand>> args, int i, string owner) {
		if (i >= args.Count) {
			Error("{0} needs more arguments", owner);
			return Missing();
		}
		Exactly(args[i], 1);
		return args[i][0];
	}

	/// <summary>
	/// Word i of an argument; a missing word is reported against the argument's first word.
	/// </summary>
	Operand Word(List<Operand> arg, int i) {
		if (i < arg.Count) return arg[i];
		// Every argument holds at least one word, because Arg starts with an Item, so arg[0]
		// always exists.
		at = arg[0];
		Error("'{0}' needs a value", arg[0].Text);
		return Missing();
	}

	void Exactly(List<Operand> arg, int count) {
		if (arg.Count > count) {
			at = arg[count];
			Error("Unexpected '{0}'", arg[count].Text);
		}
	}

	/// <summary>
	/// The name an option argument begins with, upper-cased.
	/// </summary>
	string OptionName(List<Operand> arg) {
		return Name(arg[0]);
	}

	string Name(Operand o) {
		at = o;
		if (o.Kind == _ident) return o.Text.ToUpperInvariant();
		if (o.Kind != _EOF) Error("Expected a name, found '{0}'", o.Text);
		return "";
	}

	void UnknownOption(List<Operand> arg, string owner) {
		at = arg[0];
		Error("{0} has no option '{1}'", owner, arg[0].Text);
	}

	float Num(Operand o) {
		at = o;
		if (o.Kind == _number) return (float)o.Number;
		if (o.Kind != _EOF) Error("Expected a number, found '{0}'", o.Text);
		return 0;
	}

	/// <summary>
	/// A whole number, or a constant written "EnumType:Member".
	/// </summary>
	int Int(Operand o) {
		at = o;
		if (o.Kind == _number) {
			if (o.Number != Math.Floor(o.Number)) Error("Expected a whole number, found '{0}'", o.Text);
			// After the error above, the cast still truncates toward zero, so 2.7 gives 2 and -2.7
			// gives -2.
			return (int)o.Number;
		}
		// A string is read as an "EnumType:Member" constant and resolved by GetConstantVal.
		if (o.Kind == _string) return GetConstantVal(o.Text);
		if (o.Kind != _EOF) Error("Expected a whole number, found '{0}'", o.Text);
		return 0;
	}

	string Str(Operand o) {
		at = o;
		if (o.Kind == _string) return o.Text;
		if (o.Kind != _EOF) Error("Expected a string, found '{0}'", o.Text);
		return "";
	}

	int CountryOf(Operand o) {
		string name = Str(o);
		// LookupCountry runs only for a string; for anything else Str has already reported the
		// word and the result is 0.
		return o.Kind == _string ? LookupCountry(name) : 0;
	}

	TEnum EnumOf<TEnum>(Operand o, string what) where TEnum : struct {
		string name = Name(o);
		TEnum value;
		// An empty name means Name has already reported the word, so no second error is raised.
		// TryParse then leaves the default value.
		if (name.Length > 0 && !Enum.TryParse(name, true, out value)) {
			Error("Unknown {0} '{1}'", what, o.Text);
			return default(TEnum);
		}
		Enum.TryParse(name, true, out value);
		return value;
	}

	byte[] HexData(Operand o) {
		var data = new ArrayList();
		ParseHexString(data, Str(o));
		if (data.Count == 0 && o.Kind == _string) Error("DATA needs hex digits");
		return (byte[])data.ToArray(typeof(byte));
	}

	string KindOf(int obj) {
		// The kind is the part of the object's string before the first ':'. Both 0 and variables
		// (negative ids) give "".
		return obj > 0 ? Objects.GetString(obj).Split(':')[0].ToUpperInvariant() : "";
	}

	/// <summary>
	/// An object operand: a built object, NULL (0), or a variable (its id negated). Built objects
	/// must be of one of the given kinds; a variable is checked when only one kind is allowed.
	/// </summary>
	int Obj(Operand o, params string[] kinds) {
		at = o;
		if (o.Kind == ObjectKind) {
			string kind = KindOf(o.Object);
			if (o.Object > 0 && kinds.Length > 0 && Array.IndexOf(kinds, kind) < 0)
				Error("Expected a {0}, found a {1}", string.Join(" or ", kinds), kind);
			return o.Object;
		}
		if (o.Kind == _ident) {
			if (o.Text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return 0;
			int var = Variables.Id(o.Text, false);
			if (var < 0) {
				Error("Unknown variable '{0}'", o.Text);
				return 0;
			}
			// A variable can only be checked against a single kind, so when several kinds are
			// allowed its contents are not checked here.
			if (kinds.Length == 1) CheckVarObjType(-var, kinds[0]);
			// A variable comes back as its id negated, so it cannot be taken for a built object
			// (positive) or NULL (0). KindOf gives "" for it, so the kind checks on built objects
			// pass over variables.
			return -var;
		}
		if (o.Kind != _EOF) Error("Expected a {0}, found '{1}'", kinds.Length > 0 ? string.Join(" or ", kinds) : "object", o.Text);
		return 0;
	}

	/// <summary>
	/// The value of a colour or shield map entry: a country, a string or a number.
	/// </summary>
	int MapParam(StreetMapType type, Operand o) {
		// For Country maps the value is a country, looked up from its name string.
		if (type == StreetMapType.Country) return CountryOf(o);
		if (o.Kind == _string) return Strings.Id(o.Text);
		return Int(o);
	}

	int BuildObject(Operand name, List<List<Operand>> args) {
		DrawObject obj;
		string type = name.Text.ToUpperInvariant();
		switch (type) {
			case "COLOR": obj = ColorObject(args); break;
			case "COLORMAP": obj = ColorMapObject(args); break;
			case "PEN": obj = PenObject(args); break;
			case "BRUSH": obj = BrushObject(args); break;
			case "FONT": obj = FontObject(args); break;
			case "LABEL": obj = LabelObject(args); break;
			case "ICON": obj = IconObject(args); break;
			case "DOT": obj = DotObject(args); break;
			case "CIRCLE": obj = CircleObject(args); break;
			case "SQUARE": obj = SquareObject(args); break;
			case "SHIELDBOX": obj = ShieldBoxObject(args); break;
			case "SHIELD": obj = ShieldObject(args); break;
			case "SHIELDMAP": obj = ShieldMapObject(args); break;
			default:
				at = name;
				Error("Unknown object type '{0}'", name.Text);
				obj = null;
				break;
		}
		// Clearing at makes later errors fall back to the last token read.
		at = null;
		return obj == null ? 0 : Objects.Id(obj);
	}

	int Channel(Operand o) {
		int v = Int(o);
		// The value is still returned after the error.
		if (v < 0 || v > 255) Error("Colour channel {0} is outside 0 to 255", v);
		return v;
	}

	DrawObject ColorObject(List<List<Operand>> args) {
		var c = new Color();
		// A single argument that starts with a parameter binds the colour to that parameter.
		if (args.Count == 1 && args[0][0].Kind == _param) {
			c.Par = Params.Id(Single(args, 0, "COLOR").Text);
			return c;
		}
		if (args.Count < 3 || args.Count > 4) {
			Error("COLOR takes red, green, blue and an optional alpha, or one parameter");
			return null;
		}
		c.Red = Channel(Single(args, 0, "COLOR"));
		c.Green = Channel(Single(args, 1, "COLOR"));
		c.Blue = Channel(Single(args, 2, "COLOR"));
		if (args.Count == 4) c.Alpha = Channel(Single(args, 3, "COLOR"));
		return c;
	}

	DrawObject ColorMapObject(List<List<Operand>> args) {
		var map = new ColorMap();
		foreach (var arg in args) {
			var type = EnumOf<StreetMapType>(arg[0], "map type");
			int param = arg.Count > 2 ? MapParam(type, arg[1]) : 0;
			// The colour is the last word. "TYPE colour" has no parameter and "TYPE param colour"
			// has one, so with 3 words the parameter is word 1 and the colour is word 2. A lone
			// type word asks for word 1 and reports it missing.
			var target = Word(arg, Math.Max(1, arg.Count - 1));
			int colour = Obj(target, "COLOR", "COLORMAP");
			Exactly(arg, 3);
			if (KindOf(colour) == "COLORMAP") map.AddMap(type, param, colour);
			else map.AddColor(type, param, colour);
		}
		return map;
	}

	DrawObject PenObject(List<List<Operand>> args) {
		if (args.Count < 2 || args.Count > 3) {
			Error("PEN takes a colour, a width and an optional dash style");
			return null;
		}
		int colour = Obj(Single(args, 0, "PEN"), "COLOR", "COLORMAP");
		float width = Num(Single(args, 1, "PEN"));
		int dash = args.Count > 2 ? Int(Single(args, 2, "PEN")) : 0;
		// A colour map gives a Pen_Mapped. Any other colour, a variable included, gives a plain
		// Pen.
		if (KindOf(colour) == "COLORMAP") return new Pen_Mapped { Color = colour, Width = width, Dashstyle = dash };
		return new Pen { Color = colour, Width = width, Dashstyle = dash };
	}

	DrawObject BrushObject(List<List<Operand>> args) {
		if (args.Count != 1) {
			Error("BRUSH takes a colour, FILE \"name\" or DATA \"hex\"");
			return null;
		}
		var arg = args[0];
		var brush = new Brush();
		if (arg.Count == 1) {
			brush.Color = Obj(arg[0], "COLOR");
			return brush;
		}
		switch (OptionName(arg)) {
			case "FILE": brush.FilenameID = Strings.Id(Str(arg[1])); break;
			case "DATA": brush.Data = HexData(arg[1]); break;
			default: UnknownOption(arg, "BRUSH"); break;
		}
		Exactly(arg, 2);
		return brush;
	}

	DrawObject FontObject(List<List<Operand>> args) {
		if (args.Count < 3) {
			Error("FONT takes a name, a size, a colour and options");
			return null;
		}
		var font = new FontOption {
			Font = Strings.Id(Str(Single(args, 0, "FONT"))),
			Size = Num(Single(args, 1, "FONT")),
			Color = Obj(Single(args, 2, "FONT"), "COLOR")
		};
		for (int i = 3; i < args.Count; i++) {
			var arg = args[i];
			switch (OptionName(arg)) {
				case "BOLD": font.Bold = true; Exactly(arg, 1); break;
				case "ITALIC": font.Italic = true; Exactly(arg, 1); break;
				case "HALO": font.Halopen = Obj(Word(arg, 1), "PEN"); Exactly(arg, 2); break;
				default: UnknownOption(arg, "FONT"); break;
			}
		}
		return font;
	}

	DrawObject LabelObject(List<List<Operand>> args) {
		if (args.Count < 1) {
			Error("LABEL takes a font and options");
			return null;
		}
		var label = new Label { Font = Obj(Single(args, 0, "LABEL"), "FONT") };
		for (int i = 1; i < args.Count; i++) {
			var arg = args[i];
			// An option takes one value unless a case below sets otherwise. An unknown option
			// keeps 2, so a third word in it is also reported.
			int words = 2;
			switch (OptionName(arg)) {
				case "BUFFER": label.Buffer = Num(Word(arg, 1)); break;
				case "MINDIST": label.Mindist = Num(Word(arg, 1)); break;
				case "PRIORITY": label.Priority = Num(Word(arg, 1)); break;
				case "LAYER":
					label.AuxiliaryLayer = Num(Word(arg, 1));
					// The layer is truncated to an int before it is registered.
					AuxiliaryLayerSeen((int)label.AuxiliaryLayer);
					break;
				case "COLUMN": label.Colname = Strings.Id(Str(Word(arg, 1))); break;
				case "POSITION": label.Position = EnumOf<LabelPosition>(Word(arg, 1), "label position"); break;
				case "STREETOVERFLOW": label.StreetOverflow = Int(Word(arg, 1)); break;
				case "CURVETOLERANCE": label.CurveTolerance = Int(Word(arg, 1)); break;
				case "PERIODICITY": label.SuperTilePeriodicity = Int(Word(arg, 1)); break;
				case "EXPANDABLE": label.Expandable = true; words = 1; break;
				case "UPCASE": label.Upcase = true; words = 1; break;
				case "ALWAYS": label.Always = true; words = 1; break;
				case "CENTER": label.Center = true; words = 1; break;
				case "OVERFLOW": label.Overflow = true; words = 1; break;
				case "OVERLAY": label.Overlay = true; words = 1; break;
				case "NOABBREV": label.NoAbbrev = true; words = 1; break;
				case "STRAIGHT": label.BendyLabels = false; words = 1; break;
				default: UnknownOption(arg, "LABEL"); break;
			}
			Exactly(arg, words);
		}
		return label;
	}

	DrawObject IconObject(List<List<Operand>> args) {
		if (args.Count < 1) {
			Error("ICON takes FILE \"name\", DATA \"hex\" or RESOURCE \"Type:Member\"");
			return null;
		}
		var icon = new Symbol();
		var source = args[0];
		switch (OptionName(source)) {
			case "FILE": icon.FilenameID = Strings.Id(Str(Word(source, 1))); break;
			case "DATA": icon.Data = HexData(Word(source, 1)); break;
			case "RESOURCE":
				string name = Str(Word(source, 1));
				icon.Resname = Strings.Id(name);
				// RESOURCE stores the name as a string id and also resolves the same name as an
				// "EnumType:Member" constant.
				icon.Type = GetConstantVal(name);
				break;
			default: UnknownOption(source, "ICON"); break;
		}
		Exactly(source, 2);
		for (int i = 1; i < args.Count; i++) {
			var arg = args[i];
			switch (OptionName(arg)) {
				case "AT":
					icon.XPos = Num(Word(arg, 1));
					icon.YPos = Num(Word(arg, 2));
					icon.HasXY = true;
					Exactly(arg, 3);
					break;
				case "SCALE": icon.TargetScale = Num(Word(arg, 1)); Exactly(arg, 2); break;
				default: UnknownOption(arg, "ICON"); break;
			}
		}
		return icon;
	}

	DrawObject DotObject(List<List<Operand>> args) {
		if (args.Count < 3 || args.Count > 4) {
			Error("DOT takes a size, an outer and an inner colour, and SQUARE");
			return null;
		}
		var dot = new Dot {
			Size = Num(Single(args, 0, "DOT")),
			Outer = Obj(Single(args, 1, "DOT"), "COLOR"),
			Inner = Obj(Single(args, 2, "DOT"), "COLOR")
		};
		if (args.Count == 4) {
			// The fourth argument may only be the word SQUARE.
			if (Name(Single(args, 3, "DOT")) == "SQUARE") dot.Square = true;
			else Error("DOT has no option '{0}'", args[3][0].Text);
		}
		return dot;
	}

	DrawObject CircleObject(List<List<Operand>> args) {
		var circle = new Circle();
		foreach (var arg in args) {
			// Each argument is "size brush" and adds one layer, in the order written. With no
			// arguments the object has no layers.
			circle.AddLayer(Num(arg[0]), Obj(Word(arg, 1), "BRUSH"));
			Exactly(arg, 2);
		}
		return circle;
	}

	DrawObject SquareObject(List<List<Operand>> args) {
		var square = new Square();
		foreach (var arg in args) {
			square.AddLayer(Num(arg[0]), Obj(Word(arg, 1), "BRUSH"));
			Exactly(arg, 2);
		}
		return square;
	}

	DrawObject ShieldBoxObject(List<List<Operand>> args) {
		if (args.Count != 4) {
			Error("SHIELDBOX takes a pen, a brush, a minimum width and a rounding");
			return null;
		}
		return new ShieldBoxOption {
			Pen = Obj(Single(args, 0, "SHIELDBOX"), "PEN"),
			Brush = Obj(Single(args, 1, "SHIELDBOX"), "BRUSH"),
			Minwidth = Num(Single(args, 2, "SHIELDBOX")),
			Round = Num(Single(args, 3, "SHIELDBOX"))
		};
	}

	DrawObject ShieldObject(List<List<Operand>> args) {
		if (args.Count < 3 || args.Count > 4) {
			Error("SHIELD takes a symbol, a label, a text kind and an optional key");
			return null;
		}
		return new ShieldOption {
			Symbol = Obj(Single(args, 0, "SHIELD"), "SYMBOL"),
			Label = Obj(Single(args, 1, "SHIELD"), "LABEL"),
			Type = EnumOf<ShieldOption.FunctionType>(Single(args, 2, "SHIELD"), "shield text kind"),
			VectorKey = args.Count > 3 ? Int(Single(args, 3, "SHIELD")) : 0
		};
	}

	DrawObject ShieldMapObject(List<List<Operand>> args) {
		var map = new ShieldMap();
		foreach (var arg in args) {
			var type = EnumOf<StreetMapType>(arg[0], "map type");
			int param = arg.Count > 2 ? MapParam(type, arg[1]) : 0;
			map.Add(type, param, Obj(Word(arg, Math.Max(1, arg.Count - 1)), "SYMBOL", "SHIELD"));
			Exactly(arg, 3);
		}
		return map;
	}

	void Query(Token kind, List<List<Operand>> args) {
		at = new Operand(kind);
		switch (kind.val.ToUpperInvariant()) {
			case "POLYGONS": Append(new Filter(OpCodes.qryPoly, FilterList(args))); break;
			case "LINES": Append(new Filter(OpCodes.qryLine, FilterList(args))); break;
			case "POINTS": Append(new Filter(OpCodes.qryPoint, FilterList(args))); break;
			case "STREETS": Append(new Filter(OpCodes.qryStreet, FilterList(args))); break;
			// Custom queries take exactly one string argument, stored as a string id.
			case "CUSTOMLINES": Append(OpCodes.qryLinesCustom, Strings.Id(Str(Single(args, 0, "QUERY CUSTOMLINES")))); break;
			case "CUSTOMPOINTS": Append(OpCodes.qryPointsCustom, Strings.Id(Str(Single(args, 0, "QUERY CUSTOMPOINTS")))); break;
			case "CUSTOMPOLYGONS": Append(OpCodes.qryPolysCustom, Strings.Id(Str(Single(args, 0, "QUERY CUSTOMPOLYGONS")))); break;
			case "POINTADDRESSES": Append(OpCodes.qryPointAddresses); break;
			case "SPEEDLIMITS": Append(OpCodes.qrySpeedLimits); break;
			default: Error("Unknown query '{0}'", kind.val); break;
		}
		at = null;
	}

	ArrayList FilterList(List<List<Operand>> args) {
		var list = new ArrayList();
		// Each argument must be one whole number or constant.
		for (int i = 0; i < args.Count; i++) list.Add(Int(Single(args, i, "QUERY")));
		return list;
	}

	/// <summary>
	/// FORCE POINT, LABEL or ALL.
	/// </summary>
	RenderType ForceOf(Operand o) {
		switch (Name(o)) {
			case "POINT": return RenderType.ForcePoint;
			case "LABEL": return RenderType.ForceLabel;
			case "ALL": return RenderType.ForceAll;
			// An empty name means Name has already reported a missing word or one that is not a
			// name.
			case "": return RenderType.Default;
			default: Error("FORCE takes POINT, LABEL or ALL, found '{0}'", o.Text); return RenderType.Default;
		}
	}

	/// <summary>
	/// A custom render's WHERE "column" op value, as column string id, JumpType and value.
	/// </summary>
	void CustomCondition(List<Operand> arg, out int column, out int op, out double value) {
		column = Strings.Id(Str(Word(arg, 1)));
		var comparison = Word(arg, 2);
		at = comparison;
		// When the operator is not one of those accepted, the condition stays "always" after the
		// error.
		op = (int)JumpType.always;
		switch (comparison.Kind == OperatorKind ? comparison.Text : "") {
			case "<": op = (int)JumpType.less; break;
			case "<=": op = (int)JumpType.lessEq; break;
			case ">": op = (int)JumpType.greater; break;
			case ">=": op = (int)JumpType.greaterEq; break;
			case "==": op = (int)JumpType.eq; break;
			default: Error("WHERE takes <, <=, >, >= or ==, found '{0}'", comparison.Text); break;
		}
		value = Num(Word(arg, 3));
		Exactly(arg, 4);
	}

	void Render(Token kind, List<List<Operand>> args) {
		string what = "RENDER " + kind.val.ToUpperInvariant();
		var countries = new List<int>();
		int filter = 0, label = 0, symbol = 0, pen = 0, column = 0, op = (int)JumpType.always;
		double value = 0;
		var pens = new List<int>();
		var brushes = new List<int>();
		var renderType = RenderType.Default;
		var position = LabelSymbol.Beside;
		int minPopulation = 0, shield = 0, arrow = 0;
		var options = new Dictionary<RenderOptions, int>();

		foreach (var arg in args) {
			int words = 2;
			switch (OptionName(arg)) {
				case "FILTER": filter = Int(Word(arg, 1)); break;
				case "COUNTRY": countries.Add(CountryOf(Word(arg, 1))); break;
				case "LABEL": label = Obj(Word(arg, 1), "LABEL"); break;
				case "SYMBOL": symbol = Obj(Word(arg, 1), "SYMBOL"); break;
				case "SHIELD": shield = Obj(Word(arg, 1), "SHIELD"); break;
				case "ARROW": arrow = Obj(Word(arg, 1), "SYMBOL"); break;
				case "MINPOPULATION": minPopulation = Int(Word(arg, 1)); break;
				case "FORCE": renderType = ForceOf(Word(arg, 1)); break;
				case "POSITION": position = EnumOf<LabelSymbol>(Word(arg, 1), "symbol position"); break;
				case "PEN":
					words = arg.Count;
					// Looping to at least 2 makes a bare PEN report its missing value and still
					// add an entry, so pens[0] exists. Every further word is another pen, which is
					// why words equals the argument's length.
					for (int i = 1; i < Math.Max(2, arg.Count); i++) pens.Add(Obj(Word(arg, i), "PEN", "PEN_MAPPED"));
					pen = pens[0];
					break;
				case "BRUSH":
					words = arg.Count;
					// As with PEN, each word after BRUSH is one brush, and a bare BRUSH reports
					// the missing one.
					for (int i = 1; i < Math.Max(2, arg.Count); i++) brushes.Add(Obj(Word(arg, i), "BRUSH"));
					break;
				case "OPTION":
					var option = EnumOf<RenderOptions>(Word(arg, 1), "street option");
					options[option] = FtoInt(Num(Word(arg, 2)));
					words = 3;
					break;
				case "WHERE":
					CustomCondition(arg, out column, out op, out value);
					words = 4;
					break;
				default: UnknownOption(arg, what); break;
			}
			Exactly(arg, words);
		}

		// All options are read before the render kind is checked. Options that a kind does not use
		// are dropped without a message.
		at = new Operand(kind);
		switch (kind.val.ToUpperInvariant()) {
			case "LINES": {
				var r = new RenderLines { Filter = filter, Label = label };
				countries.ForEach(r.AddCountry);
				pens.ForEach(r.AddPen);
				Append(r);
				break;
			}
			case "POLYGONS": {
				var r = new RenderPoly { Filter = filter, Label = label, Pen = pen };
				countries.ForEach(r.AddCountry);
				brushes.ForEach(r.AddBrush);
				Append(r);
				break;
			}
			case "POINTS": {
				var r = new RenderPoints { Filter = filter, Label = label, Symbol = symbol, MinPopulation = minPopulation, RenderType = renderType, Position = position };
				countries.ForEach(r.AddCountry);
				Append(r);
				break;
			}
			case "STREETS": {
				var r = new RenderStreet { Filter = filter, Label = label, Shield = shield, Arrow = arrow, Renderoptions = options };
				// The country filter is set only when COUNTRY was given; otherwise the object
				// keeps its own value.
				if (countries.Count > 0) r.CFilter = new ArrayList(countries);
				pens.ForEach(r.AddPen);
				Append(r);
				break;
			}
			case "INTERSECTIONS": {
				var r = new RenderIntersection { Filter = filter, TrafficSignalSymbol = symbol };
				if (countries.Count > 0) r.CountryFilter = new ArrayList(countries);
				Append(r);
				break;
			}
			case "POINTADDRESSES": {
				var r = new RenderPointAddresses { Filter = filter, Label = label, Symbol = symbol, Position = position };
				countries.ForEach(r.AddCountry);
				pens.ForEach(r.AddPen);
				Append(r);
				break;
			}
			case "CUSTOMLINES": {
				var r = new RenderCustomLines(column, op, value, countries.ToArray()) { Label = label };
				pens.ForEach(r.AddPen);
				Append(r);
				break;
			}
			case "CUSTOMPOLYGONS": {
				var r = new RenderCustomPoly(column, op, value, countries.ToArray()) { Label = label, Pen = pen };
				brushes.ForEach(r.AddBrush);
				Append(r);
				break;
			}
			case "CUSTOMPOINTS":
				Append(new RenderCustomPoints(column, op, value, countries.ToArray()) { Label = label, Symbol = symbol, RenderType = renderType, Position = position });
				break;
			default: Error("Unknown render '{0}'", kind.val); break;
		}
		at = null;
	}

	void RunCommand(Token name, List<List<Operand>> args) {
		at = new Operand(name);
		string command = name.val.ToUpperInvariant();
		switch (command) {
			case "AUXLAYER": {
				int layer = Int(Single(args, 0, command));
				AuxiliaryLayerSeen(layer);
				Append(new SetAuxLayerStmt { Layer = layer });
				break;
			}
			case "OVERLAY": {
				int source = Int(Single(args, 0, command));
				int target = Int(Single(args, 1, command));
				int alpha = Int(Single(args, 2, command));
				var mode = EnumOf<RenderMode>(Single(args, 3, command), "render mode");
				AddLayerOverlay(source, target, alpha, mode);
				Append(new OverlayLayerStmt { Source = source, Target = target, Alpha = alpha, Mode = mode });
				break;
			}
			case "CLEAR":
				Append(OpCodes.clear, Obj(Single(args, 0, command), "COLOR"));
				break;
			case "ANTIALIAS":
				string state = Name(Single(args, 0, command));
				if (state == "ON") Append(OpCodes.antiAliasOn);
				else if (state == "OFF") Append(OpCodes.antiAliasOff);
				else Error("ANTIALIAS takes ON or OFF");
				break;
			case "BREAK":
				Append(OpCodes.brk);
				break;
			default:
				Error("Unknown statement '{0}'", name.val);
				break;
		}
		// Single reports too few arguments. Here only the first argument beyond the command's
		// count is reported, and unknown commands are checked against a count of 1.
		if (args.Count > ArgCount(command)) {
			at = args[ArgCount(command)][0];
			Error("Unexpected '{0}'", at.Text);
		}
		at = null;
	}

	static int ArgCount(string command) {
		switch (command) {
			case "OVERLAY": return 4;
			case "BREAK": return 0;
			default: return 1;
		}
	}

	/// <summary>
	/// SET variable = object: the variable keeps the kind of the first object it is given.
	/// </summary>
	void SetVariable(Token name, Operand value) {
		int var = Variables.Id(name.val);
		// Any object kind is accepted here; the variable's kind is checked on the next line.
		int obj = Obj(value);
		// The set is emitted only when CheckVarObjType accepts the object for this variable.
		if (CheckVarObjType(-var, obj)) Append(OpCodes.set, obj, var);
		at = null;
	}

	public Parser(Scanner scanner) {
		this.scanner = scanner;
		errors = new Errors();
	}

	void SynErr (int n) {
		// A syntax error is reported only once at least minErrDist tokens have been read since the
		// previous one, so a single mistake does not produce a run of messages.
		if (errDist >= minErrDist) errors.SynErr(la.line, la.col, n);
		errDist = 0;
	}

	public void SemErr (string msg) {
		if (errDist >= minErrDist) errors.SemErr(t.line, t.col, msg);
		errDist = 0;
	}

	void Get () {
		for (;;) {
			t = la;
			la = scanner.Scan();
			// Tokens with a kind above maxT are not part of the grammar and are skipped. errDist
			// counts the tokens read since the last syntax error.
			if (la.kind <= maxT) { ++errDist; break; }

			la = t;
		}
	}

	void Expect (int n) {
		if (la.kind==n) Get(); else { SynErr(n); }
	}

	bool StartOf (int s) {
		return set[s, la.kind];
	}


	void Mdl() {
		while (la.kind == 8 || la.kind == 10) {
			Declaration();
		}
		Expect(5);
		Expect(6);
		// BeginMap runs after BEGIN MAP and before the first statement is appended.
		BeginMap();
		while (StartOf(1)) {
			Statement();
		}
		Expect(7);
		Expect(6);
	}

	void Declaration() {
		string name; double v;
		if (la.kind == 8) {
			Get();
			Expect(1);
			name = t.val;
			Expect(9);
			Expect(3);
			// Property names are stored lower-cased, so names that differ only in case share one
			// entry and the later declaration wins.
			Properties[name.ToLower()] = Unquote(t.val);
		} else if (la.kind == 10) {
			Get();
			Expect(4);
			int p = Params.Id(t.val);
			if (la.kind == 9) {
				Get();
				SignedNumber(out v);
				// The default value is emitted as an initP instruction, which comes before BEGIN
				// MAP.
				Append(OpCodes.initP, FtoInt((float)v), p);
			}
			if (la.kind == 11) {
				Get();
				ExposeParam(p);
			}
		} else SynErr(31);
	}

	void Statement() {
		// Before each statement, its line in the style source is recorded, mapped back through the
		// preprocessor.
		LineNoIns(LineNumberMapping.GetSourceLineNumber(la.line));
		switch (la.kind) {
		case 12: {
			SetStatement();
			break;
		}
		case 13: {
			IfStatement();
			break;
		}
		case 24: {
			QueryStatement();
			break;
		}
		case 25: {
			RenderStatement();
			break;
		}
		case 1: {
			Command();
			break;
		}
		default: SynErr(32); break;
		}
	}

	void SetStatement() {
		Operand value; double v;
		Expect(12);
		if (la.kind == 1) {
			Get();
			Token name = t;
			Expect(9);
			Item(out value);
			SetVariable(name, value);
		} else if (la.kind == 4) {
			Get();
			int p = Params.Id(t.val);
			Expect(9);
			SignedNumber(out v);
			Append(OpCodes.setP, FtoInt((float)v), p);
		} else SynErr(33);
	}

	void IfStatement() {
		IfStmt ifs = new IfStmt(GetLabel(), GetLabel()); bool elseSeen = false;
		Expect(13);
		Condition(ifs);
		ifs.SetUp(); Append(ifs);
		while (StartOf(1)) {
			Statement();
		}
		while (la.kind == 14) {
			Get();
			Append(ifs.JumpEnd()); Append(ifs.ElseLabel());
			// Each ELSEIF branch gets a fresh else label but shares the end label of the branch
			// before it. Its code sits at the previous branch's else label, right after that
			// branch's jump to the end.
			ifs = new IfStmt(GetLabel(), ifs);
			Condition(ifs);
			ifs.SetUp(); Append(ifs);
			while (StartOf(1)) {
				Statement();
			}
		}
		if (la.kind == 15) {
			Get();
			Append(ifs.JumpEnd()); Append(ifs.ElseLabel()); elseSeen = true;
			while (StartOf(1)) {
				Statement();
			}
		}
		Expect(16);
		// Without ELSE, the last branch's else label is still needed as the target of its false
		// jump. With ELSE, that label was already placed before the ELSE body.
		if (!elseSeen) Append(ifs.ElseLabel());
		Append(ifs.EndLabel());
	}

	void Condition(IfStmt s) {
		double v;
		if (la.kind == 17) {
			Get();
			s.Not = true;
		}
		if (la.kind == 4) {
			Get();
			// A parameter on its own is compared with 0 when no operator follows, and s.op keeps
			// the value IfStmt started with.
			s.f1 = Params.Id(t.val); s.f2 = 0;
			if (StartOf(3)) {
				CompOp(out s.op);
				SignedNumber(out v);
				s.f2 = (float)v;
			}
		} else if (la.kind == 2 || la.kind == 29) {
			SignedNumber(out v);
			s.f2 = (float)v;
			Expect(18);
			Expect(4);
			s.f1 = Params.Id(t.val);
			Expect(18);
			SignedNumber(out v);
			// The range form accepts only "<=" on both sides. f2 holds the lower bound and f3 the
			// upper, so -1 <= p <= 5 gives f2 = -1, f1 = the id of p and f3 = 5.
			s.f3 = (float)v; s.op = "<=<";
		} else SynErr(34);
	}

	void CompOp(out string op) {
		op = "";
		switch (la.kind) {
		case 19: {
			Get();
			op = "<";
			break;
		}
		case 18: {
			Get();
			op = "<=";
			break;
		}
		case 20: {
			Get();
			op = ">";
			break;
		}
		case 21: {
			Get();
			op = ">=";
			break;
		}
		case 22: {
			Get();
			op = "==";
			break;
		}
		case 23: {
			Get();
			op = "!=";
			break;
		}
		default: SynErr(35); break;
		}
	}

	void QueryStatement() {
		List<List<Operand>> args = new List<List<Operand>>();
		Expect(24);
		Expect(1);
		Token kind = t;
		if (la.kind == 26) {
			// Without parentheses the query gets an empty argument list.
			Args(out args);
		}
		Query(kind, args);
	}

	void RenderStatement() {
		List<List<Operand>> args;
		Expect(25);
		Expect(1);
		Token kind = t;
		// RENDER always needs parentheses, even when they are empty.
		Args(out args);
		Render(kind, args);
	}

	void Command() {
		List<List<Operand>> args = new List<List<Operand>>();
		Expect(1);
		Token name = t;
		if (la.kind == 26) {
			Args(out args);
		}
		RunCommand(name, args);
	}

	void Args(out List<List<Operand>> args) {
		List<Operand> arg; args = new List<List<Operand>>();
		Expect(26);
		if (StartOf(2)) {
			Arg(out arg);
			args.Add(arg);
			while (la.kind == 27) {
				Get();
				Arg(out arg);
				args.Add(arg);
			}
		}
		Expect(28);
	}

	void Arg(out List<Operand> arg) {
		Operand item; arg = new List<Operand>();
		Item(out item);
		arg.Add(item);
		while (StartOf(2)) {
			Item(out item);
			arg.Add(item);
		}
	}

	void Item(out Operand item) {
		item = new Operand(la); double v; List<List<Operand>> args;
		switch (la.kind) {
		case 2: case 29: {
			SignedNumber(out v);
			// Text is rewritten in invariant form so that messages show the parsed value; "-1.50"
			// becomes "-1.5".
			item.Kind = _number; item.Number = v; item.Text = v.ToString(CultureInfo.InvariantCulture);
			break;
		}
		case 3: {
			Get();
			item.Kind = _string; item.Text = Unquote(t.val);
			break;
		}
		case 4: {
			Get();
			item.Kind = _param; item.Text = t.val;
			break;
		}
		case 1: {
			Get();
			item.Kind = _ident; item.Text = t.val;
			if (la.kind == 26) {
				Args(out args);
				// Nested objects are built as soon as their closing parenthesis is read. An inner
				// object therefore gets its id before the object that contains it, and the item
				// then carries only that id.
				item.Kind = ObjectKind; item.Object = BuildObject(item, args);
			}
			break;
		}
		case 18: case 19: case 20: case 21: case 22: case 23: {
			// The operator's spelling stays in Text, which is what CustomCondition matches on.
			CompOp(out item.Text);
			item.Kind = OperatorKind;
			break;
		}
		default: SynErr(36); break;
		}
	}

	void SignedNumber(out double v) {
		bool negative = false;
		if (la.kind == 29) {
			Get();
			negative = true;
		}
		Expect(2);
		v = ToNumber(negative);
	}



	public void Parse() {
		// A blank token primes la, so the first Get moves it into t and reads the real first
		// token.
		la = new Token();
		la.val = "";
		Get();
		Mdl();
		// Nothing may follow END MAP.
		Expect(0);

	}

	/// <summary>
	/// The rows are lookahead sets indexed by token kind: 0 is end of file, 1 the tokens that start
	/// a Statement, 2 those that start an Item, and 3 the comparison operators.
	/// </summary>
	static readonly bool[,] set = {
		{T,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x},
		{x,T,x,x, x,x,x,x, x,x,x,x, T,T,x,x, x,x,x,x, x,x,x,x, T,T,x,x, x,x,x,x},
		{x,T,T,T, T,x,x,x, x,x,x,x, x,x,x,x, x,x,T,T, T,T,T,T, x,x,x,x, x,T,x,x},
		{x,x,x,x, x,x,x,x, x,x,x,x, x,x,x,x, x,x,T,T, T,T,T,T, x,x,x,x, x,x,x,x}

	};
} // end Parser


/// <summary>
/// Collects the compiler's errors. Lines are reported as lines of the style source, through the
/// preprocessor's line mapping, in the format the warnings use.
/// </summary>
public class Errors {
	public int count = 0;                                    // number of errors detected
	public string errMsgFormat = "-- line {0} col {1}: {2}"; // 0=line, 1=column, 2=text
	public ArrayList ErrorList = new ArrayList();

	public virtual void SynErr (int line, int col, int n) {
		string s;
		switch (n) {
			case 0: s = "EOF expected"; break;
			case 1: s = "ident expected"; break;
			case 2: s = "number expected"; break;
			case 3: s = "string expected"; break;
			case 4: s = "param expected"; break;
			case 5: s = "\"BEGIN\" expected"; break;
			case 6: s = "\"MAP\" expected"; break;
			case 7: s = "\"END\" expected"; break;
			case 8: s = "\"PROPERTY\" expected"; break;
			case 9: s = "\"=\" expected"; break;
			case 10: s = "\"PARAM\" expected"; break;
			case 11: s = "\"EXPOSED\" expected"; break;
			case 12: s = "\"SET\" expected"; break;
			case 13: s = "\"IF\" expected"; break;
			case 14: s = "\"ELSEIF\" expected"; break;
			case 15: s = "\"ELSE\" expected"; break;
			case 16: s = "\"ENDIF\" expected"; break;
			case 17: s = "\"NOT\" expected"; break;
			case 18: s = "\"<=\" expected"; break;
			case 19: s = "\"<\" expected"; break;
			case 20: s = "\">\" expected"; break;
			case 21: s = "\">=\" expected"; break;
			case 22: s = "\"==\" expected"; break;
			case 23: s = "\"!=\" expected"; break;
			case 24: s = "\"QUERY\" expected"; break;
			case 25: s = "\"RENDER\" expected"; break;
			case 26: s = "\"(\" expected"; break;
			case 27: s = "\",\" expected"; break;
			case 28: s = "\")\" expected"; break;
			case 29: s = "\"-\" expected"; break;
			case 30: s = "??? expected"; break;
			case 31: s = "invalid Declaration"; break;
			case 32: s = "invalid Statement"; break;
			case 33: s = "invalid SetStatement"; break;
			case 34: s = "invalid Condition"; break;
			case 35: s = "invalid CompOp"; break;
			case 36: s = "invalid Item"; break;

			default: s = "error " + n; break;
		}
		// Syntax errors are stored through SemErr, so both kinds share one list and one format.
		SemErr(line, col, s);
	}

	public virtual void SemErr (int line, int col, string s) {
		// Lines are translated to lines of the style source before formatting, and count tallies
		// every error, syntax errors included.
		ErrorList.Add(string.Format(errMsgFormat, LineNumberMapping.GetSourceLineNumber(line), col, s));
		count++;
	}
}

public class FatalError: Exception {
	public FatalError(string m): base(m) {}
}
}
