/*
 * Emits one line-rendering record per country: opcode 8, filter, label, country, pen count and the
 * pens.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderLines : Statement
	{
		private List<int> _countries = new List<int>();
		private List<int> _pens = new List<int>();
		public int Filter;
		public int Label;

		public void AddCountry(int country)
		{
			_countries.Add(country);
		}

		public void AddPen(int pen)
		{
			_pens.Add(pen);
		}

		public override int SizeInWords
		{
			get { return (5 + _pens.Count)*Math.Max(1, _countries.Count); }
		}

		public override void Emit(ArrayList prog)
		{
			// No countries means one record with country 0; two countries and three pens give
			// (5+3)*2 = 16 words.
			var countries = _countries.Count > 0 ? _countries : new List<int> {0};
			foreach (int country in countries)
			{
				prog.Add(8);
				prog.Add(Filter);
				prog.Add(Label);
				prog.Add(country);
				prog.Add(_pens.Count);
				foreach (int pen in _pens)
				{
					prog.Add(pen);
				}
			}
		}
	}
}
