/*
 * Ties a traffic source name to a serializable Traffic subclass. Only TrafficSource is marked for
 * serialization. Every member of the nested InvalidTrafficSource throws a TrafficException, so it
 * can't serve locally calculated routes.
 */
using System;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Traffic
{
	[JSONSerializable]
	public class GeostreamTraffic : Traffic
	{
		string m_trafficSource;
		[Serialize]
		internal string TrafficSource
		{
			get { return m_trafficSource; }
			set { m_trafficSource = value; }
		}

		/// <summary>
		/// Both serialization hooks are empty because the name is the only state this class adds.
		/// </summary>
		protected override void OnDeserialize()
		{
		}

		protected override void OnSerialize()
		{
		}

		private class InvalidTrafficSource : ITrafficSource, IGenericTrafficSource
		{
			public TrafficInfo GetTrafficInfo(string tmc, DateTime time)
			{
				throw new TrafficException("Cannot use GeoStreamTraffic for locally calculated routes");
			}
			public TrafficInfo GetTrafficInfo(string tmc, DateTime time, TimeZone timezone)
			{
				throw new TrafficException("Cannot use GeoStreamTraffic for locally calculated routes");
			}
			public DateTime CreatedTime
			{
				get { throw new TrafficException("Cannot use GeoStreamTraffic for locally calculated routes"); }
			}
		}

		/// <summary>
		/// The private constructor leaves m_trafficSource null until TrafficSource sets it.
		/// </summary>
		private GeostreamTraffic()
		{}

		public GeostreamTraffic(string trafficSource)
		{
			m_trafficSource = trafficSource;
		}
	}
}
