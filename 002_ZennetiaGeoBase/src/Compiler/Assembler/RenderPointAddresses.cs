/*
 * Emits one address-point record per country with opcode 73, label position, symbol, label, filter
 * and a pen list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderPointAddresses : Statement
	{
		private List<int> _countries = new List<int>();
		private List<int> _pens = new List<int>();
		public int Filter;
		public int Label;
		public int Symbol;

		public LabelSymbol Position = LabelSymbol.Beside;

		public void AddPen(int pen)
		{
			_pens.Add(pen);
		}

		public void AddCountry(int country)
		{
			_countries.Add(country);
		}

		public override int SizeInWords
		{
			// Seven fixed words plus one per pen, repeated per country or once when none were
			// added; one pen and no countries give 8.
			get { return (7 + _pens.Count)*Math.Max(1, _countries.Count); }
		}

		public override void Emit(ArrayList prog)
		{
			// The field order here differs from RenderPoints: country comes right after the
			// opcode, and filter comes before the pen count.
			var countries = _countries.Count > 0 ? _countries : new List<int> {0};
			foreach (int country in countries)
			{
				prog.Add(73);
				prog.Add(country);
				prog.Add((int) Position);
				prog.Add(Symbol);
				prog.Add(Label);
				prog.Add(Filter);
				prog.Add(_pens.Count);
				foreach (int pen in _pens)
				{
					prog.Add(pen);
				}
			}
		}
	}
}
