/*
 * Base for repositories that wrap a native repository handle, which each instance holds a counted
 * reference to until it is disposed. A static map under a shared lock turns a native pointer back
 * into a managed wrapper, creating a MultiRepository or SimpleRepository when no live wrapper is
 * found. A counter of the multi-repositories using an instance blocks disposal and finalization
 * while it is above zero. Street-link and street queries are cached per instance in two lazily
 * created LRU caches keyed by location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using System.Threading;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Transactional;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Repositories
{
	[Preserve(AllMembers=true)]
	public abstract class LocalRepository : Repository, IDisposable
	{
        #region Constants
        /// <summary>
        /// Capacity of each query cache, so each keeps at most 100 distinct locations.
        /// </summary>
        private const int DataQueryCacheSize  = 100;
        #endregion

        #region Nested Enums/Structs
        /// <summary>
        /// Cdecl callback handed to native B-tree queries; native code calls it with the B-tree,
        /// the user data and a result object pointer.
        /// </summary>
        [DeclareNativeType("BTreeResultHandler"), UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NativeBTreeResult (IntPtr btree, IntPtr userData, IntPtr obj);
		#endregion
		
		
		#region Instance Variables
		/// <summary>
		/// Static, so one lock guards nativeRepositories across all instances.
		/// </summary>
		protected internal static object padlock = new object();
		/// <summary>
		/// Weak references let wrappers be collected; a collected entry reads as null and
		/// GetRepositoryByPtr then builds a new wrapper.
		/// </summary>
		protected internal static Dictionary<IntPtr, WeakReference> nativeRepositories = new Dictionary<IntPtr,WeakReference>();
		
		/// <summary>
		/// Indicates how many multi repositories use this repository.
		/// You must make sure that this is 0 before you call
		/// Close() on this repository.
		/// </summary>
		protected internal int numMultis;
		/// <summary>
		/// Filled from native code on the first read and reused afterwards.
		/// </summary>
		private int? datasetHash;
		private bool _isDisposed;
		
		internal IntPtr Native { get; private set; }
		#endregion

		#region Constructors/Destructors
		internal LocalRepository() {}
		/// <summary>
		/// A zero pointer takes no native reference, so Dispose later has nothing to release.
		/// </summary>
		protected LocalRepository(IntPtr native) {
			Native = native;
			
			if (native != IntPtr.Zero)
				RepositoryInterop.IReposAddRef(Native);
		}
		#endregion
		
		/// <summary>
		/// The datasethash code for the datasets this repository is using.
		/// </summary>
		public override int DatasetHashCode
		{
			get
			{
				if (!datasetHash.HasValue)
				{
					datasetHash = RepositoryInterop.IReposGetDatasetHashCode(Native);
				}
				return datasetHash.Value;
			}
		}
		
		#region IDisposable Members

		/// <summary>
		/// Releases the native repository held by this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Checked before _isDisposed, so with numMultis at 2 every call, repeated ones too,
			// throws "...in use by 2 multi-repositories".
			if (numMultis > 0)
				throw new UnableToDisposeRepositoryException("Cannot dispose this repository as it is currently in use by " + numMultis + (numMultis > 1 ? " multi-repositories" : " multi-repository"));

			if (_isDisposed)
				return;

			// Removal and release happen under padlock so they do not interleave with a lookup in
			// GetRepositoryByPtr; zeroing Native lets the release happen once.
			lock(padlock)
			{
				nativeRepositories.Remove(Native);
				if (Native != IntPtr.Zero)
				{
					RepositoryInterop.IReposRelease(Native);
					Native = IntPtr.Zero;
				}
			}
			
			_isDisposed = true;

			base.Dispose(disposing);
		}
		#endregion

		public override bool HasCountry(Country country)
		{
			return Array.IndexOf(Countries, country) != -1;
		}

		internal virtual bool HasLocationTries(Country country)
		{
			// True only if every simple repository for the country has tries; an empty list also
			// gives true.
			var repos = GetRepositoriesForCountry(country);
			foreach (var repo in repos)
			{
				if (!repo.HasLocationTries(country))
					return false;
			}
			return true;
		}

		internal void SetThreadCurrent()
		{
			RepositoryInterop.IReposSetThreadCurrent (Native);
		}

		/// <summary>
		/// While any multi-repository holds this instance its finalizer is suppressed; the count
		/// rises atomically.
		/// </summary>
		internal void AddToMultiRepository()
		{
			GC.SuppressFinalize(this);
			if (_isDisposed)
				throw new ObjectDisposedException("LocalRepository");
			Interlocked.Increment(ref numMultis);
		}
		internal void RemoveFromMultiRepository()
		{
			// When the last multi-repository lets go, the instance becomes finalizable again.
			Interlocked.Decrement(ref numMultis);
			if (numMultis == 0)
				GC.ReRegisterForFinalize(this);
		}

		/// <summary>
		/// Retrieves a repository from Native void *Repositories
		/// </summary>
		protected internal static LocalRepository GetRepositoryByPtr(IntPtr ptr)
		{
			// Lookup and creation both run under padlock, so a missing or collected wrapper is
			// replaced by MarshalRepository within one locked section.
			LocalRepository ret = null;
			lock(padlock)
			{
				WeakReference wr;
				if (nativeRepositories.TryGetValue(ptr, out wr))
					ret = (LocalRepository)wr.Target;

				if (ret == null)
					ret = MarshalRepository(ptr);
			}
			
			return ret;
		}
		
		private static LocalRepository MarshalRepository(IntPtr ptr)
		{
			// A nonzero result from IReposIsMulti selects the multi-repository wrapper.
			if (RepositoryInterop.IReposIsMulti(ptr) != 0)
				return new MultiRepository(ptr);

			return new SimpleRepository(ptr);
		}
		
		[Unobfuscated]
		internal virtual NormalizationProfile GetNormalizationProfile(Country country)
		{
			// The first simple repository whose SupportsACGC accepts the country supplies the
			// profile; if none does, DataProblemException is thrown.
			var lstRepos = GetRepositoriesForCountry(country);
			foreach (var  repo in  lstRepos)
			{
				if((repo).SupportsACGC(country))
					return (repo).GetNormalizationProfile(country);
			}
			throw new DataProblemException("This repository does not have normalization data for " + CountryToString.QuickToString(country));
		}
				
		public abstract List<SimpleRepository> GetRepositoriesForCountry(Country country);
		public abstract Country[] GetCountriesIn(BoundingBox bb);

		internal abstract bool HasDrillDownGeoCoder(Country country);
		internal abstract IGeoCoder FindGeoCoder(Country country);
		internal abstract IndividualDrillDownGeoCoder[] GetDrillDownGeoCoders(Country country);
		internal abstract IndividualAutocompleteGeocoder[] GetACGeoCoders(Country country);
		internal abstract TransactionalRepository[] GetTransactionals(string filename, bool skipLicensing, Country[] countries, BoundingBox boundingBox);

		[Unobfuscated]
		internal void QueryBTree (string filename, ulong key, NativeBTreeResult bTreeResult)
		{
			RepositoryInterop.IReposQueryBTree(Native, filename, key, bTreeResult);
		}

		internal void GetAllKeysAndPagesUlongKey(string filename, IntPtr data, out int len)
		{
			RepositoryInterop.IReposBTreeGetAllKeysAndPagesUlongKey(Native, filename, data, out len);
		}

		/// <summary>
		/// Convenience overload passing null for both the country list and the bounding box.
		/// </summary>
		internal TransactionalRepository[] GetTransactionals(string filename, bool skipLicensing)
		{
			return GetTransactionals(filename, skipLicensing, null, null);
		}

		#region Data Query Caches
		private object __queryLinksCacheLock = new object();
		private LRUCache<LatLon, StreetLink[]> __queryLinksCache = null;
		
		private object __queryStreetsCacheLock = new object();
		private LRUCache<LatLon, Street[]> __queryStreetsCache = null;
		
		/// <summary>
		/// Drops both caches; the next query creates a fresh empty one.
		/// </summary>
		internal void ClearDataQueryCache() {
			lock (__queryLinksCacheLock) {
				__queryLinksCache = null;
			}
			lock (__queryStreetsCacheLock) {
				__queryStreetsCache = null;
			}
		}

		/// <summary>
		/// The cache is checked under the lock but queried outside it, so other threads are not
		/// blocked; two threads missing the same location may both query and the later write wins.
		/// </summary>
		internal virtual StreetLink[] QueryLinksCached(LatLon location) {
			lock(__queryLinksCacheLock) {
				if (__queryLinksCache == null) {
					__queryLinksCache = new LRUCache<LatLon, StreetLink[]>(DataQueryCacheSize);
				}
				if (__queryLinksCache.ContainsKey(location)) {
					return __queryLinksCache[location];
				}
			}
			
			// The bounding box is built from the single location.
			var links = DataQuery.QueryLinks(new BoundingBox(new [] {location}));
			
			lock(__queryLinksCacheLock) {
				// ClearDataQueryCache may null the cache between the two locks; the result is then
				// not stored.
				if (__queryLinksCache != null)
					__queryLinksCache[location] = links;
			}
			return links;
		}
		
		internal virtual Street[] QueryStreetsCached(LatLon location) {
			lock (__queryStreetsCacheLock) {
				if (__queryStreetsCache == null) {
					__queryStreetsCache = new LRUCache<LatLon, Street[]>(DataQueryCacheSize);
				}
				if (__queryStreetsCache.ContainsKey(location)) {
					return __queryStreetsCache[location];
				}
			}
			
			// Queries streets of every type at this single location.
			var streets = DataQuery.QueryStreets(new [] {location}, StreetType.ALL);
			
			lock (__queryStreetsCacheLock) {
				if (__queryStreetsCache != null)
					__queryStreetsCache[location] = streets;
			}
			return streets;
		}
		#endregion
	}
}
