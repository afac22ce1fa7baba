using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Authentication;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.JSON;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Traffic;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Transactional;

namespace Zennetia.GeoBase.Repositories
{
	[Preserve(AllMembers=true)]
	public class GeoStreamRepository : Repository,IDisposable
	{
		/// <summary>
		/// Servers reporting a version below this have no traffic id mappings, so TrafficIdMappings
		/// stays empty and GetTraffic returns null for every type.
		/// </summary>
		private readonly Version MinServerVersion = new Version("3.0.1.0");
		private readonly Version MinServerVersionForTrafficEnum = new Version("4.49.0.0");

		#region Flags
		/// <summary>
		/// The members carry the implicit values 0, 1 and 2, so Live | Historic equals Historic;
		/// combining them as flags does not give a distinct value.
		/// </summary>
		[Flags]
		public enum TrafficType {
			None,
			Live,
			Historic,
		}
		#endregion

		#region Instance Variables
		private InvalidTokenHandler _invalidTokenCallback;
		private string _vendorVersion;
		private int? _datasetHash;
		private string[] _currentDataSets;
		private string _copyrightString;
		private ServerInfo _serverInfo;
		private DateTime _timeOfServerInfoRefresh;
		private Dictionary<TrafficType,string> _trafficIdMappings;
		private Dictionary<Country, DrivingSide> _drivingSideCache = new Dictionary<Country, DrivingSide>();
		private object _drivingSideCacheLock = new object();
		// Collection of GeoStream servers that we can query.
		private ServerSet _servers;
		// Because it's a little expensive to ask for the server
		// version, we cache it and remember it.
		private string _serverVersionStr;
		private Version _serverVersion;
		private readonly object _serverInfoLock = new object();
		/// <summary>
		/// Values are powers of two and may be combined, e.g. Cookie | UnauthenticatedTileRequests
		/// is 5.
		/// </summary>
		public enum AuthenticationMode
		{
			Cookie = 1,
			Url = 2,
			UnauthenticatedTileRequests = 4,
		}
		public delegate void InvalidTokenHandler(GeoStreamRepository repository);

		#region JSON response compression
		private bool _compressJsonResponses = true;
		#endregion
		#endregion


		#region Constructors/Destructors

		/// <summary>
		/// Every constructor ends by testing servers, authenticating and reading the server
		/// version, so construction throws when no server can be reached.
		/// </summary>
		public GeoStreamRepository(params string[] servers)
			: this(string.Empty, string.Empty, servers)
		{
		}

		public GeoStreamRepository(string username, string password, params string[] servers)
			: this(username, password, 0, servers)
		{
		}

		/// <summary>
		/// Passes a duration of 0 and no proxy along with the chosen authentication mode.
		/// </summary>
		public GeoStreamRepository(string username, string password, AuthenticationMode authMode, params string[] servers)
			: this(username, password, 0, null, authMode, servers)
		{
		}

		public GeoStreamRepository(string username, string password, int duration, params string[] servers)
			: this(username, password, duration, null, servers)
		{
		}

		public GeoStreamRepository(WebProxy proxy, params string[] servers)
			: this(string.Empty, string.Empty, 0, proxy, servers)
		{
		}

		public GeoStreamRepository(string username, string password, int duration, WebProxy proxy, params string[] servers)
			: this(username, password, duration, proxy, AuthenticationMode.Cookie, servers)
		{
		}

		/// <summary>
		/// The license check runs before any server is contacted, so an unlicensed client fails
		/// without network traffic.
		/// </summary>
		public GeoStreamRepository(string username, string password, int duration, WebProxy proxy, AuthenticationMode authMode, params string[] servers)
		{
			GeoBaseLicense.CheckIsGeoStreamClient();
			_servers = new ServerSet(this, servers, username, password, duration, authMode, true);
			// The proxy is set after the ServerSet is built but before TestConnection, so the test
			// and authentication requests already go through it.
			_servers.Proxy = proxy;
			TestConnection();
		}

		public GeoStreamRepository(string authToken, AuthenticationMode authMode, InvalidTokenHandler invalidTokenCallback, params string[] servers)
		{
			GeoBaseLicense.CheckIsGeoStreamClient();
			_invalidTokenCallback = invalidTokenCallback;
			// The server set reports a rejected token through HandleInvalidToken, which forwards
			// it to the caller's handler with this repository.
			_servers = new ServerSet(this, servers, authToken, authMode, new Action(HandleInvalidToken), true);
			TestConnection();
		}

