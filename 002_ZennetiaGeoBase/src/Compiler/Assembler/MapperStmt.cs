/*
 * Writes a list of int arrays as the opcode, the number of entries, and then every entry's ints in
 * order. The count is of entries, not words, so readers must know each entry's width.
 */
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class MapperStmt : Statement
	{
		private ArrayList entries;

		public MapperStmt(OpCodes code, ArrayList mapper)
		{
			this.code = code;
			this.entries = mapper;
		}

		public override void Emit(ArrayList prog)
		{
			prog.Add((int) code);
			prog.Add(entries.Count);

			foreach (int[] e in entries)
			{
				foreach (int w in e)
				{
					prog.Add(w);
				}
			}
		}

		public override int SizeInWords
		{
			get
			{
				// Two header words plus one per int; three four-int entries give 14.
				int n = 2;
				foreach (int[] e in entries)
				{
					foreach (int w in e)
					{
						n++;
					}
				}
				return n;
			}
		}
	}
}
