using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using System.Collections.Immutable;

namespace Zennetia.Routing {
	/// <summary>
	/// Neighbouring links are kept as immutable lists, so a link cannot be changed once it is
	/// handed out.
	/// </summary>
	public interface IStreetLink {

		/// <summary>
		/// Points along the link
		/// </summary>
		ImmutableList<LatLon> Points { get; }

		/// <summary>
		/// The time the link takes to travel including any turn cost pre-penalties
		/// </summary>
		TimeSpan Time { get; }

		IStreetInfo StreetInformation { get; }

		ImmutableList<IStreetLink> KnownStreetsConnectedToStart { get; }
		ImmutableList<IStreetLink> KnownStreetsConnectedToEnd { get; }

		/// <summary>
		/// Yields one heading for each of the links known to connect at the end.
		/// </summary>
		IEnumerable<double> GetHeadingsToKnownStreetsConnectedToEnd();
	}
}