		/// <summary>
		/// Calls the handler without a null check, so a null invalidTokenCallback leads to a
		/// NullReferenceException on the first rejected token.
		/// </summary>
		private void HandleInvalidToken() {
			_invalidTokenCallback(this);
		}

		#endregion

		#region Public properties
		public string AuthToken {
			get { return Servers.AuthToken; }
			set { Servers.AuthToken = value; }
		}

		public bool UseKeepAlive {
			get { return _servers.UseKeepAlive; }
			set { _servers.UseKeepAlive = value; }
		}

		public bool Expect100Continue {
			get { return _servers.Expect100Continue; }
			set { _servers.Expect100Continue = value; }
		}
		/// <summary>
		/// Gets or sets whether JSON responses are compressed.
		/// </summary>
		public bool CompressJsonResponses {
			get { return _compressJsonResponses; }
			set { _compressJsonResponses = value; }
		}
		#endregion

		/// <summary>
		/// Tests the connection to check that we can connect 
		/// to the GeoStream server. If the connection fails, an
		/// exception is thrown.
		/// </summary>
		private void TestConnection()
		{
			// The order matters: servers are tested, then authenticated, and only then is the
			// version read, because the version call is itself an authenticated request.
			_servers.TestServers();
			_servers.Authenticate();
			StoreServerVersion();
		}

