/*
 * Emits one fixed eight-word point-rendering record per country with opcode 10, minimum
 * population, label position, render type, symbol, label and filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderPoints : Statement
	{
		private List<int> _countries = new List<int>();
		public int Filter;
		public int Label;
		public int Symbol;
		public int MinPopulation;

		//param..this is not a nul enum
		public RenderType RenderType;
		public LabelSymbol Position = LabelSymbol.Beside;

		public void AddCountry(int country)
		{
			_countries.Add(country);
		}

		public override int SizeInWords
		{
			get { return 8*Math.Max(1, _countries.Count); }
		}

		public override void Emit(ArrayList prog)
		{
			// An empty list yields one record with country 0, so the size is never zero; three
			// countries give 24 words.
			var countries = _countries.Count > 0 ? _countries : new List<int> {0};
			foreach (int country in countries)
			{
				prog.Add(10);
				prog.Add(country);
				prog.Add(MinPopulation);
				prog.Add((int) Position);
				prog.Add((int) RenderType);
				prog.Add(Symbol);
				prog.Add(Label);
				prog.Add(Filter);
			}
		}
	}
}
