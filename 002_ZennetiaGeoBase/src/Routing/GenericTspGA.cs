/*
 * Finds a low-cost order of the stop indices 0 to size-1 with a genetic algorithm over 20
 * candidate orders scored by a caller-supplied cost function. Each generation keeps the six
 * cheapest orders unchanged. Each of the other fourteen is rebuilt from a random parent among the
 * ten best, changed by one of six random mutations, and rescored. Compare then sorts the
 * population by ascending cost. Two population arrays swap roles every generation, so their
 * candidate objects are reused. The search stops after 100000 generations in a row without a new
 * lowest cost and returns the best order's array.
 */
using System;
using System.Collections;

namespace Zennetia.GeoBase.Routing
{
	public class GenericTspGA : IComparer
	{
		/// <summary>
		/// One candidate order with its cost d; mutations pick indices in the half-open range first
		/// to last.
		/// </summary>
		class GASol
		{
			/// <summary>
			/// One generator is shared by every candidate and by Solve's parent and mutation
			/// choices.
			/// </summary>
			public static Random Rand = new Random();
			public int[] stops;
			public int first;
			public int last;

			public double d;

			bool Contains(int[] arr, int val)
			{
				for (int i = 0; i < arr.Length; i++)
				{
					if (arr[i] == val)
					{
						return true;
					}
				}
				return false;
			}

			public GASol(int size)
			{
				stops = new int[size];
				first = 0;
				last = size;

				DoEvoCreateRandom();
			}

			/// <summary>
			/// Copies only the order; the caller copies or recomputes d.
			/// </summary>
			public void CopyFrom(GASol other)
			{
				other.stops.CopyTo(stops, 0);
			}

			/// <summary>
			/// Swaps two distinct positions; with fewer than two indices in range the loop cannot
			/// end, so size must be at least 2.
			/// </summary>
			public void DoEvoCitySwap()
			{
				int swapIndex1;
				int swapIndex2;
				do
				{
					swapIndex1 = Rand.Next(first, last);
					swapIndex2 = Rand.Next(first, last);
				} while (swapIndex1 == swapIndex2);
				int t = stops[swapIndex1];
				int t2 = stops[swapIndex2];
				stops[swapIndex2] = t;
				stops[swapIndex1] = t2;
			}

			public void DoEvoCitySwapBetter(int[] temp_arr)
			{
				for (int i = 0; i < 10; i++)
				{
					double oldCost = d;

					Array.Copy(stops, 0, temp_arr, 0, stops.Length);

					DoEvoCitySwap();

					if (d > oldCost)
					{
						Array.Copy(temp_arr, 0, stops, 0, stops.Length);
						d = oldCost;
					}
				}
			}

			/// <summary>
			/// start falls in first to last-2 and count in 1 to last-start, so the reversed range
			/// never passes last; with size 5 and start 3, count is 1 or 2.
			/// </summary>
			public void DoEvoReverseOrder()
			{
				int start = Rand.Next(first, last - 1);     // Don't include ends
				int count = Rand.Next(1, last - start + 1); // Don't reverse just one

				Array.Reverse(stops, start, count);
			}

			/// <summary>
			/// Produces a random order of the indices first to last-1.
			/// </summary>
			public void DoEvoCreateRandom()
			{
				stops[0] = 0;		// Set the first
				stops[stops.Length - 1] = stops.Length - 1;		// Set the last

				for (int i = first; i < last; i++)
				{
					// Filling with int.MaxValue clears old entries, so Contains below only sees
					// indices already chosen in this pass.
					stops[i] = int.MaxValue;
				}

				// Draws random indices and rejects any already placed, which gives a random order
				// of first to last-1.
				for (int i = first; i < last; )
				{
					int rand = Rand.Next(first, last);

					if (Contains(stops, rand))
					{
						continue;
					}
					stops[i] = rand;
					i++;
				}
			}

			/// <summary>
			/// Moves the block of count entries at start so that it begins at position displacment.
			/// temp_arr must be at least as long as stops. Example: [0,1,2,3,4] with start 1, count
			/// 2 and displacment 2 gives temp [0,3,4,1,2], then [0,3,1,2,4].
			/// </summary>
			public static void ArrayDisplace(int[] stops, int[] temp_arr, int start, int count, int displacment)
			{
				int targetStart = start;
				int targetEnd = targetStart + count;
				int target = 0;
				int i = 0;

				// Everything before the section
				for (; i < targetStart; i++)
				{
					temp_arr[target++] = stops[i];
				}

				// Everything after the section
				for (i = targetEnd; i < stops.Length; i++)
				{
					temp_arr[target++] = stops[i];
				}

				// The section itself
				for (i = targetStart; i < targetEnd; i++)
				{
					temp_arr[target++] = stops[i];
				}

				// Rebuild with the section at its new location
				for (i = 0; i < displacment; i++)
				{
					stops[i] = temp_arr[i];
				}

				// The moved section sits at the tail of temp_arr, starting at stops.Length -
				// count.
				int source = stops.Length - count;
				for (; i < displacment + count; i++)
				{
					stops[i] = temp_arr[source++];
				}

				// The rest resumes where the prefix copy stopped in temp_arr's non-section part.
				source = displacment;
				for (; i < stops.Length; i++)
				{
					stops[i] = temp_arr[source++];
				}
			}

