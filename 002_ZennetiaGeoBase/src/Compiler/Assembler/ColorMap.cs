/*
 * Accumulates four-int entries that map a street-map type and parameter either to a colour (tag 0)
 * or to another colour map (tag 1). It keys them as a bracketed list and hands them to MapperStmt
 * for output.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class ColorMap : DrawObject
	{
		//def value
		private ArrayList _entries = new ArrayList();

		public void AddColor(StreetMapType type, int param, int color)
		{
			_entries.Add(new[] { 0, (int) type, param, color });
		}

		public void AddMap(StreetMapType type, int param, int colorMap)
		{
			_entries.Add(new[] { 1, (int) type, param, colorMap });
		}

		public override string ToString()
		{
			var s = "COLORMAP:";

			foreach (int[] e in _entries)
			{
				// For example, AddColor with type 2, param 3 and colour 7 appears as "[0,2,3,7]".
				s += String.Format("[{0},{1},{2},{3}]", e[0], e[1], e[2], e[3]);
			}

			return s;
		}

		public override Statement Emit()
		{
			return new MapperStmt(OpCodes.createColorMap, _entries);
		}
	}
}
