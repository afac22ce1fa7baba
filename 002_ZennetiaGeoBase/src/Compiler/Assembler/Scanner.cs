using System;
using System.Collections;
using System.IO;

namespace Zennetia.GeoBase.Compiler.Assembler {

//-----------------------------------------------------------------------------------
// Buffer
//-----------------------------------------------------------------------------------
public class Buffer {
	// The whole input is read into memory when the buffer is made: the scanner is handed the
	// preprocessor's output, which is already in memory.
	public const int EOF = char.MaxValue + 1;

	byte[] buf;         // input bytes
	int bufLen;         // number of bytes in buf
	int bufPos;         // current position in buf

	public Buffer (Stream s, bool isUserStream) {
		using (var copy = new MemoryStream()) {
			s.CopyTo(copy);
			buf = copy.ToArray();
		}
		bufLen = buf.Length;
		bufPos = 0;
		if (!isUserStream) s.Dispose();
	}

	protected Buffer(Buffer b) { // called in UTF8Buffer constructor
		buf = b.buf;
		bufLen = b.bufLen;
		bufPos = b.bufPos;
	}

	public virtual int Read () {
		if (bufPos < bufLen) return buf[bufPos++];
		return EOF;
	}

	public int Peek () {
		int curPos = Pos;
		int ch = Read();
		Pos = curPos;
		return ch;
	}

	public int Pos {
		get { return bufPos; }
		set {
			if (value < 0 || value > bufLen)
				throw new FatalError("buffer out of bounds access, position: " + value);
			bufPos = value;
		}
	}
}

//-----------------------------------------------------------------------------------
// Scanner
//-----------------------------------------------------------------------------------
public class Scanner {
	const char EOL = '\n';
	const int eofSym = 0; /* pdt */
	const int maxT = 30;
	const int noSym = 30;
	char valCh;       // current input character (for token.val)

	public Buffer buffer; // scanner buffer

	Token t;          // current token
	int ch;           // current input character
	int pos;          // byte position of current character
	int charPos;      // position by unicode characters starting with 0
	int col;          // column number of current character
	int line;         // line number of current character
	int oldEols;      // EOLs that appeared in a comment;
	static readonly Hashtable start; // maps first token character to start state

	Token tokens;     // list of tokens already peeked (first token is a dummy)
	Token pt;         // current peek token

	char[] tval = new char[128]; // text of current token
	int tlen;         // length of current token

	static Scanner() {
		start = new Hashtable(128);
		for (int i = 65; i <= 90; ++i) start[i] = 1;
		for (int i = 95; i <= 95; ++i) start[i] = 1;
		for (int i = 97; i <= 122; ++i) start[i] = 1;
		for (int i = 48; i <= 57; ++i) start[i] = 2;
		start[34] = 5;
		start[37] = 7;
		start[61] = 9;
		start[60] = 11;
		start[62] = 13;
		start[33] = 15;
		start[40] = 17;
		start[44] = 18;
		start[41] = 19;
		start[45] = 20;
		start[Buffer.EOF] = -1;
	}

	public Scanner (Stream s) {
		buffer = new Buffer(s, true);
		Init();
	}

	void Init() {
		pos = -1; line = 1; col = 0; charPos = -1;
		oldEols = 0;
		NextCh();
		if (ch == 0xEF) { // check optional byte order mark for UTF-8
			NextCh(); int ch1 = ch;
			NextCh(); int ch2 = ch;
			if (ch1 != 0xBB || ch2 != 0xBF) {
				throw new FatalError(String.Format("illegal byte order mark: EF {0,2:X} {1,2:X}", ch1, ch2));
			}
			buffer = new UTF8Buffer(buffer); col = 0; charPos = -1;
			NextCh();
		}
		pt = tokens = new Token();  // first token is a dummy
	}

	void NextCh() {
		if (oldEols > 0) { ch = EOL; oldEols--; }
		else {
			pos = buffer.Pos;
			// buffer reads unicode chars, if UTF8 has been detected
			ch = buffer.Read(); col++; charPos++;
			// replace isolated '\r' by '\n' in order to make
			// eol handling uniform across Windows, Unix and Mac
			if (ch == '\r' && buffer.Peek() != '\n') ch = EOL;
			if (ch == EOL) { line++; col = 0; }
		}
		if (ch != Buffer.EOF) {
			valCh = (char) ch;
			ch = char.ToLower((char) ch);
		}
	}

	void AddCh() {
		if (tlen >= tval.Length) {
			char[] newBuf = new char[2 * tval.Length];
			Array.Copy(tval, 0, newBuf, 0, tval.Length);
			tval = newBuf;
		}
		if (ch != Buffer.EOF) {
			tval[tlen++] = valCh;
			NextCh();
		}
	}

	bool Comment0() {
		int level = 1, pos0 = pos, line0 = line, col0 = col, charPos0 = charPos;
		NextCh();
		if (ch == '/') {
			NextCh();
			for(;;) {
				if (ch == 10) {
					level--;
					if (level == 0) { oldEols = line - line0; NextCh(); return true; }
					NextCh();
				} else if (ch == Buffer.EOF) return false;
				else NextCh();
			}
		} else {
			buffer.Pos = pos0; NextCh(); line = line0; col = col0; charPos = charPos0;
		}
		return false;
	}

