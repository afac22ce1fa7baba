/*
 * Emits one street-rendering record per entry in CFilter. Each record carries the filter, shield,
 * arrow, label, a pen list and the key/value render options.
 */
using System.Collections.Generic;
using System.Collections;

namespace Zennetia.GeoBase.Compiler.Assembler
{
	internal class RenderStreet : Statement
	{
		public Dictionary<RenderOptions, int> Renderoptions = new Dictionary<RenderOptions, int>();
		public int Filter;
		public int Shield;
		public int Arrow;
		public int Label;
		public ArrayList CFilter;
		private readonly List<int> Pens = new List<int>();

		public void AddPen(int pen)
		{
			Pens.Add(pen);
		}

		public override int SizeInWords
		{
			get
			{
				// Eight fixed words, one per pen and two per option; one pen and two options give
				// 13 words per country.
				int colSize = 8 + Pens.Count + Renderoptions.Count * 2;
				// Reading the size replaces a null CFilter with a single 0, and Emit iterates
				// CFilter without that check, so SizeInWords must be read before Emit.
				if (CFilter == null)
				{
					CFilter = new ArrayList();
					CFilter.Add(0);
				}
				return CFilter.Count * colSize;
			}
		}

		public override void Emit(ArrayList prog)
		{
			foreach (int country in CFilter)
			{
				prog.Add(11);
				prog.Add(country);
				prog.Add(Filter);
				prog.Add(Shield);
				prog.Add(Arrow);
				prog.Add(Label);
				prog.Add(Pens.Count);
				foreach (int pen in Pens)
				{
					prog.Add(pen);
				}

				prog.Add(Renderoptions.Count);
				foreach (var roitem in Renderoptions)
				{
					prog.Add((int) roitem.Key);
					prog.Add(roitem.Value);
				}
			}
		}
	}
}
