/*
 * Maps strings to ids case-insensitively, giving each new string StartValue plus its insertion
 * position. With start 1, "a" gets 1, "B" gets 2, and "A" returns 1 again.
 */
using System;
using System.Collections;
using System.Globalization;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//a simple string symbol table
	[Serializable]
	internal class SymbolTable
	{
		public ArrayList Strings = new ArrayList();
		public Hashtable StringLookup = new Hashtable();
		public int StartValue;

		public SymbolTable(int start)
		{
			StartValue = start;
		}

		public int Count
		{
			// This is also the id the next new string will receive.
			get { return StartValue + Strings.Count; }
		}

		public int Id(string val)
		{
			return Id(val, true);
		}

		public int Id(string val, bool define_if_not)
		{
			val = val.ToUpper(CultureInfo.InvariantCulture);
			object valueObj = StringLookup[val];
			if (valueObj != null)
			{
				return (int) valueObj;
			}
			// Lookup-only calls get -1 for unknown strings and add nothing to the table.
			if (!define_if_not)
			{
				return -1;
			}
			int x = Strings.Count + StartValue;
			Strings.Add(val);
			StringLookup[val] = x;
			return x;
		}
	}
}
