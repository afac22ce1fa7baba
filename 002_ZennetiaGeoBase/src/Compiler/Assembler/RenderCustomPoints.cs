/*
 * Emits one fixed-size point-rendering record per country, carrying a column test, label, symbol,
 * label position and render type.
 */
using System;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderCustomPoints : Statement
	{
		public int Label;
		public int Symbol;
		public RenderType RenderType;
		public LabelSymbol Position = LabelSymbol.Beside;
		private int _column;
		private int _operation;
		private double _value;
		private int[] _countries;

		public RenderCustomPoints(int column, int op, double val, int[] countries)
		{
			_column = column;
			_operation = op;
			_value = val;
			_countries = countries;
		}

		public override int SizeInWords
		{
			// Opcode 62, column, operation, the double value as two words, country, label, symbol,
			// position and render type make 10 words.
			get { return 10*Math.Max(1, _countries.Length); }
		}

		public override void Emit(System.Collections.ArrayList prog)
		{
			// With no countries a single record for country 0 is written, which matches the
			// Math.Max(1, ...) in the size.
			var countries = _countries.Length != 0 ? _countries : new int[1];
			foreach (int country in countries)
			{
				prog.Add(62);
				prog.Add(_column);
				prog.Add(_operation);
				prog.Add(_value);
				prog.Add(country);
				prog.Add(Label);
				prog.Add(Symbol);
				prog.Add((int) Position);
				prog.Add((int) RenderType);
			}
		}
	}
}
