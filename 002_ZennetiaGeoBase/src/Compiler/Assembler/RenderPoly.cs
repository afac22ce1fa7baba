/*
 * Emits one polygon record per country: opcode 9, filter, country, brush count, the brushes, then
 * pen and label.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderPoly : Statement
	{
		private List<int> Brushes = new List<int>();
		private List<int> _countries = new List<int>();
		public int Filter;
		public int Pen;
		public int Label;

		public void AddBrush(int brsh)
		{
			Brushes.Add(brsh);
		}

		public void AddCountry(int country)
		{
			_countries.Add(country);
		}

		public override int SizeInWords
		{
			// Six fixed words plus one per brush, times the country count or once when it is
			// empty; two brushes and one country give 8.
			get { return (6 + Brushes.Count)*Math.Max(1, _countries.Count); }
		}

		public override void Emit(ArrayList prog)
		{
			var countries = _countries.Count > 0 ? _countries : new List<int> {0};
			foreach (int country in countries)
			{
				prog.Add(9);
				prog.Add(Filter);
				prog.Add(country);
				prog.Add(Brushes.Count);
				foreach (int brsh in Brushes)
				{
					prog.Add(brsh);
				}
				prog.Add(Pen);
				prog.Add(Label);
			}
		}
	}
}