			/// <summary>
			/// newpos is kept below last - count, so the moved block still fits inside the array.
			/// </summary>
			public void DoEvoDisplaceSection(int[] temp_arr)
			{
				int start = Rand.Next(first, last - 1);     // Don't include ends
				int count = Rand.Next(1, last - start + 1); // Don't pick just one
				int newpos = Rand.Next(first, last - count);

				ArrayDisplace(stops, temp_arr, start, count, newpos);
			}

			public void DoEvoDisplaceSingle(int[] temp_arr)
			{
				int start = Rand.Next(first, last - 1);	// Don't include ends
				int count = 1;
				int newpos = Rand.Next(first, last - count);

				ArrayDisplace(stops, temp_arr, start, count, newpos);
			}
		}
		/// <summary>
		/// Orders candidates by ascending d, so index 0 holds the cheapest after a sort.
		/// </summary>
		public int Compare(object x, object y)
		{
			GASol s1 = (GASol)x;
			GASol s2 = (GASol)y;
			if (s1.d == s2.d)
			{
				return 0;
			}
			else if (s1.d < s2.d)
			{
				return -1;
			}
			return 1;
		}
		/// <summary>
		/// Both arrays hold the same GASol objects across generations; each generation writes into
		/// the previous generation's array.
		/// </summary>
		GASol[] m_PopulationCur;
		GASol[] m_PopulationLast;
		const int POPULATION = 20;
		public GenericTspGA()
		{
			m_PopulationCur = new GASol[POPULATION];
			m_PopulationLast = new GASol[POPULATION];
		}


		/// <summary>
		/// func scores an order; lower is better.
		/// </summary>
		public int[] Solve(int size, GaGetCost func)
		{
			for (int i = 0; i < POPULATION; i++)
			{
				m_PopulationCur[i] = new GASol(size);
				m_PopulationCur[i].d = func(m_PopulationCur[i].stops);
				m_PopulationLast[i] = new GASol(size);
				m_PopulationLast[i].d = func(m_PopulationCur[i].stops);
			}
			// Scratch space for copies and displacements; twice size leaves room over
			// stops.Length.
			int[] temp_arr = new int[size * 2];
			Array.Sort(m_PopulationCur, this);

			double lastLowCost = m_PopulationCur[0].d;
			int countStable = 0;
			while (true)
			{
				// Swap populations
				GASol[] t = m_PopulationCur;
				m_PopulationCur = m_PopulationLast;
				m_PopulationLast = t;

				//Run the algorithm on all entires minus the top 6
				for (int i = 0; i < 6; i++)
				{
					// The six cheapest orders and their costs carry over unchanged.
					m_PopulationCur[i].CopyFrom(m_PopulationLast[i]);
					m_PopulationCur[i].d = m_PopulationLast[i].d;
				}
				for (int i = 6; i < POPULATION; i++)
				{
					// The parent is drawn from the ten cheapest orders of the previous generation.
					m_PopulationCur[i].CopyFrom(m_PopulationLast[GASol.Rand.Next(10)]);
					switch (GASol.Rand.Next(6))
					{
						case 0: m_PopulationCur[i].DoEvoCitySwap(); break;
						case 1: m_PopulationCur[i].DoEvoCitySwapBetter(temp_arr); break;
						case 2: m_PopulationCur[i].DoEvoReverseOrder(); break;
						case 3: m_PopulationCur[i].DoEvoCreateRandom(); break;
						case 4: m_PopulationCur[i].DoEvoDisplaceSection(temp_arr); break;
						case 5: m_PopulationCur[i].DoEvoDisplaceSingle(temp_arr); break;
					}

					m_PopulationCur[i].d = func(m_PopulationCur[i].stops);
				}
				Array.Sort(m_PopulationCur, this);

				// Only a strictly lower cost resets the counter; equal costs count as stable.
				if (m_PopulationCur[0].d < lastLowCost)
				{
					countStable = 0;
					lastLowCost = m_PopulationCur[0].d;
				}
				else if (++countStable == 100000)
				{
					break;
				}
			}
			// Returns the candidate's own array, not a copy.
			return m_PopulationCur[0].stops;
		}
	}
}
