/*
 * Collects layers of a square symbol as size and brush pairs and builds a dedup key and a
 * createSymbolSquare instruction, keeping the order in which layers were added.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	//represents a shieldSquare in the vm
	internal class Square : DrawObject
	{
		//parameter the brush
		private List<Pair<float, int>> _layers = new List<Pair<float, int>>();

		public void AddLayer(float size, int brush)
		{
			_layers.Add(new Pair<float, int>(size, brush));
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("SYMBOL:SQUARE:");

			// Invariant culture keeps the float sizes in the key independent of locale, so 0.5 is
			// never written as 0,5.
			_layers.ForEach(pair => sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},", pair.first, pair.second));

			return sb.ToString();
		}

		public override Statement Emit()
		{
			var arguments = new List<int>();
			arguments.Add(_layers.Count);

			_layers.ForEach(
				pair =>
					{
						arguments.Add(ToInteger(pair.first));
						arguments.Add(pair.second);
					});

			// reverse the arguments around because SHIFT works backwards
			arguments.Reverse();

			// Because Instruction.Emit writes from last to first, the output is opcode, layer
			// count, then each size and brush in the order added; one layer of size 2.0 with brush
			// 4 gives opcode, 1, the bits of 2.0, then 4.
			return new Instruction(OpCodes.createSymbolSquare, arguments.ToArray());
		}
	}
}
