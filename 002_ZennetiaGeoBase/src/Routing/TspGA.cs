/*
 * Orders route stops to minimize a cost made of travel time and time-window penalties, optionally
 * keeping the first and last stop in place. BestSolution picks the method: with at most one free
 * stop it returns the initial order, with up to nine free stops it tries every order recursively,
 * and otherwise it runs the genetic search in Solve several times and keeps the cheapest result.
 * Each candidate is a GASol, an array of indices into the parent's RouteStop array. A candidate's
 * cost comes from walking its stops in order through the cost provider. The RouteStop objects are
 * shared by all candidates, so every cost walk rewrites their TimeSpentAtStop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Routing
{
class TspGA : IComparer 
{
	/// <summary>
	/// Sorts GASol objects by ascending Cost, so after Array.Sort index 0 holds the cheapest
	/// candidate.
	/// </summary>
	public int Compare(Object x, Object y)
	{
	 	GASol a = (GASol) x;
		GASol b = (GASol) y;
		
		if (a.Cost == b.Cost)
			return 0;
		
		return a.Cost < b.Cost ? -1 : 1;
	}
    
    /// <summary>
    /// Size of both population arrays. Solve keeps the best 6 unchanged and breeds the other 14
    /// from the best 10, so the value must stay above 10.
    /// </summary>
    const int POPULATION = 20;
    
    /// <summary>
    /// The current and previous generations. Solve swaps the two arrays each generation instead of
    /// allocating new ones.
    /// </summary>
    GASol[] m_PopulationCur;
	GASol[] m_PopulationLast;
	RouteStop[] m_RouteStops;
    IRouteCostProvider m_CostProvider;
	DateTime m_StartTime;
	OptimizeStopOptions m_options;
	
	internal int StopCount { get; set; }
    
	public TspGA(RouteStop[] routeStops, DateTime StartTime, IRouteCostProvider costProvider, RoutingStrategy strategy, OptimizeStopOptions options)
	{
		m_PopulationCur  = new GASol[POPULATION];
		m_PopulationLast = new GASol[POPULATION];
			          
		m_RouteStops = routeStops;
        m_CostProvider = costProvider;
		m_StartTime = StartTime;
		m_options = options;
		
		StopCount = m_RouteStops.Length;
	}
    
	/// <summary>
	/// Returns true if stop index stop may not go at the next position. Indices from Length -
	/// fixedEnd upward are reserved for the fixed tail, and any index already placed in positions
	/// 0..fixedBegining-1 is taken.
	/// </summary>
	private bool IsStopFixed(int stop, GASol current, int fixedBegining, int fixedEnd)
	{
		if (stop >= current.stops.Length - fixedEnd)
			return true;
		
		for (var i = 0; i < fixedBegining; i++)
			if (current.stops[i] == stop)
				return true;
		
		return false;
	}
	
	/// <summary>
	/// Depth-first enumeration: it fills position fixedBegining with each unused index, recurses,
	/// and scores the order once all free positions are filled. Positions past fixedBegining still
	/// hold values from earlier branches, but every one is overwritten before a leaf is scored.
	/// </summary>
	public void SolveBruteForce(GASol current, int fixedBegining, int fixedEnd, BruteForceSharedData shared)
	{
		if (fixedBegining + fixedEnd >= current.stops.Length)
		{
			// Leaf: the order is complete. The best cost so far is passed as the threshold, so a
			// cheap Fast estimate can skip the detailed calculation for orders that cannot win.
			current.StoreCost(shared.BestCost);
			return;					
		}
		
		for (int i = 0; i <= current.stops.Length; i++)
		{
			if (!IsStopFixed(i, current, fixedBegining, fixedEnd))
			{
				current.stops[fixedBegining] = i;
				SolveBruteForce(current, fixedBegining + 1, fixedEnd, shared);

				// After the recursion returns, current.Cost is the cost of the last leaf scored.
				// The check is repeated under m_lock so that two callers sharing one
				// BruteForceSharedData cannot both overwrite a better result.
				if (shared.BestCost <= current.Cost)
					continue;

				lock (shared.m_lock)
				{
					if (shared.BestCost <= current.Cost)
						continue;

					current.stops.CopyTo(shared.Stops, 0);
					shared.solutionFound = true;
					shared.BestCost = current.Cost;	
				}
			}
		}
	}
	
	public List<OptimizedStop> BestSolution(bool fix_first, bool fix_last, int numRuns)
	{
		// With at most one free stop only one order exists. Examples: 3 stops with both ends
		// fixed, or 2 stops with only the first fixed.
		var fixedCount = (fix_first ? 1 : 0) + (fix_last ? 1 : 0);

		// If we only have a few stops, use really simple solve.
		if (fixedCount == 0 && StopCount < 2 ||
			fixedCount == 1 && StopCount < 3 ||
			fixedCount == 2 && StopCount < 4)
		{
			var gaSol = new GASol(this, fix_first, fix_last);
			return gaSol.OptimizedStopsInOrder();
		}
		
		var use_bruteforce = false;
		var fixedCount2 = (fix_first ? 1 : 0) + (fix_last ? 1 : 0);
		// Nine free stops already give 9! = 362880 orders, which is the largest case enumerated
		// exhaustively.
		if (m_RouteStops.Length - fixedCount2 <= 9)
			use_bruteforce = true;
		
		double d = double.MaxValue;
		GASol GA = null;
		if (!use_bruteforce)
		{
			double best = d;
			// numRuns must be at least 1 on this path, otherwise GA stays null when it is used
			// below. Each Solve run creates fresh GASol objects, so a solution kept from an
			// earlier run is not changed by later runs.
			for (int i = 0; i < numRuns; i++)
			{
				var gaSol = Solve(fix_first, fix_last, out d);
                if (d < best || GA == null)
				{
                    best = d;
					GA   = gaSol;   
				}
			}
			
		}
		else
		{
			GA = SolveBruteForce(fix_first, fix_last, ref d);
		}
        
		return GA.OptimizedStopsInOrder();
	}
    
	/// <summary>
	/// The returned GASol takes the shared Stops array itself rather than a copy. Its cost is
	/// recomputed in Correct mode through the MaxValue threshold. If no order ever cost less than
	/// double.MaxValue, NoOptimalSolutionException is thrown.
	/// </summary>
	public GASol SolveBruteForce(bool fix_first, bool fix_last, ref double d)
	{
		var shared = new BruteForceSharedData();
		shared.Stops = new int[StopCount];
		var fixedBegining = fix_first ? 1 : 0;
		var fixedEnd = fix_last ? 1 : 0;

		SolveBruteForce(new GASol(this, fix_first, fix_last), fixedBegining, fixedEnd, shared);
		var ret = new GASol(this, fix_first, fix_last);
		if (shared.solutionFound)
		{
			ret.stops = shared.Stops;
			ret.StoreCost(double.MaxValue);
			return ret;
		}
		
		throw new NoOptimalSolutionException();
	}

	/// <summary>
	/// Genetic search that starts from 20 random orders. It ends after 10000 consecutive
	/// generations in which the cheapest cost did not drop below the best seen, then returns the
	/// cheapest member.
	/// </summary>
	public GASol Solve(bool fix_first, bool fix_last, out double d)
	{
		for (int i = 0; i < POPULATION; i++)
		{
			m_PopulationCur[i]  = new GASol(this, fix_first, fix_last);
			m_PopulationLast[i] = new GASol(this, fix_first, fix_last);
		}

		var temp_arr = new int[StopCount * 2];
		Array.Sort(m_PopulationCur, this);

		double best = double.MaxValue;
		int generationsWithoutImprovement = 0;
		while (true)
		{
			var swap = m_PopulationCur;
			m_PopulationCur = m_PopulationLast;
			m_PopulationLast = swap;

			// the best solutions survive unchanged
			for (int i = 0; i < 6; i++)
				m_PopulationCur[i].CopyFrom(m_PopulationLast[i]);

			// the rest are mutated copies of the ten best solutions
			for (int i = 6; i < POPULATION; i++)
			{
				var sol = m_PopulationCur[i];
				// Each of the 14 remaining slots copies one of the previous ten best, picked at
				// random, and then applies one of six mutations with equal probability.
				sol.CopyFrom(m_PopulationLast[sol.Rand.Next(10)]);
				switch (sol.Rand.Next(6))
				{
					case 0:
						sol.DoEvoCitySwap();
						break;
					case 1:
						sol.DoEvoCitySwapBetter(temp_arr);
						break;
					case 2:
						sol.DoEvoReverseOrder();
						break;
					case 3:
						sol.DoEvoCreateRandom();
						break;
					case 4:
						sol.DoEvoDisplaceSection(temp_arr);
						break;
					case 5:
						sol.DoEvoDisplaceSingle(temp_arr);
						break;
				}
				// Slot 5 still holds a copy of the previous sixth-best. Using its cost as the
				// threshold lets a mutant whose Fast estimate is no better skip the Correct
				// calculation.
				sol.StoreCost(m_PopulationCur[5].Cost);
			}

			Array.Sort(m_PopulationCur, this);
			if (m_PopulationCur[0].Cost < best)
			{
				best = m_PopulationCur[0].Cost;
				generationsWithoutImprovement = 0;
			}
			else
			{
				generationsWithoutImprovement++;
				if (generationsWithoutImprovement == 10000)
					break;
			}
		}

		d = m_PopulationCur[0].Cost;
		return m_PopulationCur[0];
	}

	public class GASol
	{
		TspGA m_parent;

		/// <summary>
		/// first and last bound the free positions as the half-open range [first, last). For
		/// example, 5 stops with both ends fixed give first = 1 and last = 4.
		/// </summary>
		public GASol(TspGA parent, bool fix_first, bool fix_last)
		{
			m_parent = parent;
			stops = new int[m_parent.StopCount];
			first = fix_first ? 1 :0;
			last = fix_last ? stops.Length - 1 : stops.Length;

			DoEvoCreateRandom();

			StoreCost(double.MaxValue);
		}

		/// <summary>
		/// Pairs the stop at each position with the arrival time computed for that position. Both
		/// sequences have one entry per stop, in route order.
		/// </summary>
		public List<OptimizedStop> OptimizedStopsInOrder()
		{
			var ret = new List<OptimizedStop>();
			var arrivalTimes = CalcArrivalTimes();

			for (int i = 0; i < stops.Length; i++)
				ret.Add(new OptimizedStop(GetRouteStop(stops[i]), arrivalTimes[i]));

			return ret;
		}

		public Random Rand = new Random();
		private bool Contains(int[] arr, int val)
		{
			for (int i = 0; i < arr.Length; i++)
				if (val == arr[i])
					return true;

			return false;
		}

		enum CalcMode
		{
			Correct,
			Fast,
		}
		/// <summary>
		/// Copies the order into this object's own array, which has the same length, along with the
		/// parent and the cost. first, last and Rand are left unchanged.
		/// </summary>
		public void CopyFrom(GASol other)
		{
			other.stops.CopyTo(stops, 0);
			m_parent = other.m_parent;
			d = other.d;
		}

		/// <summary>
		/// Uses the Correct cost directly when timed traffic is on or when there is no threshold.
		/// Otherwise it first computes the Fast cost, which ignores traffic and break logic, and
		/// pays for the Correct cost only when the Fast cost is below detailThreshold.
		/// </summary>
		public void StoreCost(double detailThreshold)
		{
			if (m_parent.m_options == OptimizeStopOptions.UseTimedTraffic || detailThreshold == double.MaxValue)
			{
				d = CalcCost(CalcMode.Correct);
				return;
			}

			d = CalcCost(CalcMode.Fast);

			if (d >= detailThreshold)
				return;

			// we want to track the correct cost (with breaks)
			d = CalcCost(CalcMode.Correct);
		}

		public double Cost { get { return d; }}
		double d;

		public int[] stops;
		public int first;
		public int last;
		public override string ToString()
		{
			var builder = new System.Text.StringBuilder();
			builder.Append("[");
			// Prints stop indices, for example "[0,2,1,3]". An empty order prints "[]".
			foreach (int cost in stops)
			{
				builder.Append(cost);
				builder.Append(",");
			}

			if (stops.Length > 0)
				builder.Remove(builder.Length - 1, 1);

			builder.Append("]");
			return builder.ToString();
		}

		// this specifies computations to be performed on legCosts
		private delegate void CostVisitorDelegate(double legCost, DateTime startTime);
		


		/// <summary>
		/// CalcCost walks the stops with a visitor that is called once per stop. This overload sums
		/// the per-stop costs, CalcArrivalTimes collects arrival times, and CalcLegCosts collects
		/// per-stop costs.
		/// </summary>
		private double CalcCost(CalcMode mode)
		{
			double cost = 0;
			CalcCost(((legCost, startTime) =>
			{
				cost += legCost;
			}), mode);
			return cost;
		}

		public DateTime[] CalcArrivalTimes()
		{
			var arrivalTimes = new List<DateTime>();
			CalcCost(((legCost, startTime) =>
			{
				arrivalTimes.Add(startTime);
			}), CalcMode.Correct);
			return arrivalTimes.ToArray();
		}

		public double[] CalcLegCosts()
		{
			var cost = new List<double>();
			CalcCost(((legCost, startTime) =>
			{
				cost.Add(legCost);
			}), CalcMode.Correct);
			return cost.ToArray();
		}

		/// <summary>
		/// Calculates the cost of visiting the stops in the stop attribute in the given order.
		/// As we traverse through the stops, the callback is called for each stop.
		/// </summary>
		/// <param name="costDelegate"></param>
		/// <param name="mode"></param>
		private void CalcCost(CostVisitorDelegate costDelegate, CalcMode mode)
		{
			// curTime is the arrival time at the current stop, and endTime is the time of leaving
			// it. unusedEmptyBreakTime holds break time already spent during driving, which is
			// subtracted from the next located leg. waitingSum is when an empty break ended.
			var curTime = m_parent.m_StartTime;
			var endTime = curTime;
			var trafficMode = m_parent.m_options == OptimizeStopOptions.UseTimedTraffic
									  ? TrafficMode.WithTraffic
									  : TrafficMode.WithoutTraffic;
			if (mode == CalcMode.Fast)
				trafficMode = TrafficMode.WithoutTraffic;

			var unusedEmptyBreakTime = TimeSpan.Zero;
			var waitingSum = endTime;
			DateTime ignoredTime;
			bool prevIsEmptyBreak = false;

			// this loop calculates the cost of each leg sequentially
			for (int i = 0; i < stops.Length; i++)
			{
				var curStop = GetRouteStop(stops[i]);
				// This writes to the shared RouteStop, so CalcStopCost below reads the time spent
				// at the stop for this walk. A Break uses its MinimumTime when that is longer than
				// its AverageTime.
				if (curStop is Break && ((Break)curStop).MinimumTime > curStop.AverageTime)
					curStop.TimeSpentAtStop = ((Break)curStop).MinimumTime;
				else
					curStop.TimeSpentAtStop = curStop.AverageTime;

				double curLegCost = 0;
				if (m_parent.m_options != OptimizeStopOptions.UseTimedTraffic &&
					mode == CalcMode.Correct)
				{
					// correctly handles cost without time or emptyBreak specific logic
					if (i != 0)
					{
						var prevIndex = PreviousStop(i);
						var nextIndex = NextStop(i);

						var timeToNextStop = TimeSpan.Zero;
						var fastLegCost = 0d;
						// A located stop: travel time from the nearest earlier located stop, in
						// seconds, reduced by break time already taken.
						if (curStop.Location != LatLon.Empty)
						{
							if (GetRouteStop(stops[prevIndex]).Location != LatLon.Empty)
							{
								// calculate the time to cur stop
								fastLegCost = m_parent.m_CostProvider.GetCostTime(curTime, FullStopIndex(prevIndex), FullStopIndex(i), CostTime.Time,
									trafficMode);
							}

							var fastTimeToNextStop = ConvertToTimeSpan(fastLegCost);
							
							// Example: a 600 s leg after 900 s of unused break time gives a travel
							// time of 0, and the extra 300 s is charged as 30000 cost.
							timeToNextStop = LegTimeAdjustedForEmptyBreaks(fastTimeToNextStop, unusedEmptyBreakTime, ref curLegCost);
							unusedEmptyBreakTime = TimeSpan.Zero;
							
							if (prevIsEmptyBreak)
							{
								// we can wait after an empty break if we arrive early
								curLegCost += CalcStopCost(waitingSum + timeToNextStop, stops[i], out ignoredTime);
								prevIsEmptyBreak = false;
							}
						}
						else if (OptimizeResult.IsTimeValid(curStop.WindowStart) && i != stops.Length - 1) // empty break
						{
							double legCost = LegCostOrTime(prevIndex, nextIndex, curTime, CostTime.Time, trafficMode);
							var legArrivalTime = curTime + ConvertToTimeSpan(legCost) - unusedEmptyBreakTime;
							// When the start is fixed, or the whole window lies inside the drive,
							// the break is taken while driving until its window start or the
							// arrival, whichever comes first. Otherwise the break moves to the end
							// of the drive only if that gives a lower window cost.
							if (((Break) curStop).StartTimeIsFixed ||
							         (OptimizeResult.IsTimeValid(curStop.WindowEnd) &&
							          curStop.WindowStart > curTime && curStop.WindowEnd < legArrivalTime))
							{
								// must use empty break time
								timeToNextStop = TimeToEmptyBreak(curStop.WindowStart, curTime, legArrivalTime, ref curLegCost);
								unusedEmptyBreakTime += timeToNextStop;
							}
							else
							{
								// assume we could leave immediately
								double arrivingCost = CalcStopCost(curTime, stops[i], out ignoredTime);
								// assume we arrive at the next stop
								double leavingCost = CalcStopCost(legArrivalTime, stops[i], out ignoredTime);
								if (leavingCost < arrivingCost)
								{
									timeToNextStop = ConvertToTimeSpan(legCost);
									unusedEmptyBreakTime += timeToNextStop;
								}
							}

							if (prevIsEmptyBreak)
							{
								// we can wait after an empty break if we arrive early
								curLegCost += CalcStopCost(waitingSum + timeToNextStop, stops[i], out ignoredTime);
							}
							// Marks when this break ends, so the next located stop can charge for
							// waiting after it.
							waitingSum = curTime + timeToNextStop + curStop.AverageTime;
							prevIsEmptyBreak = true;
						}
						else if (((Break) curStop).StartTimeIsFixed && !OptimizeResult.IsTimeValid(curStop.WindowStart))
						{
							throw new Exception("Start time is fixed but WindowStart not set");
						}

						// add up the legCost using whatever algorithm we settled on
						curTime += timeToNextStop;
						curLegCost += ConvertTimeToCentiSecondCost(timeToNextStop);


						if (i != stops.Length - 1 && curStop is Break)
						{
							var breakStop = (Break) curStop;
							// Detour cost of a located break: prev→break plus break→next minus
							// prev→next. Example: 300 + 400 - 500 gives 200 s charged, and a 1800
							// s break shrinks to 1600 s, but never below MinimumTime.
							if (breakStop.Location != LatLon.Empty && breakStop.TimeIncludesExtraTravel == true)
							{
								var timeToNextBefore = LegCostOrTime(i, nextIndex, curTime + breakStop.AverageTime, CostTime.Time, trafficMode);
								var directTime = LegCostOrTime(prevIndex, nextIndex, endTime, CostTime.Time, trafficMode);
								var reductionTime = ConvertToTimeSpan(fastLegCost + timeToNextBefore - directTime);
								if (reductionTime > TimeSpan.Zero)
								{
									curLegCost += ConvertTimeToCentiSecondCost(reductionTime);
									breakStop.TimeSpentAtStop -= reductionTime;
									if (breakStop.TimeSpentAtStop < breakStop.MinimumTime)
										breakStop.TimeSpentAtStop = breakStop.MinimumTime;
								}
							}
						}
					}

					// add the end time after arriving at the stop and we should be leaving for the next stop
					curLegCost += CalcStopCost(curTime, stops[i], out endTime);
				}
				else // algorithm checked with GPS devices
				{
					// Used in Fast mode and with timed traffic: breaks get no special handling,
					// and stop 0 adds no cost.
					if (i != 0)
					{
						var prevIndex = PreviousStop(i);
						if (FullStopIndex(prevIndex) != -1 && FullStopIndex(i) != -1)
						{
							var legCost = m_parent.m_CostProvider.GetCostTime(curTime, FullStopIndex(prevIndex), FullStopIndex(i), CostTime.Time,
							                                                  trafficMode);
							// An infinite leg, meaning unreachable, is added to the cost so the
							// order cannot win. The clock is not advanced in that case.
							if (double.IsInfinity(legCost))
								curLegCost += legCost;
							else
								curTime += ConvertToTimeSpan(legCost);
						}
						curLegCost += CalcStopCost(curTime, stops[i], out endTime);

						// add up the legCost using whatever algorithm we settled on
						curLegCost += LegCostOrTime(prevIndex, i, endTime, CostTime.Time, trafficMode);
					}
				}

				// The visitor receives the arrival time, before any waiting for the window. The
				// departure time becomes the start of the next leg.
				costDelegate(curLegCost, curTime);

				
				curTime = endTime;
			}
		}

		/// <summary>
		/// Scans back to the nearest stop with a location. Index 0 is returned even if it has none.
		/// </summary>
		private int PreviousStop(int i)
		{
			int prev = i - 1;

			// if we find our previous stop has a location, we can use it
			while (prev > 0)
			{
				var prevStop = GetRouteStop(stops[prev]);
				if (prevStop.Location != LatLon.Empty)
					break;

				prev--;
			}

			return prev;
		}

		/// <summary>
		/// Scans forward to the nearest stop with a location. It returns stops.Length when there is
		/// none, and LegCostOrTime treats that as a zero-cost leg.
		/// </summary>
		private int NextStop(int i)
		{
			int next = i + 1;
			
			// if we find our next stop has a location, we can use it
			while (next < stops.Length)
			{
				var nextStop = GetRouteStop(stops[next]);
				if (nextStop.Location != LatLon.Empty)
					break;

				next++;
			}

			return next;
		}

		/// <summary>
		/// Returns the driving time from leavingTime until the earlier of windowStart and
		/// nextArrivalTime. If that point is already past, the overshoot is charged to legCost and
		/// zero is returned.
		/// </summary>
		private TimeSpan TimeToEmptyBreak(DateTime windowStart, DateTime leavingTime, DateTime nextArrivalTime, ref double legCost)
		{
			var endTimeOfEmptyBreak = new TimeSpan(windowStart.Ticks);
			var nextArrivalTimespan = new TimeSpan(nextArrivalTime.Ticks);

			if (nextArrivalTimespan < endTimeOfEmptyBreak)
				endTimeOfEmptyBreak = nextArrivalTimespan;

			return LegTimeAdjustedForEmptyBreaks(endTimeOfEmptyBreak, new TimeSpan(leavingTime.Ticks), ref legCost);
		}
		
		/// <summary>
		/// Returns fullTime - usedUpTime when the result is not negative. Otherwise it returns zero
		/// and adds the shortfall to legCost in centiseconds.
		/// </summary>
		private TimeSpan LegTimeAdjustedForEmptyBreaks(TimeSpan fullTime, TimeSpan usedUpTime, ref double legCost)
		{
			var ret = TimeSpan.Zero;

			if (fullTime < usedUpTime)
				legCost += ConvertTimeToCentiSecondCost(usedUpTime - fullTime);
			else
				ret = fullTime - usedUpTime;

			return ret;
		}
	
		/// <summary>
		/// Returns zero when there is no end stop or either end has no location, and otherwise the
		/// provider's value for the two stops' FullStopIndex.
		/// </summary>
		private double LegCostOrTime(int startIndex, int endIndex, DateTime leavingTime, CostTime ctMode, TrafficMode trMode)
		{
			if (endIndex >= stops.Length)
				return 0;

			var start = GetRouteStop(stops[startIndex]);
			var end = GetRouteStop(stops[endIndex]);

			return start.Location == LatLon.Empty || end.Location == LatLon.Empty
			       	? 0
			       	: m_parent.m_CostProvider.GetCostTime(leavingTime, FullStopIndex(startIndex), FullStopIndex(endIndex),
			       	                                    	ctMode, trMode);
		}

		private TimeSpan ConvertToTimeSpan(double time)
		{
			// returns timeSpan using 100 nanoseconds as tick
			return new TimeSpan((long)(time*10000000));
		}

		private double ConvertTimeToCentiSecondCost(TimeSpan time)
		{
			// 100000 ticks is 10 ms, and integer division drops the remainder. One second, which
			// is 10,000,000 ticks, gives 100.
			return time.Ticks/100000;
		}

		private int FullStopIndex(int i)
		{
			return GetRouteStop(stops[i]).FullStopIndex;
		}

		internal static RouteStopWindowViolation GetWindowViolation(RouteStop stop, DateTime time)
		{
			var windowStart = stop.WindowStart;
			var windowEnd = stop.WindowEnd;

			// For a fixed-start break without a location, the window collapses to WindowStart, so
			// any later arrival counts as late.
			if (stop.Location == LatLon.Empty && ((Break) stop).StartTimeIsFixed)
				windowEnd = windowStart;

			if (OptimizeResult.IsTimeValid(windowStart) && OptimizeResult.IsTimeValid(windowEnd) && windowStart > windowEnd)
				throw new InvalidRouteStopWindowException(stop, stop.WindowEnd, stop.WindowStart);

			if (OptimizeResult.IsTimeValid(windowStart) && time < windowStart)
				return RouteStopWindowViolation.TooEarly;
			if (OptimizeResult.IsTimeValid(windowEnd) && time > windowEnd)
				return RouteStopWindowViolation.TooLate;

			return RouteStopWindowViolation.None;
		}

		/// <summary>
		/// Example for TooEarly: arriving 5 minutes early with IdlePenalty 2 costs 30000 × 2, and
		/// the stop is left at WindowStart plus the time spent there. A negative penalty leaves the
		/// cost unscaled.
		/// </summary>
		private double CalcStopCost(DateTime arrivalTime, int endIdx, out DateTime leavingTime)
		{
			var endStop = GetRouteStop(endIdx);

			double stopCost = 0;
			switch (GetWindowViolation(endStop, arrivalTime))
			{
				case RouteStopWindowViolation.TooEarly:
					leavingTime = endStop.WindowStart + endStop.TimeSpentAtStop;
					stopCost = ConvertTimeToCentiSecondCost(endStop.WindowStart - arrivalTime);
					if (endStop.IdlePenalty >= 0)
						stopCost *= endStop.IdlePenalty;
					break;
				case RouteStopWindowViolation.TooLate:
					// Lateness is measured from WindowStart for fixed-start breaks and from
					// WindowEnd otherwise. It is scaled by Penalty when that is not negative.
					if (endStop is Break && ((Break)endStop).StartTimeIsFixed)
						stopCost = ConvertTimeToCentiSecondCost(arrivalTime - endStop.WindowStart);
					else
						stopCost = ConvertTimeToCentiSecondCost(arrivalTime - endStop.WindowEnd);

					if (endStop.Penalty >= 0)
						stopCost *= endStop.Penalty;
					
					leavingTime = arrivalTime + endStop.TimeSpentAtStop;
					break;
				case RouteStopWindowViolation.None:
					leavingTime = arrivalTime + endStop.TimeSpentAtStop;
					break;
				default:
					throw new Exception("Unknown RouteStopWindowViolation");
			}
			
			return stopCost;
		}

		private RouteStop GetRouteStop(int endIdx)
		{
			var routeStop = m_parent.m_RouteStops[endIdx];
			return routeStop;
		}
		
		#region Evolution Funcs

		/// <summary>
		/// City Swap is where 2 cities swap places and that is the only mutation that takes place.
		/// </summary>
		public void DoEvoCitySwap()
		{
			int index1, index2;
			do
			{
				index1 = Rand.Next(first, last);
				index2 = Rand.Next(first, last);
			}
			while (index1 == index2);
			
			int temp = stops[index1];
			int temp2 = stops[index2];
			
			stops[index2] = temp;
			stops[index1] = temp2;
		}
		
		/// <summary>
		/// Local hill climb with ten tries: each random swap is kept unless its cost rises, in
		/// which case the saved order and cost are restored. temp_arr must hold at least
		/// stops.Length entries.
		/// </summary>
		public void DoEvoCitySwapBetter(int[] temp_arr)
		{
			for (int i = 0; i < 10; i++)
			{
				var best_cost = d;
				System.Array.Copy(stops, 0, temp_arr, 0, stops.Length);
				
				DoEvoCitySwap();
				StoreCost(best_cost);
                
                if (d > best_cost)
				{
					System.Array.Copy(temp_arr, 0, stops, 0, stops.Length);
					d = best_cost;
                }
			}
		}
		public void DoEvoReverseOrder()
		{
			// The variable named length is used as the start index and start is used as the
			// element count. Their ranges keep the reversed run inside [first, last).
			int length = Rand.Next(first, last -1);
			int start =  Rand.Next(1, (last -length) + 1);
			Array.Reverse(stops, length, start);
		}
		public void DoEvoCreateRandom()
		{
			// These set the fixed ends. When an end is not fixed, the fill below overwrites it.
			stops[0] = 0;
			stops[stops.Length -1] = stops.Length -1;
			
			for (int i = first; i < last; i++)
				stops[i] = int.MaxValue;
			
			// Fills the free positions with a random permutation of [first, last) by redrawing
			// until the drawn index is not yet in the array. The MaxValue fill keeps stale values
			// from blocking draws.
			for (int i = first; i < last; i++)
			{
				while (true)
				{
					var number =  Rand.Next(first, last);
					if (Contains(stops, number) == false)
					{
						stops[i] = number;	
						break;
					}
				}
			}
		}
		/// <summary>
		/// Moves the count elements starting at start so they begin at displacment. Example:
		/// [0,1,2,3,4,5] with start 1, count 2 and displacment 3 becomes [0,3,4,1,2,5]. temp_arr
		/// needs stops.Length entries.
		/// </summary>
		public static void ArrayDisplace(int[] stops, int[] temp_arr, int start, int count, int displacment)
		{
			int length = start;
			int tempcount = count;
				
			int tempIndex = 0;
			for (int i = 0; i < length; i++ )
				temp_arr[tempIndex++] = stops[i];
			
			for (int i = start + count; i < stops.Length; i++ )
				temp_arr[tempIndex++] = stops[i];
			
			// temp_arr now holds the prefix, the suffix and then the moved block.
			for (int i = start; i < start + count; i++ )
				temp_arr[tempIndex++] = stops[i];
			
			for (int i = 0; i < displacment; i++ )
				stops[i] = temp_arr[i];
			
			tempIndex = stops.Length - tempcount;
			
			for (int i = displacment; i < displacment + tempcount; i++ )
				stops[i] = temp_arr[tempIndex++];
			
			tempIndex = displacment;
			
			for (int i = displacment + tempcount; i < stops.Length; i++ )
				stops[i] = temp_arr[tempIndex++];
			
		}
		
		public void DoEvoDisplaceSection(int[] temp_arr)
		{
			// The block length is drawn so the block ends at or before last. The destination is
			// drawn so the block ends before last.
			int displacmentStart = Rand.Next(first, last - 1);
			int displacmentEnd = Rand.Next(1, (last - displacmentStart) + 1);
			int displacment = Rand.Next(first, last - displacmentEnd);
			
			ArrayDisplace(stops, temp_arr, displacmentStart, displacmentEnd, displacment);
		}
		
		public void DoEvoDisplaceSingle(int[] temp_arr)
		{
			int displacmentStart = Rand.Next(first, last - 1);
			int displacmentEnd = 1;
			int displacment = Rand.Next(first, last - displacmentEnd);

			ArrayDisplace(stops, temp_arr, displacmentStart, displacmentEnd, displacment);
		}
		#endregion
	}

	/// <summary>
	/// State shared by one brute-force search: the best order found, its cost, whether any order
	/// beat double.MaxValue, and the lock that guards updates.
	/// </summary>
	internal class BruteForceSharedData
	{
		internal int[] Stops;
		internal double BestCost = double.MaxValue;
		internal bool solutionFound;
		internal object m_lock = new object();
	}
}
}
