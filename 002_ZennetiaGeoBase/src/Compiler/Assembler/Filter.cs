using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//a simple filter statement
	internal class Filter : Statement
	{
		public Filter(OpCodes op, ArrayList options)
		{
			code = op;
			_filters = options;
		}

		private ArrayList _filters;

		//write this filter code to the file
		//format is: OP, liststart, list...of ints, listend
		public override void Emit(ArrayList prog)
		{
			prog.Add((int) code);
			prog.Add(_filters.Count);
			foreach (int i in _filters)
			{
				prog.Add(i);
			}
		}

		public override int SizeInWords
		{
			// The opcode and the count, then one word per filter value.
			get { return 2 + _filters.Count; ; }
		}
	}
}
