/*
 * Exposes the remote data-query service as typed static methods, each naming a remote method on
 * the "DataQuery.ashx" target and passing its arguments through positionally. The untyped result
 * is cast to the expected type; an object array is converted element by element. Methods that take
 * a CancellationToken go through InvokeWithCancellation or InvokeMultiCallWithCancellation, which
 * build a JSONCall aborted by the token and report cancellation as DataQueryCanceledException. The
 * other methods call GSRepo.Invoke directly and have no cancellation path. The bulk methods send
 * batched multi-calls and unwrap each JSONResponse into its own inner array.
 */
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.JSON;
using System;
using System.Globalization;
using System.Threading;
using CancellationToken = Zennetia.GeoBase.Concurrency.CancellationToken;

namespace Zennetia.GeoBase
{
	internal class RemoteDataQuery
	{
		/// <summary>
		/// Every call resolves the repository bound to the calling thread, so the thread that runs
		/// a query decides which servers it reaches; a current repository that is not a
		/// GeoStreamRepository makes this cast throw InvalidCastException.
		/// </summary>
		static GeoStreamRepository GSRepo
		{
			get { return (GeoStreamRepository) Repository.CurrentThreadRepository; }
		}

		public static SpeedLimit QuerySpeedLimit(LatLon location, double heading, VehicleSpec spec, DateTime time)
		{
			// The time is converted to UTC and formatted with a literal trailing Z, and the
			// invariant culture keeps the digits and separators fixed whatever the thread culture
			// is; a DateTime of unspecified kind is treated as local by ToUniversalTime.
			var t = time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			return (SpeedLimit)GSRepo.Invoke("DataQuery.ashx", "QuerySpeedLimit", location, heading, spec, t);
		}

		public static Street[] QueryStreets(BoundingBox bbox, StreetType type, CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx","QueryStreets",token, bbox, type);
			// The response must be an object array or the cast throws; each element is then cast
			// to Street, so one element of another type fails the whole conversion.
			return ArrayUtils.ConvertAll<object, Street>((object[]) response, o => (Street) o);
		}

		public static StreetLink[] QueryStreetLinks(LatLon[] points)
		{
			var response = GSRepo.Invoke("DataQuery.ashx","QueryStreetLinks", points);
			return ArrayUtils.ConvertAll<object, StreetLink>((object[]) response, o => (StreetLink) o);
		}

		public static Street[] QueryStreets(LatLon[] points, StreetType type, CancellationToken token)
		{
			// Uses the same remote method name as the bounding-box overload; only the first
			// argument differs, here an array of points.
			var results = InvokeWithCancellation("DataQuery.ashx", "QueryStreets", token, points, type);
			return ArrayUtils.ConvertAll<object, Street>((object[]) results, o => (Street) o);
		}

		public static Polygon[] FindNearestPolygons(LatLon location, string tableName, double simplificationLevel,
													CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx", "FindNearestPolygons", token, location, tableName, simplificationLevel);
			return ArrayUtils.ConvertAll<object, Polygon>((object[]) response, o => (Polygon) o);
		}

		public static Polygon[] QueryPolygonsAtPoint(LatLon location, string tableName, double simplificationLevel,
													 CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx","QueryPolygonsAtPoint", token, location, tableName, simplificationLevel);
			return ArrayUtils.ConvertAll<object, Polygon>((object[]) response, o => (Polygon) o);
		}

		public static Line[] FindNearestLines(LatLon location, string tableName, double simplificationLevel,
											  CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx", "FindNearestLines", token, location, tableName, simplificationLevel);
			return ArrayUtils.ConvertAll<object, Line>((object[]) response, o => (Line) o);
		}

		public static PointFeature[] FindNearestPoints(LatLon location, string tableName, CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx","FindNearestPoints", token, location, tableName);
			return ArrayUtils.ConvertAll<object, PointFeature>((object[]) response, o => (PointFeature) o);
		}

