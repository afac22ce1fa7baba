using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The stops of an optimised route in their new order, with the time each is reached.
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	public class OptimizeResult
	{
		[Serialize]
		internal OptimizedStop[] m_stops;

		private OptimizeResult()
		{
		}

		internal OptimizeResult(OptimizedStop[] stops)
		{
			m_stops = stops;
		}

		/// <summary>The stops in visiting order.</summary>
		public OptimizedStop[] Stops
		{
			get { return m_stops; }
		}

		/// <summary>False for DateTime.MinValue, which marks an unset time (a stop with no window).</summary>
		public static bool IsTimeValid(DateTime time)
		{
			return time != DateTime.MinValue;
		}
	}
}
