using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zennetia.GeoBase.Compiler.Assembler;
using Zennetia.GeoBase.Compiler.Preprocessor;

namespace Zennetia.Tests.GeoBase
{
	public class MdlCompilerTests
	{
		/// <summary>
		/// The steps MapStyle.Create takes with plain MDL text (MapStyle itself waits for the map
		/// API): preprocess, parse with line markers, write the program.
		/// </summary>
		static Parser Compile(string mdl, out int[] words)
		{
			var text = new StringBuilder();
			Preprocessor.Process(new MemoryStream(Encoding.UTF8.GetBytes(mdl)), new Dictionary<string, object>(), text);
			var parser = new Parser(new Scanner(new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()))));
			parser.Debug = true;
			parser.Parse();
			words = null;
			if (parser.errors.count == 0)
			{
				var output = new MemoryStream();
				parser.Write(output);
				var bytes = output.ToArray();
				words = Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToInt32(bytes, i * 4)).ToArray();
			}
			return parser;
		}

		static int F(float f)
		{
			return BitConverter.SingleToInt32Bits(f);
		}

		[Fact]
		public void SmallStyle_CompilesToTheVmProgram()
		{
			const string mdl =
				"PROPERTY name = \"roads\"\n" +
				"PARAM %ROADS = 1 EXPOSED\n" +
				"#define WIDTH 2.5\n" +
				"BEGIN MAP\n" +
				"  SET road = PEN(COLOR(255, 0, 0), ${WIDTH})\n" +
				"#if RAIL\n" +
				"  QUERY LINES(7)\n" +
				"#endif\n" +
				"  QUERY LINES(3)\n" +
				"  IF %ROADS\n" +
				"    RENDER LINES(PEN road) // one pen, no label\n" +
				"  ENDIF\n" +
				"END MAP\n";
			int[] w;
			var parser = Compile(mdl, out w);

			Assert.Empty(parser.errors.ErrorList);
			Assert.Equal("roads", parser.Properties["name"]);
			Assert.Equal(9, parser.ExposedParams["%ROADS"]);
			int initP = (int)OpCodes.initP, color = (int)OpCodes.createColor, pen = (int)OpCodes.createPen;
			int[] expected =
			{
				// params, variables, objects, program bytes, string bytes, highest line
				10, 2, 3, 35 * 4, 4, 11,
				initP, 9, F(1),                             // %ROADS starts at 1
				color, unchecked((int)0xFFFF0000),          // object 1
				pen, 0, F(2.5f), 1,                         // object 2: dash, width, colour
				(int)OpCodes.initDone,
				(int)OpCodes.lineNo, 5, (int)OpCodes.set, 1, 2,          // road = object 2
				(int)OpCodes.lineNo, 9, (int)OpCodes.qryLine, 1, 3,      // the #if block is left out
				(int)OpCodes.lineNo, 10, (int)OpCodes.jumpe_f, 11, F(9), F(0), // %ROADS == 0: skip
				(int)OpCodes.lineNo, 11, (int)OpCodes.rndLine, 0, 0, 0, 1, -1,  // pen from variable 1
				(int)OpCodes.end,
				0 // string table: the empty string, padded
			};
			Assert.Equal(expected, w);
		}

		[Fact]
		public void SyntaxError_IsReportedAtItsSourceLine()
		{
			const string mdl =
				"#define SHOW 1\n" +
				"BEGIN MAP\n" +
				"#if SHOW\n" +
				"  QUERY LINES(3)\n" +
				"  RENDER LINES(PEN PEN(COLOR(0, 0, 255), 1)\n" +
				"#endif\n" +
				"END MAP\n";
			int[] w;
			var parser = Compile(mdl, out w);

			Assert.Null(w);
			Assert.Equal("-- line 7 col 1: \")\" expected", parser.errors.ErrorList[0]);
		}

		[Fact]
		public void ObjectOfTheWrongKind_IsReportedWhereItStands()
		{
			int[] w;
			var parser = Compile("BEGIN MAP\n  RENDER LINES(LABEL COLOR(1, 2, 3))\nEND MAP\n", out w);

			Assert.Null(w);
			Assert.Equal(new object[] {"-- line 2 col 22: Expected a LABEL, found a COLOR"}, parser.errors.ErrorList.ToArray());
		}
	}
}