		public static Address FindNearbyPopulationCenter(LatLon location, double maxDistanceMeters, uint minPopulation,
														 double sizeFactor, CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx","FindNearbyPopulationCenter", token,
												  location, maxDistanceMeters, minPopulation,
												  sizeFactor);
			return (Address) response;
		}

		public static PointAddress[] QueryPointAddresses(ulong linkId)
		{
			// Both QueryPointAddresses overloads send the singular remote name
			// "QueryPointAddress", one with a link id and one with a bounding box.
			var response = GSRepo.Invoke("DataQuery.ashx","QueryPointAddress", linkId);
			return ArrayUtils.ConvertAll<object, PointAddress>((object[]) response, o => (PointAddress) o);
		}

		public static PointAddress[] QueryPointAddresses(BoundingBox bbox)
		{
			var response = GSRepo.Invoke("DataQuery.ashx","QueryPointAddress", bbox);
			return ArrayUtils.ConvertAll<object, PointAddress>((object[]) response, o => (PointAddress) o);
		}

		public static GISObject[] QueryIndex(string index, QueryType condition, object query,
											 double simplificationLevel)
		{
			// Unlike the overload below, this sends no table name and cannot be cancelled, so the
			// remote call receives four arguments instead of five.
			var result = GSRepo.Invoke("DataQuery.ashx","QueryIndex", index, condition, query, simplificationLevel);
			return ArrayUtils.ConvertAll<object, GISObject>((object[]) result, o => (GISObject) o);
		}

		public static GISObject[] QueryIndex(string index, string table, QueryType condition, object query,
											 double simplificationLevel, CancellationToken token)
		{
			var result = InvokeWithCancellation("DataQuery.ashx", "QueryIndex", token, index, table, condition, 
												query, simplificationLevel);
			return ArrayUtils.ConvertAll<object, GISObject>((object[]) result, o => (GISObject) o);
		}

		public static Polygon[] QueryPolygons(BoundingBox bbox, string tableName, double simplificationLevel,
											  CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx", "QueryPolygons", token, bbox, tableName, simplificationLevel);
			return ArrayUtils.ConvertAll<object, Polygon>((object[]) response, o => (Polygon) o);
		}
		
		public static Line[] QueryLines(BoundingBox bbox, string tableName, double simplificationLevel,
										CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx", "QueryLines", token, bbox, tableName, simplificationLevel);
			return ArrayUtils.ConvertAll<object, Line>((object[]) response, o => (Line) o);
		}

		public static PointFeature[] QueryPoints(BoundingBox bbox, string tableName, CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx", "QueryPoints", token, bbox, tableName);
			return ArrayUtils.ConvertAll<object, PointFeature>((object[]) response, o => (PointFeature) o);
		}

		public static Poi[] QueryPoi(BoundingBox bbox, PoiType[] type, string nameSubstring, CancellationToken token)
		{
			var response = InvokeWithCancellation("DataQuery.ashx","QueryPoi", token, bbox, type, nameSubstring);
			return ArrayUtils.ConvertAll<object, Poi>((object[]) response, o => (Poi) o);
		}

		public static StreetLink[] QueryLinks(BoundingBox bbox, CancellationToken token)
		{
			var result = InvokeWithCancellation("DataQuery.ashx","QueryLinks", token, bbox);
			return ArrayUtils.ConvertAll<object, StreetLink>((object[]) result, o => (StreetLink) o);
		}

		public static StreetLink[][] BulkQueryLinks(BoundingBox[] bboxes, int batchSize, CancellationToken token)
		{
			// Multi-call arguments are grouped per parameter, so the single column of bounding
			// boxes gives one call per box; with ten boxes and a batch size of four, the calls go
			// out as requests of four, four and two.
			var result = InvokeMultiCallWithCancellation("DataQuery.ashx","QueryLinks", batchSize, token, new object[][] { bboxes });
			// The multi-call result is cast to an array of JSONResponse, and each response's
			// result field holds that call's untyped array.
			var responses = ArrayUtils.ConvertAll((JSONResponse[]) result, (JSONResponse x) => x.result);

			// Each inner result is converted separately, giving one StreetLink array per response
			// in the order of the responses array.
			return ArrayUtils.ConvertAll(responses, (object o) => ArrayUtils.ConvertAll<object, StreetLink>((object[]) o, i => (StreetLink) i));
		}