	bool Comment1() {
		int level = 1, pos0 = pos, line0 = line, col0 = col, charPos0 = charPos;
		NextCh();
		if (ch == '*') {
			NextCh();
			for(;;) {
				if (ch == '*') {
					NextCh();
					if (ch == '/') {
						level--;
						if (level == 0) { oldEols = line - line0; NextCh(); return true; }
						NextCh();
					}
				} else if (ch == Buffer.EOF) return false;
				else NextCh();
			}
		} else {
			buffer.Pos = pos0; NextCh(); line = line0; col = col0; charPos = charPos0;
		}
		return false;
	}

	void CheckLiteral() {
		switch (t.val.ToLower()) {
			case "begin": t.kind = 5; break;
			case "map": t.kind = 6; break;
			case "end": t.kind = 7; break;
			case "property": t.kind = 8; break;
			case "param": t.kind = 10; break;
			case "exposed": t.kind = 11; break;
			case "set": t.kind = 12; break;
			case "if": t.kind = 13; break;
			case "elseif": t.kind = 14; break;
			case "else": t.kind = 15; break;
			case "endif": t.kind = 16; break;
			case "not": t.kind = 17; break;
			case "query": t.kind = 24; break;
			case "render": t.kind = 25; break;
			default: break;
		}
	}

	Token NextToken() {
		while (ch == ' ' ||
			ch >= 9 && ch <= 10 || ch == 13
		) NextCh();
		if (ch == '/' && Comment0() ||ch == '/' && Comment1()) return NextToken();
		int recKind = noSym;
		int recEnd = pos;
		t = new Token();
		t.pos = pos; t.col = col; t.line = line; t.charPos = charPos;
		int state;
		if (start.ContainsKey(ch)) state = (int) start[ch];
		else state = 0;
		tlen = 0; AddCh();

		switch (state) {
			case -1: { t.kind = eofSym; break; } // NextCh already done
			case 0: {
				if (recKind != noSym) {
					tlen = recEnd - t.pos;
					SetScannerBehindT();
				}
				t.kind = recKind; break;
			} // NextCh already done
			case 1:
				recEnd = pos; recKind = 1;
				if (ch >= '0' && ch <= '9' || ch == '_' || ch >= 'a' && ch <= 'z') {AddCh(); goto case 1;}
				else {t.kind = 1; t.val = new String(tval, 0, tlen); CheckLiteral(); return t;}
			case 2:
				recEnd = pos; recKind = 2;
				if (ch >= '0' && ch <= '9') {AddCh(); goto case 2;}
				else if (ch == '.') {AddCh(); goto case 3;}
				else {t.kind = 2; break;}
			case 3:
				if (ch >= '0' && ch <= '9') {AddCh(); goto case 4;}
				else {goto case 0;}
			case 4:
				recEnd = pos; recKind = 2;
				if (ch >= '0' && ch <= '9') {AddCh(); goto case 4;}
				else {t.kind = 2; break;}
			case 5:
				if (ch <= 9 || ch >= 11 && ch <= 12 || ch >= 14 && ch <= '!' || ch >= '#' && ch <= 65535) {AddCh(); goto case 5;}
				else if (ch == '"') {AddCh(); goto case 6;}
				else {goto case 0;}
			case 6:
				{t.kind = 3; break;}
			case 7:
				if (ch == '_' || ch >= 'a' && ch <= 'z') {AddCh(); goto case 8;}
				else {goto case 0;}
			case 8:
				recEnd = pos; recKind = 4;
				if (ch >= '0' && ch <= '9' || ch == '_' || ch >= 'a' && ch <= 'z') {AddCh(); goto case 8;}
				else {t.kind = 4; break;}
			case 9:
				recEnd = pos; recKind = 9;
				if (ch == '=') {AddCh(); goto case 10;}
				else {t.kind = 9; break;}
			case 10:
				{t.kind = 22; break;}
			case 11:
				recEnd = pos; recKind = 19;
				if (ch == '=') {AddCh(); goto case 12;}
				else {t.kind = 19; break;}
			case 12:
				{t.kind = 18; break;}
			case 13:
				recEnd = pos; recKind = 20;
				if (ch == '=') {AddCh(); goto case 14;}
				else {t.kind = 20; break;}
			case 14:
				{t.kind = 21; break;}
			case 15:
				if (ch == '=') {AddCh(); goto case 16;}
				else {goto case 0;}
			case 16:
				{t.kind = 23; break;}
			case 17:
				{t.kind = 26; break;}
			case 18:
				{t.kind = 27; break;}
			case 19:
				{t.kind = 28; break;}
			case 20:
				{t.kind = 29; break;}
		}
		t.val = new String(tval, 0, tlen);
		return t;
	}

	private void SetScannerBehindT() {
		buffer.Pos = t.pos;
		NextCh();
		line = t.line; col = t.col; charPos = t.charPos;
		for (int i = 0; i < tlen; i++) NextCh();
	}

	// get the next token (possibly a token already seen during peeking)
	public Token Scan () {
		if (tokens.next == null) {
			return NextToken();
		} else {
			pt = tokens = tokens.next;
			return tokens;
		}
	}
}
}