		/// <summary>
		/// Returns the properly formatted vendor version string.
		/// </summary>
		public override string VendorVersion 
		{
			get 
			{
				// Servers before 4.69 have no GetVendorVersion call, so they get an empty string
				// without a request.
				if (_serverVersion >= new Version(4,69)) {
					if (_vendorVersion == null) {
						try {
							// An RPC failure is cached as an empty string, so the call is never
							// retried for this instance.
							_vendorVersion = (string)Invoke("settings.ashx", "GetVendorVersion");
						} catch (GeoStreamRPCException) {
							_vendorVersion = string.Empty;
						}
					}
					return _vendorVersion;
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The datasethash code for the datasets this repository is using.
		/// </summary>
		public override int DatasetHashCode 
		{
			get 
			{
				if (!_datasetHash.HasValue) 
				{
					try
					{
						// The server returns the hash as hexadecimal text with optional
						// surrounding whitespace; " 1A2B " parses to 6699.
						_datasetHash = int.Parse( (string)Invoke("geocoder.ashx", "getDatasetHashCode"),  NumberStyles.AllowHexSpecifier | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite );
					}
					catch (GeoStreamRPCException)
					{
						// A failed RPC is cached as 0 until UseDataSets clears the value.
						_datasetHash = 0;
					}
				}
				return _datasetHash.Value;
			}
		}

		/// <summary>
		/// Returns whether a repository has any geodata for a particular <see cref="Country"/>.
		/// </summary>
		/// <param name="country">A <see cref="Country"/> to test for data.</param>
		/// <returns><c>true</c> if data for the given <see cref="Country"/> is present,
		///     <c>false</c> otherwise. Can possibly return false when data is present
		///     if you do not have a sufficiently high license level.</returns>
		public override bool HasCountry(Country country) {
			return (bool)Invoke("settings.ashx", "HaveCountry", GeoStreamMode.NotSpecified, country);
		}

		/// <summary>
		/// Returns the driving side for the data in the given <paramref name="country"/>.
		/// </summary>
		/// <remarks>
		/// DrivingSide came online for GeoStream 4.53.
		/// Early GeoStream servers will report DrivingSide.Unknown regardless of the country parameter.
		/// </remarks>
		public override DrivingSide GetDrivingSide(Country country)
		{
			var drivingSide = DrivingSide.Unknown;
			// The lock guards only the dictionary; the server call runs outside it, so two threads
			// may both query the same country and the last write wins.
			lock (_drivingSideCacheLock) {
				if (_drivingSideCache.TryGetValue(country, out drivingSide)) 
					return drivingSide;			
			}

			if (_serverVersion >= new Version(4, 53))
			{
				var result = Invoke("settings.ashx", "GetDrivingSide", GeoStreamMode.NotSpecified, country);
				// The server may send the side either as an enum name or as a value that casts
				// directly; a name not in DrivingSide leaves Unknown.
				if (result is string) {
					try {
						drivingSide = (DrivingSide)Enum.Parse(typeof(DrivingSide), result as string);
					}
					catch (ArgumentException) { //intended to handle case where string value of DrivingSide doesn't exist in enum
					}
				}
				else if (result != null)
				{
					drivingSide = (DrivingSide)result;
				}
			}
			// Unknown is cached too, including on servers older than 4.53, so a country is asked
			// about at most once per instance unless threads race.
			lock (_drivingSideCacheLock) {
				_drivingSideCache[country] = drivingSide;
			}
			return drivingSide;
		}

		/// <summary>
		/// Returns all the available data sets in this repository.
		/// </summary>
		public DataSet[] AvailableDataSets
		{
			get
			{
				if (_serverVersion >= new Version(3, 1)) {
					// The server returns a generic object array; Array.Copy casts each element to
					// DataSet and throws if one is not a DataSet.
					object[] result = (object[])Invoke("settings.ashx", "GetAvailableData", Array.Empty<object>());
					DataSet[] ret = new DataSet[result.Length];
					Array.Copy(result, ret, result.Length);
					return ret;
				}
				return null;
			}
		}

		/// <summary>
		/// Gets the name of the current data sets.
		/// </summary>
		public string[] CurrentDataSetNames {
			get { return _currentDataSets; }
		}

		/// <summary>
		/// Returns the default data set.
		/// </summary>
		public DataSet DefaultDataSet 
		{
			get 
			{
				if (_serverVersion >= new Version(3, 1)) {
                    return (DataSet)Invoke("settings.ashx", "GetDefaultDataSet");
				}
				return null;
			}
		}

		/// <summary>
		/// Sets the data set that should be used for this repository.
		/// </summary>
		/// <param name="datasets">The collection of <see cref="DataSet"/>s to use.</param>
		public void UseDataSets(params DataSet[] datasets)
		{
			var names = new string[datasets.Length];
			for (var i = 0; i < datasets.Length; i++)
				names[i] = datasets[i].Name;
			UseDataSets(names);
		}

		/// <summary>
		/// Sets the data set that should be used for this repository.
		/// </summary>
		/// <param name="datasets">The collection of dataset names to use.</param>
		public void UseDataSets(params string[] datasets)
		{
			// The array is kept by reference, not copied, so later changes to the caller's array
			// show through CurrentDataSetNames.
			_currentDataSets = datasets;
			
			// Reset the datasets hash
			_datasetHash = null;

			// Reset the copyright string.
			_copyrightString = null;
		}
		
		/// <summary>
		/// GeoStream repositories do not have global country data because the server does
		/// not know what license the client has. If this property is <c>true</c> then a
		/// client can query the country properties (NavPolygon, NavWaypoint, TollRoad and GeoPolygon) for global country data.
		/// </summary>
		public override bool HasGlobalData {
			get {
				throw new NotImplementedException("This action is not supported in GeoStream mode");
			}
		}

		/// <summary>
		/// Returns the <see cref="Country"/>s that this repository has data in.
		/// </summary>
		public override Country[] Countries 
		{
			get 
			{
                object[] GeoStreamCountries = (object[])Invoke("settings.ashx", "Countries", Array.Empty<object>());
                Country[] result = new Country[GeoStreamCountries.Length];
                int i = 0;
                foreach (object o in GeoStreamCountries) {
                    // Names are matched case-insensitively; a name with no Country member throws
                    // ArgumentException and fails the whole property.
                    result[i] = (Country) Enum.Parse(typeof (Country), o.ToString(), true);
                    i++;
                }
                return result;
			}
		}
		
		/// <summary>
		/// Returns the copyright string that should be displayed for this repository.
		/// </summary>
		public override string CopyrightString 
		{
			get 
			{ 
				if (_copyrightString == null)
				    _copyrightString = (string)Invoke("settings.ashx", "GetCopyrightString", Array.Empty<object>());
				return _copyrightString;
			}
		}

		/// <summary>
		/// The recommended tile size to use when retrieving images from the
		/// server.
		/// </summary>
		public int RecommendedTileSize {
			get {return ServerInfo.RecommendedTileSize;}
		}

		/// <summary>
		/// Regions are a legacy API; GeoStream is not split up into regions.
		/// </summary>
		/// <exception cref="NotSupportedException">This method is not supported on GeoStream repositories.</exception>
		public override string[] Regions {
			get { throw new NotSupportedException("Cannot retrieve regions from a GeoStreamRepository object"); }
		}

		public ServerInfo ServerInfo {
			// NOTE: property needs to be lazy because although the server has 
			// already been determined at time of repository construction, the ServerInfo 
			// request causes the GeoStreamMode to become determined at which point list 
			// data caching on the server is enabled or disabled.
			get {
				// The lock makes the first fetch happen once; RefreshServerInfo called directly
				// runs without this lock.
				lock (_serverInfoLock) {
					if(_serverInfo == null)
						RefreshServerInfo();
				}
				return _serverInfo;
			}
		}
		
		/// <summary>
		/// Calling this method will reload the ServerInfo from the server.
		/// </summary>
		public void RefreshServerInfo() {
			// The refresh time is recorded only after a successful call, so a failed refresh keeps
			// the old info and time.
			_serverInfo = (ServerInfo)Invoke("settings.ashx", "GetServerInfo", Array.Empty<object>());
			_timeOfServerInfoRefresh = DateTime.UtcNow;
		}

		/// <summary>
		/// A property that returns the time of the last <see cref="ServerInfo"/> retrieval.
		/// </summary>
		public DateTime TimeOfServerInfoRefresh {
			get { return _timeOfServerInfoRefresh; }
		}
		
		private Dictionary<TrafficType, string> TrafficIdMappings 
		{
			get 
			{
				if (_trafficIdMappings == null) {
					// Parses the stored version string each time the cache is empty; it is always
					// set during construction, so it is non-null here.
					if (new Version(ServerVersion) < MinServerVersionForTrafficEnum) {
						_trafficIdMappings = new Dictionary<TrafficType, string>();
					}else{
						var stringMap = (Dictionary<string,string>)Invoke("settings.ashx", "GetTrafficIdMappings", Array.Empty<object>());
						_trafficIdMappings = ConvertTrafficTypeStringsToEnums(stringMap);
					}
				}
				return _trafficIdMappings;
			}
		}
		
		private Dictionary<TrafficType, string> ConvertTrafficTypeStringsToEnums(Dictionary<string, string> stringDict) 
		{
			var map = new Dictionary<TrafficType, string>();
			
			foreach(var kvp in stringDict) 
			{
				var trafficTypeStr = kvp.Key;
				var trafficId = kvp.Value;
				
				TrafficType trafficTypeEnumVal;
				// Keys that do not parse are dropped, so unknown traffic types from newer servers
				// are ignored rather than failing.
				if (EnumUtil<Enum>.TryParse(trafficTypeStr, out trafficTypeEnumVal)) {
					map[trafficTypeEnumVal] = trafficId;
				}
			}
			
			return map;
		}
		
		internal GeostreamTraffic GetTraffic(TrafficType trafficType) {
			string trafficProviderId;
			if (TrafficIdMappings.TryGetValue(trafficType, out trafficProviderId)) {
				return new GeostreamTraffic(trafficProviderId);
			}else{
				return null;
			}
		}
		
		/// <summary>
		/// An array of <see cref="RepositoryBoundingBoxData"/> representing the countries a server
		/// has data for, bounded by the bounding box that envelops all the streets in that country.
		/// </summary>
		public override RepositoryBoundingBoxData[] BoundingBoxData 
		{
			get 
			{
				// Returns the bounding boxes of the first dataset whose name matches the default;
				// an empty array if none matches.
				foreach (var nbbp in ServerInfo.DataSetsRepositoryData)
				{
					if (nbbp.DataSetName == ServerInfo.DefaultDataSetName)
						return nbbp.BoundingBoxData;
				}
				return new RepositoryBoundingBoxData[0];
			}
		}

		/// <summary>
		/// Returns the name of the default dataset for this GeoStream instance.
		/// </summary>
		public string DefaultDataSetName {
			get	{ return ServerInfo.DefaultDataSetName; }
		}

		/// <summary>
		/// Returns the defaultMap style's hashcode for this GeoStream instance.
		/// </summary>
		public string DefaultMapStyleHash {
			// An empty style name selects the default map style hash.
			get	{ return ServerInfo.GetMapStyleHash(String.Empty); }
		}

		internal override void Accept(Action<Repository> action) {
			action(this);
		}
		
		#region Public Methods
		/// <summary>
		/// Returns an array of the URL strings for the servers
		/// this GeoStream Repository queries against.
		/// </summary>
		public string[] ServerURLs {
			get {return _servers.Servers;}
		}

		public ServerSet Servers {
			get { return _servers; }
			set { _servers = value; }
		}
		
		private void StoreServerVersion() {
			_serverVersionStr = (string)Invoke("Settings.ashx", "Version");
			
			if (string.IsNullOrEmpty(_serverVersionStr)) {
				_serverVersionStr = MinServerVersion.ToString();
			}
			
			_serverVersion = new Version(_serverVersionStr);
		}
		#endregion

		#region Properties

		public int RequestTimeoutMs
		{
			get { return _servers.RequestTimeoutMs; }
			set { _servers.RequestTimeoutMs = value; }
		}

		public int TileRequestTimeoutMs
		{
			get { return _servers.TileRequestTimeoutMs; }
			set { _servers.TileRequestTimeoutMs = value; }
		}

		/// <summary>
		/// Returns the version string of GeoStream server that we
		/// have connected to.
		/// </summary>
		public string ServerVersion {
			get {return _serverVersionStr;}
		}
		#endregion
		#region Invocation

        #region Multicall invocation
		internal JSONResponse[] InvokeMultiCall(string target, string method, params object[][] multiArgs)
		{
			return InvokeMultiCall(new JSONCall(target), method, multiArgs);
		}
		
		internal JSONResponse[] InvokeMultiCall(JSONCall call, string method, params object[][] multiArgs)
		{
			// The batch size equals the call count, so everything goes in one request.
			return InvokeMultiCall(call, method, multiArgs[0].Length, true, multiArgs);
		}
		
		internal JSONResponse[] InvokeMultiCall(string target, string method, int batchSize, params object[][] multiArgs)
		{
			return InvokeMultiCall(new JSONCall(target), method, batchSize, true, multiArgs);
		}

		internal JSONResponse[] InvokeMultiCall(string target, string method, int batchSize, bool abortOnSubCallErrors, params object[][] multiArgs)
		{
			return InvokeMultiCall(new JSONCall(target), method, batchSize, abortOnSubCallErrors, multiArgs);
		}
		
		internal JSONResponse[] InvokeMultiCall(JSONCall call, string method, int batchSize, bool abortOnSubCallErrors, params object[][] multiArgs)
		{
			// multiArgs holds one array per parameter, each indexed by call; all must be at least
			// as long as the first, and an empty multiArgs throws.
			var calls = multiArgs[0].Length;
			// Zero, negative or oversized batch sizes mean one batch; e.g. 10 calls with batch
			// size 4 send batches of 4, 4 and 2.
			if (batchSize <= 0 || batchSize > calls) {
				batchSize = calls;
			}
			
			object[] allCalls = new object[calls];
			for (int i = 0; i < multiArgs[0].Length; ++i) {
				// Builds call i from the i-th element of each parameter array, e.g. arrays {a1,a2}
				// and {b1,b2} give calls (a1,b1) and (a2,b2).
				allCalls[i] = JSONCall.CreateMethodInvocation(method, ArrayUtils.ConvertAll<object[], object>(multiArgs, args => args[i]));
			}

			var allResponses = new JSONResponse[allCalls.Length];
			for (int i = 0; i < allCalls.Length; i += batchSize) {
				int batchLength = Math.Min(batchSize, allCalls.Length - i);
				object[] batch = ArrayUtils.SubArray(allCalls, i, batchLength);

				// Each batch's responses are copied at offset i, so results keep the order of the
				// input calls.
				call.MultiCall(this, GeoStreamMode.NotSpecified, abortOnSubCallErrors, batch).CopyTo(allResponses, i);
			}
			
			return allResponses;
		}
        #endregion

        #region Single Call invocation
        /// <summary>
        /// Invokes a <paramref name="method"/> on the a given server <paramref name="target"/> with the
		/// specified arguments
		/// </summary>
		/// <param name="target">The URL to the server.</param>
		/// <param name="method">The name of the method to invoke.</param>
		/// <param name="args">The arguments to be passed to the method.</param>
		/// <returns>An object that contains the results of the invocation.</returns>
		/// <exception cref="GeoStreamException">Thrown if the target does not respond with the
		///     correct header information.</exception>
		/// <exception cref="GeoStreamRPCException">Thrown if there is an invocation error on the
		///     server side.</exception>
      
		[Unobfuscated] internal object Invoke(string target, string method, params object[] args)
		{
			return Invoke(new JSONCall(target), method, args);
		}

		[Unobfuscated]
		internal object Invoke(JSONCall call, string method, params object[] args)
		{
            return call.Invoke(this, method, GeoStreamMode.NotSpecified, args);
        }

        [Unobfuscated]
        internal object Invoke(string target, string method, GeoStreamMode geoStreamMode, params object[] args)
        {
            var call = new JSONCall(target);
            return call.Invoke(this, method, geoStreamMode, args);
        }
        #endregion
        #endregion
		
        #region Dispose
		private bool _isDisposed = false;

		/// <summary>
		/// Releases the resources held by this repository.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return early and reach the base class only once.
			if (_isDisposed)
				return;
			
			_isDisposed = true;

			base.Dispose(disposing);
		}
		#endregion
	}
}
