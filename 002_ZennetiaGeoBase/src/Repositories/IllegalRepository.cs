/*
 * Every member declared here throws RepositoryNotSetException, whether it is a query, a geocoder
 * lookup, a transactional lookup or a property getter. One shared instance is exposed through a
 * static field. Callers that reach it get that exception rather than a null or empty result.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Transactional;

namespace Zennetia.GeoBase.Repositories
{
	internal class IllegalRepository : UserRepository
	{
		/// <summary>
		/// Shared single instance, created once by the static initializer; the field is public and
		/// not readonly, so code can assign a different object to it.
		/// </summary>
		public static IllegalRepository Instance = new IllegalRepository();

		#region Strongly typed exceptions

		public override IEnumerable<GISObject> QueryRectangle(TableQuery query, BoundingBox bbox)
		{
			throw new RepositoryNotSetException();
		}
		/// <summary>
		/// The exception is thrown before maxDistanceMeters is read or written, so the caller's
		/// variable keeps its value.
		/// </summary>
		public override IEnumerable<GISObject> QueryNearest(TableQuery query, LatLon location, ref double maxDistanceMeters)
		{
			throw new RepositoryNotSetException();
		}
		public override Country[] GetCountriesIn(BoundingBox bb)
		{
			throw new RepositoryNotSetException();
		}

		public override List<SimpleRepository> GetRepositoriesForCountry(Country Country)
		{
			throw new RepositoryNotSetException();
		}
		public override DrivingSide GetDrivingSide(Country country)
		{
			throw new RepositoryNotSetException();
		}

		internal override bool HasDrillDownGeoCoder(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override IndividualAutocompleteGeocoder[] GetACGeoCoders(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override IGeoCoder FindGeoCoder(Country Country)
		{
			throw new RepositoryNotSetException();
		}
		
		internal override IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country)
		{
			throw new RepositoryNotSetException();
		}
		internal override TransactionalRepository[] GetTransactionals(string filename, bool skipLicensing, Country[] countries, BoundingBox boundingBox)
		{
			throw new RepositoryNotSetException();
		}
		/// <summary>
		/// These properties throw on every read, so even checks such as HasGlobalData raise
		/// RepositoryNotSetException.
		/// </summary>
		public override string VendorVersion { get { throw new RepositoryNotSetException(); } }
		public override bool HasGlobalData { get { throw new RepositoryNotSetException(); } }
		public override string CopyrightString { get { throw new RepositoryNotSetException(); } }
		public override Country[] Countries { get { throw new RepositoryNotSetException(); } }
		public override string[] Regions { get { throw new RepositoryNotSetException(); } }
		#endregion
	}
}
