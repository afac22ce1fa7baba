using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A stretch of road made of street links one after another: where it starts and ends, and
	/// the flags, id and speed limit of its first link.
	/// </summary>
	[JSONSerializable]
	public class LogicalStreetLink
	{
		[Serialize]
		public StreetLink[] Links { get; private set; }

		private LogicalStreetLink()
		{
		}

		internal LogicalStreetLink(params StreetLink[] links)
		{
			if (links == null || links.Length == 0)
				throw new ArgumentException("A logical link needs at least one street link");
			Links = links;
		}

		/// <summary>The logical link of one street link.</summary>
		public static LogicalStreetLink Get(StreetLink link)
		{
			return new LogicalStreetLink(link);
		}

		/// <summary>The logical links of a street, one per link, in the street's order.</summary>
		public static LogicalStreetLink[] Get(Street street)
		{
			return ArrayUtils.ConvertAll(street.Links, link => new LogicalStreetLink(link));
		}

		public LatLon StartPoint
		{
			get { return Links[0].FirstPoint; }
		}

		public LatLon EndPoint
		{
			get { return Links[Links.Length - 1].LastPoint; }
		}

		public ulong LinkId
		{
			get { return Links[0].LinkId; }
		}

		public RouteFlag Flags
		{
			get { return Links[0].Flags; }
		}

		/// <summary>The speed limit of the first link, in its flags' units.</summary>
		public int SpeedLimit
		{
			get { return Links[0].Flags.ImpliedSpeedLimit; }
		}
	}
}
