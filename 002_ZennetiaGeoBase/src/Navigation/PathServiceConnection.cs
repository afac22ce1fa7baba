using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Navigation
{
	public class PathServiceConnection
	{
		public String PathServiceUrl;                // Url of the service
		public int PathServicePort;                  // Port it's running on
		/// <summary>
		/// When false the service is not contacted, whatever the other settings are.
		/// </summary>
		public bool UsePathService;                  // Whether to actually attempt using the service
		public TimeSpan PathServiceTimeout;          // How long before we forgot about the service
		/// <summary>
		/// Controls whether an error from the service falls back to local routing.
		/// </summary>
		public bool PathServiceAllowFallback;        // Whether to fall back to local if there's an error
		public bool PathServiceAllowDetour;
		public Dictionary<String, Object> PathserviceClientProperties; // Per-client PathService properties
	}
}