		public static StreetLink[] QueryLinksOnPath(QueryLinksOnPathArgs args, CancellationToken token)
		{
			var result = InvokeWithCancellation("DataQuery.ashx", "QueryLinksOnPath", token, args);
			return ArrayUtils.ConvertAll<object, StreetLink>((object[]) result, o => (StreetLink) o);
		}

		public static StreetLink[] QueryLinksOnPath(LatLon origin, ulong[] linkIds, CancellationToken token)
		{
			// Packs the origin and link ids into the argument object and delegates, so both
			// overloads send the same single argument.
			var argument = new QueryLinksOnPathArgs(origin, linkIds);
			return QueryLinksOnPath(argument, token);
		}

		public static ConstraintLinks[] QueryConstraintsAtPoint(LatLon point)
		{
			var constraints = GSRepo.Invoke("DataQuery.ashx", "QueryConstraintsAtPoint", point);
			return ArrayUtils.ConvertAll<object, ConstraintLinks>((object[]) constraints, o => (ConstraintLinks) o);
		}

		public static ConstraintLinks[] QueryConstraintsAtLink(LatLon[] points, ulong linkId)
		{
			var constraints = GSRepo.Invoke("DataQuery.ashx", "QueryConstraintsAtLink", points, linkId);
			return ArrayUtils.ConvertAll<object, ConstraintLinks>((object[]) constraints, o => (ConstraintLinks) o);
		}

		public static ConstraintLinks[] QueryConstraintsAtLink(QueryConstraintsArgs args)
		{
			// Unpacks the argument object into the same two positional arguments as the overload
			// above, so both overloads produce identical requests.
			var constraints = GSRepo.Invoke("DataQuery.ashx", "QueryConstraintsAtLink", args.Points, args.LinkId);
			return ArrayUtils.ConvertAll<object, ConstraintLinks>((object[]) constraints, o => (ConstraintLinks) o);
		}

		public static ConstraintLinks[][] BulkQueryConstraintsAtLink(QueryConstraintsArgs[] args,
																	 int batchSize, CancellationToken token)
		{
			// Call i receives element i of each column; for two args the columns are [P0, P1] and
			// [L0, L1], giving the calls (P0, L0) and (P1, L1). The link ids are boxed so that
			// both columns are object arrays.
			var multiArgs = new object[][]
						{
							ArrayUtils.ConvertAll(args, (QueryConstraintsArgs arg) => arg.Points),
							ArrayUtils.ConvertAll(args, (QueryConstraintsArgs arg) => (object)arg.LinkId),
						};

			var results = InvokeMultiCallWithCancellation("DataQuery.ashx", "QueryConstraintsAtLink", batchSize, token, multiArgs);

			// Each response's result is cast to an object array and then to ConstraintLinks,
			// yielding one inner array per response.
			return ArrayUtils.ConvertAll((JSONResponse[]) results, (JSONResponse result) =>
												ArrayUtils.ConvertAll((object[])result.result,
																	  (object constraints) => (ConstraintLinks)constraints));
		}

        public static CorrectedLocation GetCorrectedLocation(LatLon location, string address)
        {
            var cl = GSRepo.Invoke("DataQuery.ashx", "GetCorrectedLocation", location, address);
            return (CorrectedLocation) cl;
        }

        /// <summary>
        /// Sends the street number and street name as separate arguments instead of the single
        /// address string used by the overload above; neither overload can be cancelled.
        /// </summary>
        public static CorrectedLocation GetCorrectedLocation(LatLon location, string streetNumber, string streetName)
        {
            var cl = GSRepo.Invoke("DataQuery.ashx", "GetCorrectedLocation", location, streetNumber, streetName);
            return (CorrectedLocation) cl;
        }

