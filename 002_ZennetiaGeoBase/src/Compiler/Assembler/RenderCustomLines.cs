/*
 * Emits one line-rendering record per country. Each record tests a column against a value with an
 * operation, then lists pens and a label.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderCustomLines : Statement
	{
		public int Label;
		private ArrayList _pens = new ArrayList();
		private int _column;
		private int _operation;
		private double _value;
		private int[] _countries;

		public RenderCustomLines(int column, int op, double val, int[] countries)
		{
			_column = column;
			_operation = op;
			_value = val;
			_countries = countries;
		}

		public void AddPen(int pen)
		{
			_pens.Add(pen);
		}

		public override int SizeInWords
		{
			// The double value counts as two words, so 60, column, operation, value, country, pen
			// count and label make 8; two countries with three pens give 22.
			get { return (8 + _pens.Count)*Math.Max(1, _countries.Length); }
		}

		public override void Emit(ArrayList prog)
		{
			// An empty country array still emits one record with country 0; the array itself is
			// read without a null check.
			var countries = _countries.Length != 0 ? _countries : new int[1];
			foreach (int country in countries)
			{
				prog.Add(60);
				prog.Add(_column);
				prog.Add(_operation);
				prog.Add(_value);
				prog.Add(country);
				prog.Add(_pens.Count);
				foreach (int pen in _pens)
				{
					prog.Add(pen);
				}
				prog.Add(Label);
			}
		}
	}
}
