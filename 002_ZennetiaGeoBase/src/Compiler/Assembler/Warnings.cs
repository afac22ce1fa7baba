using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//list of warnings from compiling, to show the compiler user
	internal class Warnings
	{
		public int Count;
		public string MessageFormat = "-- line {0} col {1}: {2}";
		public ArrayList AllWarnings = new ArrayList();

		//the line passed is the rendsyn line passed into the lexer
		//change tshis to the cam line, since that's where the problem was
		public void Warning(int line, int col, string s)
		{
			// The stored line is the mapped source line, not the lexer's line.
			line = LineNumberMapping.GetSourceLineNumber(line);
			AllWarnings.Add(string.Format(MessageFormat, line, col, s));
			Count++;
		}
	}
}
