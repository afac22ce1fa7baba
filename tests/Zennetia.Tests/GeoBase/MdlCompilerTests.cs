using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Compiler.Assembler;

namespace Zennetia.Tests.GeoBase
{
	public class MdlCompilerTests
	{
		static MapStyle Create(string mdl, out ArrayList errors)
		{
			ArrayList warnings;
			return MapStyle.Create(new MemoryStream(Encoding.UTF8.GetBytes(mdl)), out errors, out warnings, false);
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
			ArrayList errors;
			var style = Create(mdl, out errors);

			Assert.Null(errors);
			Assert.Equal("roads", style.Name);
			Assert.Equal(new[] {"ROADS"}, style.ParameterNames);
			Assert.Equal("2.5", style.GetTemplateVariable("WIDTH"));
			int initP = (int)OpCodes.initP, color = (int)OpCodes.createColor, pen = (int)OpCodes.createPen, lineNo = (int)OpCodes.lineNo;
			int[] expected =
			{
				// params, variables, objects, program bytes, string bytes, highest line
				10, 2, 3, 35 * 4, 4, 11,
				initP, 9, F(1),                             // %ROADS starts at 1
				color, unchecked((int)0xFFFF0000),          // object 1
				pen, 0, F(2.5f), 1,                         // object 2: dash, width, colour
				(int)OpCodes.initDone,
				lineNo, 5, (int)OpCodes.set, 1, 2,          // road = object 2
				lineNo, 9, (int)OpCodes.qryLine, 1, 3,      // the #if block is left out
				lineNo, 10, (int)OpCodes.jumpe_f, 11, F(9), F(0), // %ROADS == 0: skip the render
				lineNo, 11, (int)OpCodes.rndLine, 0, 0, 0, 1, -1, // pen from variable 1
				(int)OpCodes.end,
				0 // string table: the empty string, padded
			};
			var code = style.ByteCode;
			Assert.Equal(expected, Enumerable.Range(0, code.Length / 4).Select(i => BitConverter.ToInt32(code, i * 4)));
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
			ArrayList errors;

			Assert.Null(Create(mdl, out errors));
			Assert.Equal("-- line 7 col 1: \")\" expected", errors[0]);
		}

		[Fact]
		public void ObjectOfTheWrongKind_IsReportedWhereItStands()
		{
			ArrayList errors;

			Assert.Null(Create("BEGIN MAP\n  RENDER LINES(LABEL COLOR(1, 2, 3))\nEND MAP\n", out errors));
			Assert.Equal(new object[] {"-- line 2 col 22: Expected a LABEL, found a COLOR"}, errors.ToArray());
			Assert.Null(Create("BEGIN MAP\n  RENDER LINES(PEN ${ROAD})\nEND MAP\n", out errors));
			Assert.Equal(new object[] {"-- line 2: Template variable 'ROAD' is not defined"}, errors.ToArray());
		}

		[Fact]
		public void DistinctObjects_AreNotMergedByTheirKey()
		{
			// Objects are shared by their text; two pattern files must stay two brushes.
			ArrayList errors;
			var style = Create("BEGIN MAP\n  SET a = BRUSH(FILE \"a.png\")\n  SET b = BRUSH(FILE \"b.png\")\n" +
			                   "  SET c = BRUSH(FILE \"a.png\")\nEND MAP\n", out errors);

			Assert.Null(errors);
			Assert.Equal(3, BitConverter.ToInt32(style.ByteCode, 8)); // object ids 1 and 2, after 0
		}

		[Fact]
		public void EncryptedStyle_IsReportedUnreadable()
		{
			ArrayList errors;
			var e = Assert.Throws<NotSupportedException>(() =>
				MapStyle.CreateFromEncrypted(new MemoryStream(new byte[] {0x45, 0x43, 0x4D, 0x01}), out errors, false));
			Assert.Contains(".ecm", e.Message);
		}
	}
}
