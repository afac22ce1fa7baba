using System;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using static Zennetia.GeoBase.Routing.Intersection;

namespace Zennetia.GeoBase.Traffic
{
	[JSONSerializable]
	public class TrafficRouting
	{
		[Serialize]
		internal Traffic traffic;

		private TrafficRouting()
		{}

		public TrafficRouting(Traffic traffic)
		{
			this.traffic = traffic;
		}

		public Traffic Traffic
		{
			get { return traffic; }
			set { traffic = value; }
		}

		/// <summary>
		/// Using the traffic in TrafficRouting, will recalculate the times for each element in the directions.
		/// </summary>
		/// <param name="dir">The Directions to recalculate</param>
		/// <param name="startTime">The time the route should be recalculated for when the first node is reached.</param>
		/// <returns>The final time for the route that was calculated</returns>
		public DateTime RecalculateRouteTime(Directions dir, DateTime startTime)
		{
			DateTime endTime = startTime;
			if(traffic != null)
			{
				DirectionLink curLink = dir.m_Start;
				endTime = RetimeRouteFromLink(endTime, curLink);
			}
			return endTime;
		}

		/// <summary>
		/// Using the traffic in TrafficRouting, will recalculate the times for each element in the directions.
		/// </summary>
		/// <param name="dir">The Directions to recalculate</param>
		/// <param name="curPos">The current position the recalculation should start from.</param>
		/// <param name="startTime">The time the route should be recalculated for when the first node is reached.</param>
		/// <returns>The final time for the route that was calculated</returns>
		public DateTime RecalculateRouteTime(Directions dir, LatLon curPos, DateTime startTime)
		{
			DateTime endTime = startTime;
			if(traffic != null)
			{
				DirectionLink baseLink = dir.m_Start;
				DirectionLink lastLink = dir.m_Start;
				double lastDist = double.MaxValue;
				double bestDist = double.MaxValue;
				double threshold = 100.0;
				int closestIndex = 0;
				lastDist = MathUtil.Distance(lastLink.points, out closestIndex, curPos);
				// First walks forward to a link within the threshold of curPos. It then continues
				// while links stay within it, with AdvanceLink keeping the nearest one in
				// baseLink.
				while(lastDist > threshold && lastLink != null)
				{
					AdvanceLink(curPos, ref baseLink, ref lastLink, ref lastDist, ref bestDist);
				}
				for(;lastDist < threshold && lastLink != null;)
				{
					AdvanceLink(curPos, ref baseLink, ref lastLink, ref lastDist, ref bestDist);
				}
				endTime = RetimeRouteFromLink(endTime, baseLink);
			}
			return endTime;
		}

		private static void AdvanceLink(LatLon curPos, ref DirectionLink startLink, ref DirectionLink curLink, ref double lastDist, ref double bestDist)
		{
			// The current link is recorded before moving on, so baseLink is always the nearest
			// link seen so far.
			if(lastDist < bestDist)
			{
				bestDist = lastDist;
				startLink = curLink;
			}
			curLink = curLink.Next;
			if(curLink != null)
			{
				int closestIndex = 0;
				lastDist = MathUtil.Distance(curLink.points, out closestIndex, curPos);
			}
		}

		private DateTime RetimeRouteFromLink(DateTime endTime, DirectionLink startLink)
		{
			DirectionLink curLink = startLink;
			uint lastTime = 0;
			for(;curLink != null;curLink = curLink.Next)
			{
				double speedInt = -1.0;
				Link curLink2 = curLink.SourceLink;
				var linkId = curLink2.LinkId;
				// Time is cumulative in hundredths. For example, 1500 after 1200 gives 3 seconds.
				// For non-waypoint links this is replaced below.
				double newTime = (curLink.Time - lastTime) / 100.0;
				if(!(curLink is WayPointLink))
				{
					// The running endTime is passed in, so traffic is looked up for the projected
					// arrival at each link.
					var timeZone = TimeZone.GetTimeZone((int)curLink2.Street.file, curLink2.TimeZone);
					speedInt = traffic.GetSpeedInt(null, linkId, endTime, timeZone, curLink2.Flags.SPEED_UNITS, curLink2.TrafficDirection);
					
					newTime = (curLink2.distance * 2) / MathUtil.ConvertUnits(curLink2.Flags.ImpliedSpeedLimit, curLink2.Flags.SPEED_UNITS, SpeedUnit.MetersPerSecond);
				}
				// A speed of -1 means no traffic data was found, so the base time is kept.
				if(speedInt == -1)
				{
					endTime = endTime.AddSeconds(newTime);
				}
				else
				{
					// Scales by implied limit over traffic speed. For example, 10 s at a limit of
					// 60 with traffic at 30 gives 20 s.
					endTime = endTime.AddSeconds((newTime) * curLink2.Flags.ImpliedSpeedLimit / speedInt);
				}
				if(curLink is WayPointLink)
				{
					// After a waypoint, the next link's Time is taken as a difference from zero.
					lastTime = 0;
				}
				else
				{
					lastTime = curLink.Time;
				}
			}
			return endTime;
		}

		/// <summary>
		/// Applies this traffic onto a route strategy
		/// </summary>
		public void setUpRouteStrategy(RoutingStrategy strat)
		{
			strat.Traffic = this;
		}

		/// <summary>
		/// Removes any traffic currently applied to the specified route strategy
		/// </summary>
		public static void RemoveTrafficFromRouteStrategy(RoutingStrategy strat)
		{
			strat.Traffic = null;
		}
	}

	/// <summary>
	/// For TMC-based traffic systems, returns speed.
	/// </summary>
	public class TrafficInfo
	{
		private int speed;

		public TrafficInfo(int speed)
		{
			this.speed = speed;
		}

		public double GetSpeed(SpeedUnit units)
		{
			// Speed is stored as whole miles per hour.
			return MathUtil.ConvertUnits(speed, SpeedUnit.MilesPerHour, units);
		}
	}
}