        #region DataQuery service specific methods

		
		/// <summary>
		/// Invokes the GeoStream call on the current thread.
		/// </summary>
		/// <param name="target">The called service (e.g. DataQuery.ashx).</param>
		/// <param name="method">The service method.</param>
		/// <param name="cancellationToken">The token used to cancel the operation.</param>
		/// <param name="args">The service specific arguments.</param>
		/// <returns>The data returned from the service.</returns>
		static object InvokeWithCancellation(string target, string method, CancellationToken cancellationToken, params object[] args)
		{
			// The call is created outside the try block, so a token that is already cancelled
			// throws DataQueryCanceledException from CreateJSONCallWithCancellation directly.
			JSONCall call = CreateJSONCallWithCancellation(target, cancellationToken);

			try {
                return call.Invoke(GSRepo, method, GeoStreamMode.NotSpecified, args);
			}
            catch(GeoStreamRequestAbortedException) {
				// An abort raised through the token's handler surfaces here, and it is rethrown as
				// DataQueryCanceledException so callers see the same exception whether
				// cancellation happened before or during the request. The original exception is
				// not kept as an inner exception.
				throw new DataQueryCanceledException();
			}
		}

		/// <summary>
		/// Invokes a method as a batched multi-call using the InvokeMultiCall
		/// call from GeoStreamRepository. The call can be cancelled through
		/// the given cancellation token.
		/// </summary>
		/// <param name="target">The called service (e.g. DataQuery.ashx).</param>
		/// <param name="method">The called service method.</param>
		/// <param name="batchSize">The number of calls to place into each request
		/// for this multi-call.</param>
		/// <param name="cancellationToken">The token that will allow the caller
		/// to cancel the underlying work that will be performed by this method.
		/// </param>
		/// <param name="multiArgs">An array of object arrays for each parameter 
		/// in each call in the multi-call.</param>
		/// <returns>The responses of the multi-call.</returns>
		static object InvokeMultiCallWithCancellation(string target, string method, 
			int batchSize, CancellationToken cancellationToken,
			params object[][] multiArgs)
		{
			// Cancellation works as in InvokeWithCancellation: one JSONCall is shared by every
			// batch of the multi-call, so a single Abort from the token covers all of them.
			JSONCall call = CreateJSONCallWithCancellation(target, cancellationToken);
			try {
				return GSRepo.InvokeMultiCall(call, method, batchSize, true, multiArgs);
			}
            catch(GeoStreamRequestAbortedException) {
				throw new DataQueryCanceledException();
			}
		}

		/// <summary>
		/// Creates a JSONCall for the given service that is aborted when the
		/// CancellationToken signals cancellation.
		/// </summary>
		/// <param name="method">The service to call.</param>
		/// <param name="token">The cancellation token.</param>
		/// <returns>The prepared JSONCall.</returns>
		static JSONCall CreateJSONCallWithCancellation(string method, CancellationToken token)
		{
			// A null token is replaced by a fresh one so that the handler subscription below
			// always has a target; callers cannot signal the replacement token, because it is held
			// only here.
			token = token ?? new CancellationToken();
			// The parameter named method actually carries the service target, such as
			// "DataQuery.ashx", and the call is bound to the current repository's server list.
			var call = new JSONCall(method, GSRepo.Servers);

			// We do this so that we will have a reference to the JSONCall in the
			// scope of this method call regardless of who sends the signal.
			token.CancelHandler += (sender, eventArgs) =>
								   {
									   // The lambda captures the variable rather than its value,
									   // so once the variable is set to null below, a later signal
									   // does nothing.
									   if (call != null) {
										   call.Abort();
									   }
								   };

			// The check comes after the handler is subscribed, so a cancellation that arrives
			// between the two steps is still caught, either by the handler or by this check.
			if (token.IsCancellationRequested) {
				// Clears the captured variable so the still-subscribed handler never aborts a call
				// that is discarded and never returned.
				call = null;
				throw new DataQueryCanceledException();
			}

			return call;
		}
		
		#endregion // Specific methods
	}
}
