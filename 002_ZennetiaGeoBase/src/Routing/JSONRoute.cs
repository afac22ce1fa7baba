using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The route results a GeoStream server sends back (Route.ashx).
	/// </summary>
	internal static class JSONRoute
	{
		/// <summary>GetTimeAndDistanceStateless: the route's length and its travel time.</summary>
		[JSONSerializable]
		[Unobfuscated]
		internal class TimeAndDistance
		{
			[Serialize]
			public double distance;
			[Serialize]
			public System.TimeSpan time;
		}
	}
}
