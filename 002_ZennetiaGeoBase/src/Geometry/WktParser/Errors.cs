using System;

namespace Zennetia.GeoBase.Geometry.WktParser
{
	/// <summary>
	/// The parser's error reporter. The geometry constructors read Parser.Objects straight after
	/// Parse, so the first error is raised as a FormatException carrying the position and what
	/// was expected, rather than being only counted.
	/// </summary>
	public class Errors {
		public int count = 0;                                    // number of errors detected
		public string errMsgFormat = "-- line {0} col {1}: {2}"; // 0=line, 1=column, 2=text

		public virtual void SynErr (int line, int col, int n) {
			string s;
			switch (n) {
				case 0: s = "EOF expected"; break;
				case 1: s = "float expected"; break;
				case 2: s = "\"POINT\" expected"; break;
				case 3: s = "\"Z\" expected"; break;
				case 4: s = "\"(\" expected"; break;
				case 5: s = "\")\" expected"; break;
				case 6: s = "\"POINTZ\" expected"; break;
				case 7: s = "\"LINESTRING\" expected"; break;
				case 8: s = "\"LINESTRINGZ\" expected"; break;
				case 9: s = "\"POLYGON\" expected"; break;
				case 10: s = "\"POLYGONZ\" expected"; break;
				case 11: s = "\",\" expected"; break;
				case 12: s = "??? expected"; break;
				case 13: s = "invalid WktObject"; break;
				case 14: s = "invalid Point"; break;

				default: s = "error " + n; break;
			}
			count++;
			throw new FormatException(String.Format(errMsgFormat, line, col, s));
		}

		public virtual void SemErr (int line, int col, string s) {
			count++;
			throw new FormatException(String.Format(errMsgFormat, line, col, s));
		}
	}

	public class FatalError: Exception {
		public FatalError(string m): base(m) {}
	}
}
