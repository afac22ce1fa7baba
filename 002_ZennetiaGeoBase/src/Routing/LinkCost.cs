/*
 * Holds a routing cost, a distance in meters and a time as three unsigned counters, which a cost
 * function returns and which are summed along a route. The add methods use checked arithmetic. On
 * overflow they saturate at UInt32.MaxValue, and when a negative adjustment would go below zero
 * they clamp to 1. Static presets stand for free, infinite and undesirable links. Two flag
 * properties read or set markers carried inside the cost value itself.
 */
using System;
namespace Zennetia.GeoBase.Routing
{
	using Zennetia.GeoBase.Internal;

	/// <summary>
	/// The GeoBase.LinkCost structure stores a cost, time and distance for routing
	/// to return in a cost function.
	/// </summary>
	[JSONSerializable]
	public struct LinkCost
	{
		#region Fields and Properties
		[Serialize(StartAtVersion = "3.5.2.18")]
		uint _Cost;
		/// <summary>
		/// This private property reads and writes the same _Cost field, so the serializer can store
		/// it under another name up to StopAtVersion, while the field itself is serialized from
		/// StartAtVersion on.
		/// </summary>
		[Serialize(SerializeAs = "_xd83e7fb7c6f7f176", StopAtVersion = "3.5.2.18")]
		uint _Cost_xd83e7fb7c6f7f176
		{
			get
			{
				return _Cost;
			}
			set
			{
				_Cost = value;
			}
		}
		public uint Cost
		{
			get
			{
				return _Cost;

			}
		}
		[Serialize(StartAtVersion = "3.5.2.18")]
		uint _Meters;
		[Serialize(SerializeAs = "_x3f75ad3d03ae6c5b", StopAtVersion = "3.5.2.18")]
		uint _Meters_x3f75ad3d03ae6c5b
		{
			get
			{
				return _Meters;
			}
			set
			{
				_Meters = value;
			}
		}
		public uint Meters
		{
			get
			{
				return _Meters;

			}
		}
		[Serialize(StartAtVersion = "3.5.2.18")]
		uint _Time;
		public uint Time
		{
			get
			{
				return _Time;

			}
		}
		[Serialize(SerializeAs = "_xa6342b350e917726", StopAtVersion = "3.5.2.18")]
		uint _Time_xa6342b350e917726
		{
			get
			{
				return _Time;
			}
			set
			{
				_Time = value;
			}
		}
		#endregion

		#region Object Fetures
		public override string ToString()
		{
			return
				String.Format("Cost:{0} Meters:{1} Time:{2}", Cost, Meters, Time);
		}

		/// <summary>
		/// Adds each component of another cost through the saturating adders, so summing a route
		/// never wraps around.
		/// </summary>
		internal void Add(LinkCost cost)
		{
			addCost(cost.Cost);
			addMeters(cost.Meters);
			addTime(cost.Time);
		}

		public void addCost(uint cost)
		{
			try
			{
				this._Cost = checked(Cost + cost);
			}
			catch (OverflowException)
			{
				this._Cost = UInt32.MaxValue;
			}
		}

		/// <summary>
		/// A negative value subtracts its magnitude, and an underflow leaves 1 rather than 0: cost
		/// 5 with -7 gives 1. Overflow on a positive value saturates at UInt32.MaxValue.
		/// </summary>
		public void addCost(Int32 cost)
		{
			try
			{
				if (cost >= 0)
					this._Cost = checked(Cost + (uint)cost);
				else
					this._Cost = checked(Cost - (uint)(-cost));
			}
			catch (OverflowException)
			{
				if (cost > 0)
					this._Cost = UInt32.MaxValue;
				else
					this._Cost = 1;
			}
		}

		public void addMeters(uint meters)
		{
			try
			{
				this._Meters = checked(Meters + meters);
			}
			catch (OverflowException)
			{
				this._Meters = UInt32.MaxValue;
			}
		}

		public void addMeters(Int32 meters)
		{
			try
			{
				if (meters >= 0)
					this._Meters = checked(Meters + (uint)meters);
				else
					this._Meters = checked(Meters - (uint)(-meters));
			}
			catch (OverflowException)
			{
				if (meters > 0)
					this._Meters = UInt32.MaxValue;
				else
					this._Meters = 1;
			}
		}

		public void addTime(uint time)
		{
			try
			{
				this._Time = checked(Time + time);
			}
			catch (OverflowException)
			{
				this._Time = UInt32.MaxValue;
			}
		}
		public void addTime(Int32 time)
		{
			try
			{
				if (time >= 0)
					this._Time = checked(Time + (uint)time);
				else
					this._Time = checked(Time - (uint)(-time));
			}
			catch (OverflowException)
			{
				if (time > 0)
					this._Time = UInt32.MaxValue;
				else
					this._Time = 1;
			}
		}

		/// <summary>
		/// Cost is one below UInt32.MaxValue, while meters and time are at the maximum.
		/// </summary>
		internal static LinkCost Infinite = new LinkCost(UInt32.MaxValue - 1, UInt32.MaxValue, UInt32.MaxValue);

		public static LinkCost Free = new LinkCost(0, 0, 0);

		internal static uint UndesirableLinkPenalty = 10000000;

		public static LinkCost Never = new LinkCost(UndesirableLinkPenalty, 0, 0);

		/// <summary>
		/// A link counts as undesirable once its cost reaches the penalty. Setting true adds the
		/// penalty only when the cost is below it, and setting false changes nothing.
		/// </summary>
		public bool UndesirableLink
		{
			get
			{
				return Cost >= Zennetia.GeoBase.Routing.LinkCost.UndesirableLinkPenalty;
			}
			set
			{
				if (value && Cost < Zennetia.GeoBase.Routing.LinkCost.UndesirableLinkPenalty)
					this._Cost += Zennetia.GeoBase.Routing.LinkCost.UndesirableLinkPenalty;
			}
		}

		/// <summary>
		/// The top bit of the cost marks a prohibited link.
		/// </summary>
		internal const uint ProhibitedLinkCost = 0x80000000;
		internal static LinkCost Prohibited = new LinkCost(Zennetia.GeoBase.Routing.LinkCost.UndesirableLinkPenalty, 0, 0);

		public bool ProhibitedLink
		{
			get
			{
				return (Cost & ProhibitedLinkCost) != 0;
			}
			set
			{
				// Because + binds tighter than |, this adds the penalty and then sets the top bit,
				// so cost 5 becomes 10000005 with bit 31 set. Clearing removes only the bit and
				// leaves the added penalty in place.
				if (value)
					this._Cost = Cost + Zennetia.GeoBase.Routing.LinkCost.Prohibited.Cost | ProhibitedLinkCost;
				else
					this._Cost = Cost & ~ProhibitedLinkCost;
			}
		}

		public LinkCost(uint cost, uint meters, uint time)
		{
			this._Cost = cost;
			this._Meters = meters;
			this._Time = time;
		}

		public static bool operator ==(LinkCost rc1, LinkCost rc2)
		{
			return rc1.Cost == rc2.Cost && rc1.Meters == rc2.Meters && rc1.Time == rc2.Time;
		}

		public static bool operator !=(LinkCost rc1, LinkCost rc2)
		{
			return !(rc1 == rc2);
		}
		public override bool Equals(object obj)
		{
			return (obj is LinkCost) && (this == (LinkCost)obj);
		}
		public override int GetHashCode()
		{
			// XORs the three hashes, so equal values give equal hashes, as == requires.
			return Cost.GetHashCode() ^ Meters.GetHashCode() ^ Time.GetHashCode();
		}
		#endregion
	}
}
