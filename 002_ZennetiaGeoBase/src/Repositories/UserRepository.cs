using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Repositories
{

	internal abstract class UserRepository : LocalRepository
	{
		public unsafe UserRepository()
			: base(RepositoryInterop.UserRepository_Create())
		{
			m_copyrightString = "";

			// The delegate is stored in the field before registration, so the instance that native
			// code receives is the one this object keeps alive.
			m_rectangleQuery = QueryRectangleInterop;
			RepositoryInterop.UserRepository_SetRectangleQuery(Native, m_rectangleQuery);
			m_nearestQuery = QueryNearestInterop;
			RepositoryInterop.UserRepository_SetNearestQuery(Native, m_nearestQuery);
		}

		#region Fastmap Methods:

		// Unsupported:
		public override List<SimpleRepository> GetRepositoriesForCountry(Country Country)
		{
			return new List<SimpleRepository>();
		}

		internal override bool HasDrillDownGeoCoder(Country country)
		{
			return false;
		}

		internal override IGeoCoder FindGeoCoder(Country Country)
		{
			return null;
		}

		// Unsupported:
		internal override IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country)
		{
			return new IndividualDrillDownGeoCoder[0];
		}

		#endregion

		internal override TransactionalRepository[] GetTransactionals(string filename,
			bool skipLicensing, Country[] countries, BoundingBox boundingBox)
		{
			return new TransactionalRepository[0];
		}

		public override bool HasGlobalData
		{
			get { return false; }
		}

		private string m_copyrightString;

		public override string CopyrightString
		{
			get { return m_copyrightString; }
		}

		public void SetCopyrightString(String copyright)
		{
			m_copyrightString = copyright;
		}

		public override Country[] Countries
		{
            get { return new Country[0]; }
		}

		public override string[] Regions
		{
			get { return new string[0]; }
		}

		private QueryRectangleDelegate m_rectangleQuery;
		// This needs to be stored persistently so that its callback doesn't go away.
		private unsafe void QueryRectangleInterop(NativeTableQuery* nativeTableQuery, ref Rectangle bbox)
		{
			// The native rectangle is turned into a BoundingBox before the subclass sees it.
			var query = new TableQuery(nativeTableQuery);
			query.SetResults(QueryRectangle(query, new BoundingBox(bbox)));
		}

		private QueryNearestDelegate m_nearestQuery;

		/// <summary>
		/// maxDistanceMeters is passed by ref through QueryNearest, so a value the subclass assigns
		/// reaches the native caller.
		/// </summary>
		private unsafe void QueryNearestInterop(NativeTableQuery* nativeTableQuery, LatLon location, ref double maxDistanceMeters)
		{
			var query = new TableQuery(nativeTableQuery);
			query.SetResults(QueryNearest(query, location, ref maxDistanceMeters));
		}

		/// <summary>
		/// Subclasses supply the features for the given box; the query exposes the wanted feature
		/// kinds and the table name.
		/// </summary>
		public abstract IEnumerable<GISObject> QueryRectangle(TableQuery query, BoundingBox bbox);

		public abstract IEnumerable<GISObject> QueryNearest(TableQuery query, LatLon location, ref double maxDistanceMeters);
	}
}
