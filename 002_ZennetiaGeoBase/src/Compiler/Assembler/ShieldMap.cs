/*
 * Collects three-int entries of street-map type, string id and symbol. It keys them as a bracketed
 * list and emits them through MapperStmt as createShieldMap.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class ShieldMap : DrawObject
	{
		public ArrayList Entries = new ArrayList();

		public void Add(StreetMapType type, int str, int symbol)
		{
			Entries.Add(new[] { (int) type, str, symbol });
		}

		public override string ToString()
		{
			var s = "SHIELD:MAP:";

			foreach (int[] entry in Entries)
			{
				s += String.Format("[{0},{1},{2}]", entry[0], entry[1], entry[2]);
			}

			return s;
		}

		public override Statement Emit()
		{
			return new MapperStmt(OpCodes.createShieldMap, Entries);
		}
	}
}
