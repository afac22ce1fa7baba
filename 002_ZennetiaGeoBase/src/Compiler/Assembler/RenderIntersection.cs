/*
 * Emits one four-word rndInter instruction per country in the filter. Each instruction carries the
 * country, the filter and the signal symbol.
 */
namespace Zennetia.GeoBase.Compiler.Assembler
{
    using System.Collections;

    internal class RenderIntersection : Statement
    {
        public int Filter;
        public ArrayList CountryFilter;
        public int TrafficSignalSymbol;

        public override int SizeInWords
        {
            get
            {
                int size = 4;

                // A missing filter becomes a single country 0, so none gives 4 words and three
                // countries give 12. Emit relies on this having run first, as the address
                // assignment in Pass2 does.
                if (CountryFilter == null)
                {
                    CountryFilter = new ArrayList();
                    CountryFilter.Add(0);
                }

                return CountryFilter.Count * size;
            }
        }

        public override void Emit(ArrayList prog)
        {
            foreach (int country in CountryFilter)
            {
                prog.Add((int)OpCodes.rndInter);
                prog.Add(country);
                prog.Add(Filter);
                prog.Add(TrafficSignalSymbol);
            }
        }
    }
}
