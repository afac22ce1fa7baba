using System;
using System.Collections;
using System.IO;

namespace Zennetia.GeoBase.Geometry.WktParser
{
	public class Token {
		public int kind;    // token kind
		public int pos;     // token position in bytes in the source text (starting at 0)
		public int charPos; // token position in characters in the source text (starting at 0)
		public int col;     // token column (starting at 1)
		public int line;    // token line (starting at 1)
		public string val;  // token value
		public Token next;  // Tokens are kept in linked list
	}

	//-----------------------------------------------------------------------------------
	// Buffer
	//-----------------------------------------------------------------------------------
	public class Buffer {
		// The whole input is read into memory when the buffer is made; WKT texts are short.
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
	// UTF8Buffer
	//-----------------------------------------------------------------------------------
	public class UTF8Buffer: Buffer {
		public UTF8Buffer(Buffer b): base(b) {}

		public override int Read() {
			int ch;
			do {
				ch = base.Read();
				// until we find a utf8 start (0xxxxxxx or 11xxxxxx)
			} while ((ch >= 128) && ((ch & 0xC0) != 0xC0) && (ch != EOF));
			if (ch < 128 || ch == EOF) {
				// nothing to do, first 127 chars are the same in ascii and utf8
				// 0xxxxxxx or end of file character
			} else if ((ch & 0xF0) == 0xF0) {
				// 11110xxx 10xxxxxx 10xxxxxx 10xxxxxx
				int c1 = ch & 0x07; ch = base.Read();
				int c2 = ch & 0x3F; ch = base.Read();
				int c3 = ch & 0x3F; ch = base.Read();
				int c4 = ch & 0x3F;
				ch = (((((c1 << 6) | c2) << 6) | c3) << 6) | c4;
			} else if ((ch & 0xE0) == 0xE0) {
				// 1110xxxx 10xxxxxx 10xxxxxx
				int c1 = ch & 0x0F; ch = base.Read();
				int c2 = ch & 0x3F; ch = base.Read();
				int c3 = ch & 0x3F;
				ch = (((c1 << 6) | c2) << 6) | c3;
			} else if ((ch & 0xC0) == 0xC0) {
				// 110xxxxx 10xxxxxx
				int c1 = ch & 0x1F; ch = base.Read();
				int c2 = ch & 0x3F;
				ch = (c1 << 6) | c2;
			}
			return ch;
		}
	}

	//-----------------------------------------------------------------------------------
	// Scanner
	//-----------------------------------------------------------------------------------
	public class Scanner {
		const char EOL = '\n';
		const int eofSym = 0; /* pdt */
		const int maxT = 12;
		const int noSym = 12;
		char valCh;       // current input character (for token.val)

		public Buffer buffer; // scanner buffer

		Token t;          // current token
		int ch;           // current input character
		int pos;          // byte position of current character
		int charPos;      // position by unicode characters starting with 0
		int col;          // column number of current character
		int line;         // line number of current character
		static readonly Hashtable start; // maps first token character to start state

		Token tokens;     // list of tokens already peeked (first token is a dummy)
		Token pt;         // current peek token

		char[] tval = new char[128]; // text of current token
		int tlen;         // length of current token

		static Scanner() {
			start = new Hashtable(128);
			for (int i = 48; i <= 57; ++i) start[i] = 1;
			start[45] = 2; start[43] = 2; start[46] = 3;
			for (int i = 65; i <= 90; ++i) start[i] = 8;
			for (int i = 97; i <= 122; ++i) start[i] = 8;
			start[40] = 9;
			start[41] = 10;
			start[44] = 11;
			start[Buffer.EOF] = -1;
		}

		public Scanner (Stream s) {
			buffer = new Buffer(s, true);
			Init();
		}

		void Init() {
			pos = -1; line = 1; col = 0; charPos = -1;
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
			pos = buffer.Pos;
			// buffer reads unicode chars, if UTF8 has been detected
			ch = buffer.Read(); col++; charPos++;
			// replace isolated '\r' by '\n' in order to make
			// eol handling uniform across Windows, Unix and Mac
			if (ch == '\r' && buffer.Peek() != '\n') ch = EOL;
			if (ch == EOL) { line++; col = 0; }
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

		void CheckLiteral() {
			switch (t.val.ToLower()) {
				case "point": t.kind = 2; break;
				case "z": t.kind = 3; break;
				case "pointz": t.kind = 6; break;
				case "linestring": t.kind = 7; break;
				case "linestringz": t.kind = 8; break;
				case "polygon": t.kind = 9; break;
				case "polygonz": t.kind = 10; break;
				default: break;
			}
		}

		Token NextToken() {
			while (ch == ' ' ||
				ch >= 9 && ch <= 10 || ch == 13
			) NextCh();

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
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 1;}
					else if (ch == '.') {AddCh(); goto case 4;}
					else if (ch == 'e') {AddCh(); goto case 5;}
					else {t.kind = 1; break;}
				case 2: // sign
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 1;}
					else if (ch == '.') {AddCh(); goto case 3;}
					else {goto case 0;}
				case 3: // '.' before any digit
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 4;}
					else {goto case 0;}
				case 4: // fraction
					recEnd = pos; recKind = 1;
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 4;}
					else if (ch == 'e') {AddCh(); goto case 5;}
					else {t.kind = 1; break;}
				case 5: // exponent mark
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 7;}
					else if (ch == '+' || ch == '-') {AddCh(); goto case 6;}
					else {goto case 0;}
				case 6: // exponent sign
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 7;}
					else {goto case 0;}
				case 7: // exponent digits
					recEnd = pos; recKind = 1;
					if (ch >= '0' && ch <= '9') {AddCh(); goto case 7;}
					else {t.kind = 1; break;}
				case 8: // word: a keyword, or no symbol
					recEnd = pos; recKind = noSym;
					if (ch >= 'a' && ch <= 'z') {AddCh(); goto case 8;}
					else {t.kind = noSym; t.val = new String(tval, 0, tlen); CheckLiteral(); return t;}
				case 9:
					{t.kind = 4; break;}
				case 10:
					{t.kind = 5; break;}
				case 11:
					{t.kind = 11; break;}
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
