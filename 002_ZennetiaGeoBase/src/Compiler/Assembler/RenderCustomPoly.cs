/*
 * Emits one polygon-rendering record per country with a column test, a sequence number, the brush
 * list, a pen and a label.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderCustomPoly : Statement
	{
		/// <summary>
		/// Static, so one counter runs across all instances and all emits, and each record takes
		/// the next value.
		/// </summary>
		private static int UniqueId;
		public int Label;
		public int Pen;
		private ArrayList brushes = new ArrayList();
		private int _column;
		private int _operation;
		private double _value;
		private int[] _countries;

		public RenderCustomPoly(int column, int op, double val, int[] countries)
		{
			_column = column;
			_operation = op;
			_value = val;
			_countries = countries;
		}

		public void AddBrush(int brsh)
		{
			brushes.Add(brsh);
		}

		public override int SizeInWords
		{
			// Opcode, column, operation, the double value as two words, country, sequence number,
			// brush count, pen and label make 10.
			get { return (10 + brushes.Count)*Math.Max(1, _countries.Length); }
		}

		public override void Emit(ArrayList prog)
		{
			var countries = _countries.Length != 0 ? _countries : new int[1];
			foreach (int country in countries)
			{
				prog.Add(61);
				prog.Add(_column);
				prog.Add(_operation);
				prog.Add(_value);
				prog.Add(country);
				// Incremented per record, so emitting the same statement twice yields different
				// numbers.
				prog.Add(UniqueId++);
				prog.Add(brushes.Count);
				foreach (int brsh in brushes)
				{
					prog.Add(brsh);
				}

				prog.Add(Pen);
				prog.Add(Label);
			}
		}
	}
}
