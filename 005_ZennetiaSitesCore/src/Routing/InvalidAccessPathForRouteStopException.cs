/*
 * An invalid access path error tied to one route stop, carrying the approach and departure paths
 * found invalid.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.InternalAPI.Routing;
using AccessPath = Zennetia.GeoBase.InternalAPI.Routing.AccessPath.AccessPath;

namespace Zennetia.Sites.Core.Routing
{

	internal class InvalidAccessPathForRouteStopException : InvalidAccessPathException
	{
		/// <summary>
		/// Every argument is optional. Message and inner exception go to the base; the others are
		/// stored as given, so omitted lists stay null.
		/// </summary>
		public InvalidAccessPathForRouteStopException(string message = null, Exception innerException = null,
													  SiteRouteStop stop = null,
													  List<AccessPath> badApproaches = null,
													  List<AccessPath> badDepartures = null)
			: base(message, innerException)
		{
			Stop = stop;
			InvalidApproaches = badApproaches;
			InvalidDepartures = badDepartures;
		}

		public SiteRouteStop Stop
		{
			get;
			private set;
		}

		/// <summary>
		/// Both lists can be set after construction, unlike Stop.
		/// </summary>
		public List<AccessPath> InvalidApproaches
		{
			get;
			set;
		}

		public List<AccessPath> InvalidDepartures
		{
			get;
			set;
		}
	}
}
