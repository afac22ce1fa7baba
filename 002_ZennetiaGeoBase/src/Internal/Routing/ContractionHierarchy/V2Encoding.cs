/*
 * Translates routing requests into the JSON body of a path service and turns its JSON replies back
 * into PathResponse objects. On the request side, GetPathRequestJson puts the routing options from
 * GetRoutingOptions and the stops from EncodeStops into one route entry. EncodeStops sends access
 * paths through GetAccessPathsJson and GetAccessPathJson. On the response side,
 * GetPathResponseFromJson descends through routes, legs, violations and reasons, and issues are
 * read by GetIssueFromJson at each level. Both directions share the coordinate helpers
 * GetLatLonJson and LatLonFromJson, the date format constant and the property-name constants at
 * the end of the class.
 */
namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using InternalAPI.Routing.AccessPath;
	using Nii.JSON;
	using GeoBase.Routing;

	/// <summary>
	/// Stateless encoder and decoder. Every method reads only its arguments and the constants
	/// below, so calls need no particular order.
	/// </summary>
	internal static class V2Encoding
	{
		/// <summary>
		/// Used both to write the request start time and to parse leg departure and arrival times.
		/// In .NET custom formats, T and Z are not specifiers and are copied as literal characters.
		/// The request side converts to UTC before formatting so that the trailing Z is accurate.
		/// </summary>
		private const string PathServiceDateTimeFormat = "yyyy-MM-ddTHH:mm:ssZ";

		#region Request

		/// <summary>
		/// The result always holds exactly one route, shaped as
		/// {"Routes":[{"RoutingOptions":{...},"Stops":[...]}]}. The same strategy, vehicle and
		/// start time therefore apply to every stop.
		/// </summary>
		internal static JSONObject GetPathRequestJson(RoutingStrategy strategy, VehicleSpec vehicleSpec, DateTime startTime, long? customerId, bool wantPoints, bool wantViolations, RouteStop[] stops)
		{
			JSONObject requestJSONObject = new JSONObject();
			JSONArray routeRequests = new JSONArray();
			JSONObject routeJSONObject = new JSONObject();

			// The argument order differs from this method's own parameters: customerId comes
			// before startTime here, matching the signature of GetRoutingOptions.
			routeJSONObject.put(RequestRoutesPropertyRoutingOptions, GetRoutingOptions(strategy, vehicleSpec, customerId, startTime, wantPoints, wantViolations));
			routeJSONObject.put(RequestRoutesPropertyStops, EncodeStops(stops));
			routeRequests.put(routeJSONObject);
			requestJSONObject.put(RequestPropertyRoutes, routeRequests);

			return requestJSONObject;
		}

		/// <summary>
		/// Produces one JSON object per stop, in input order, so stop indexes in the reply line up
		/// with the array given here.
		/// </summary>
		internal static JSONArray EncodeStops(RouteStop[] stops)
		{
			JSONArray stopsJSONArray = new JSONArray();

			foreach (RouteStop stop in stops)
			{
				JSONObject stopJSONObject = new JSONObject();

				// The stop type is chosen by priority. Any approach or departure path makes it
				// OffStreet, even when a heading or speed is also set. Otherwise a heading or a
				// positive speed makes it Vehicle. Everything else is Any.
				if (stop.Approaches.Count > 0 || stop.Departures.Count > 0)
				{
					stopJSONObject.put(StopPropertyType, "OffStreet");
					stopJSONObject.put(StopPropertyLocation, GetLatLonJson(stop.Location));
					// Signals to the service that the AccessPaths array uses the point layout
					// written by GetAccessPathJson.
					stopJSONObject.put(StopPropertyAccessPathFormat, "GeoBase");
					stopJSONObject.put(StopPropertyAccessPaths, GetAccessPathsJson(stop));
				}
				else if (!float.IsNaN(stop.Heading) || stop.Speed > 0)
				{
					stopJSONObject.put(StopPropertyType, "Vehicle");
					stopJSONObject.put(StopPropertyLocation, GetLatLonJson(stop.Location));
					if (!float.IsNaN(stop.Heading))
						stopJSONObject.put(StopPropertyHeading, stop.Heading);
				}
				else
				{
					stopJSONObject.put(StopPropertyType, "Any");
					stopJSONObject.put(StopPropertyLocation, GetLatLonJson(stop.Location));
				}

				stopsJSONArray.put(stopJSONObject);
			}

			return stopsJSONArray;
		}

		/// <summary>
		/// Approaches are written first and departures after them. Each element carries its own
		/// Type field, so the reader does not depend on this order.
		/// </summary>
		private static JSONArray GetAccessPathsJson(RouteStop stop)
		{
			var accessPaths = new JSONArray();

			foreach (var approach in stop.Approaches)
			{
				// Copies the points so that the reversal below never reorders the caller's stop
				// data.
				var pathOut = new List<PathPoint>(approach.Points);

				// always make approaches start at the stop.Location.
				if (pathOut.Count >= 2 && pathOut[pathOut.Count - 1].Point.EqualsNoOverlay(stop.Location))
				{
					if (!pathOut[0].Point.EqualsNoOverlay(stop.Location))
						pathOut.Reverse();
				}

				// Paths with fewer than two points are dropped without notice. If every path is
				// dropped, the stop is still sent as OffStreet with an empty AccessPaths array.
				if (pathOut.Count >= 2)
					accessPaths.put(GetAccessPathJson(pathOut, true));
			}

			foreach (var departure in stop.Departures)
			{
				// Departures follow the same rule as approaches: a path that ends at the stop, but
				// does not start there, is reversed so that it starts at the stop.
				var pathIn = new List<PathPoint>(departure.Points);

				if (pathIn.Count >= 2 && pathIn[pathIn.Count - 1].Point.EqualsNoOverlay(stop.Location))
				{
					if (!pathIn[0].Point.EqualsNoOverlay(stop.Location))
						pathIn.Reverse();
				}

				// Single-point and empty departures are skipped, just like approaches.
				if (pathIn.Count >= 2)
				{
					accessPaths.put(GetAccessPathJson(pathIn, false));
				}
			}

			return accessPaths;
		}

		/// <summary>
		/// The approach flag only sets the Type string. The point list is written in the order
		/// received, which the caller has already oriented.
		/// </summary>
		private static JSONObject GetAccessPathJson(List<PathPoint> pathPoints, bool approach)
		{
			var path = new JSONObject();

			path.put("Type", approach ? "Approach" : "Departure");
			var pointsArray = new JSONArray();
			foreach (var pp in pathPoints)
			{
				var point = new JSONObject();
				point.put("Point", GetLatLonJson(pp.Point));
				point.put("IsOnStreet", pp.IsOnStreet);
				point.put("IsKeyPoint", pp.IsKeyPoint);
				// The point type enum is sent by its name, so renaming enum members changes the
				// wire format.
				point.put("Type", pp.Type.ToString());
				// Link IDs equal to 1 are left out of the point object. Any other value, including
				// 0, is written.
				if (pp.PrevLinkID != 1ul)
					point.put("PrevLinkId", pp.PrevLinkID);
				if (pp.NextLinkID != 1ul)
					point.put("NextLinkId", pp.NextLinkID);
				pointsArray.put(point);
			}
			path.put("Points", pointsArray);

			return path;
		}

		/// <summary>
		/// Builds the RoutingOptions object. Vehicle fields are written only when positive, so a
		/// zero value means the service applies its own default rather than receiving a limit of
		/// zero.
		/// </summary>
		private static JSONObject GetRoutingOptions(RoutingStrategy strategy, VehicleSpec vehicle, long? customerId, DateTime startTime, bool wantPoints, bool wantViolations)
		{
			var options = new JSONObject();

			var vehicleJson = new JSONObject();
			if (vehicle.Height_cm > 0)
				vehicleJson.put(VehicleSpecPropertyHeight, vehicle.Height_cm);
			if (vehicle.Width_cm > 0)
				vehicleJson.put(VehicleSpecPropertyWidth, vehicle.Width_cm);
			if (vehicle.Length_cm > 0)
				vehicleJson.put(VehicleSpecPropertyLength, vehicle.Length_cm);
			if (vehicle.MaxTrailerLength_cm > 0)
				vehicleJson.put(VehicleSpecPropertyMaxTrailerLength, vehicle.MaxTrailerLength_cm);
			if (vehicle.TractorLength_cm > 0)
				vehicleJson.put(VehicleSpecPropertyTractorLength, vehicle.TractorLength_cm);
			if (vehicle.KingpinToLastAxle_cm > 0)
				vehicleJson.put(VehicleSpecPropertyKingpinToLastAxle, vehicle.KingpinToLastAxle_cm);
			if (vehicle.KingpinToMiddleOfLastTandem_cm > 0)
				vehicleJson.put(VehicleSpecPropertyKingpinToMiddleOfLastTandem, vehicle.KingpinToMiddleOfLastTandem_cm);
			if (vehicle.KingpinToEnd_cm > 0)
				vehicleJson.put(VehicleSpecPropertyKingpinToEnd, vehicle.KingpinToEnd_cm);
			if (vehicle.GrossWeight_kg > 0)
				vehicleJson.put(VehicleSpecPropertyGrossWeight, vehicle.GrossWeight_kg);
			if (vehicle.MaxAxleWeight_kg > 0)
				vehicleJson.put(VehicleSpecPropertyMaxAxleWeight, vehicle.MaxAxleWeight_kg);
			if (vehicle.UnladenWeight_kg > 0)
				vehicleJson.put(VehicleSpecPropertyUnladenWeight, vehicle.UnladenWeight_kg);
			if (vehicle.MaxTandemAxleWeight_kg > 0)
				vehicleJson.put(VehicleSpecPropertyMaxTandomAxleWeight, vehicle.MaxTandemAxleWeight_kg);
			if (vehicle.MaxTridemAxleWeight_kg > 0)
				vehicleJson.put(VehicleSpecPropertyMaxTridemAxleWeight, vehicle.MaxTridemAxleWeight_kg);
			if (vehicle.WeightPerInchWidthOfTire_kg > 0)
				vehicleJson.put(VehicleSpecPropertyWeightPerInchWidthOfTire, vehicle.WeightPerInchWidthOfTire_kg);
			if (vehicle.NumberOfAxles > 0)
				vehicleJson.put(VehicleSpecPropertyNumberOfAxles, vehicle.NumberOfAxles);
			if (vehicle.NumberOfAxlesOnTrailers > 0)
				vehicleJson.put(VehicleSpecPropertyNumberOfAxlesOnTrailers, vehicle.NumberOfAxlesOnTrailers);
			if (vehicle.NumberOfWheels > 0)
				vehicleJson.put(VehicleSpecPropertyNumberOfWheels, vehicle.NumberOfWheels);
			if (vehicle.NumberOfTrailers > 0)
				vehicleJson.put(VehicleSpecPropertyNumberOfTrailers, vehicle.NumberOfTrailers);
			// When LoadCount is positive, a LoadInfo object is always attached. It stays empty if
			// every load is None or of a type not handled by the switch.
			if (vehicle.LoadCount > 0)
			{
				var loadInfo = new JSONObject();
				for (int loadIndex = 0; loadIndex < vehicle.LoadCount; ++loadIndex)
				{
					LoadType type;
					uint weightkg;
					// Each load is read by index through an out-parameter call. The index runs
					// from 0 to LoadCount minus 1.
					vehicle.GetLoadInfo(loadIndex, out type, out weightkg);

					// Each load type maps to its own key, with the weight in kilograms as the
					// value. Hazardous maps to AllHazmat. None, and any type not listed, adds
					// nothing because the switch has no default case.
					switch (type)
					{
						case LoadType.None:
							break;
						case LoadType.Hazardous:
							loadInfo.put(LoadInfoPropertyAllHazmat, weightkg);
							break;
						case LoadType.Hazmat_1:
							loadInfo.put(LoadInfoPropertyHazmat_1, weightkg);
							break;
						case LoadType.Hazmat_2:
							loadInfo.put(LoadInfoPropertyHazmat_2, weightkg);
							break;
						case LoadType.Hazmat_3:
							loadInfo.put(LoadInfoPropertyHazmat_3, weightkg);
							break;
						case LoadType.Hazmat_4:
							loadInfo.put(LoadInfoPropertyHazmat_4, weightkg);
							break;
						case LoadType.Hazmat_5:
							loadInfo.put(LoadInfoPropertyHazmat_5, weightkg);
							break;
						case LoadType.Hazmat_6:
							loadInfo.put(LoadInfoPropertyHazmat_6, weightkg);
							break;
						case LoadType.Hazmat_7:
							loadInfo.put(LoadInfoPropertyHazmat_7, weightkg);
							break;
						case LoadType.Hazmat_8:
							loadInfo.put(LoadInfoPropertyHazmat_8, weightkg);
							break;
						case LoadType.Hazmat_9:
							loadInfo.put(LoadInfoPropertyHazmat_9, weightkg);
							break;
						case LoadType.Hazmat_I:
							loadInfo.put(LoadInfoPropertyHazmat_I, weightkg);
							break;
						case LoadType.SanitaryWaste:
							loadInfo.put(LoadInfoPropertySanitaryWaste, weightkg);
							break;
						case LoadType.GoodsHarmfulToWater:
							loadInfo.put(LoadInfoPropertyGoodsHarmfulToWater, weightkg);
							break;
						case LoadType.Agricultural:
							loadInfo.put(LoadInfoPropertyAgricultural, weightkg);
							break;
						case LoadType.BuildingMaterials:
							loadInfo.put(LoadInfoPropertyBuildingMaterials, weightkg);
							break;
						case LoadType.NaturalResource:
							loadInfo.put(LoadInfoPropertyNaturalResource, weightkg);
							break;
						case LoadType.Coal:
							loadInfo.put(LoadInfoPropertyCoal, weightkg);
							break;
						case LoadType.Forestry:
							loadInfo.put(LoadInfoPropertyForestry, weightkg);
							break;
						case LoadType.Sand:
							loadInfo.put(LoadInfoPropertySand, weightkg);
							break;
						case LoadType.Gravel:
							loadInfo.put(LoadInfoPropertyGravel, weightkg);
							break;
					}
				}

				vehicleJson.put(VehicleSpecPropertyLoadInfo, loadInfo);
			}

			options.put(RoutingOptionsPropertyAllowTollRoads, strategy.UseTollRoads);
			options.put(RoutingOptionsPropertyAllowFerries, strategy.UseFerries);
			options.put(RoutingOptionsPropertyVehicleSpec, vehicleJson);
			options.put(RoutingOptionsPropertyRoutingMode, GetRoutingMode(strategy));
			// Truck is a flag test, so any vehicle type value that includes the Truck bit is sent
			// as Truck. All other values, including combinations without that bit, are sent as
			// Auto.
			options.put(RoutingOptionsPropertyVehicleType, (vehicle.VehicleType & VehicleType.Truck) != 0 ? "Truck" : "Auto");
			// Local or unspecified times are converted to UTC first, so the literal Z in the
			// format string matches the value.
			options.put(RoutingOptionsPropertyRoutingDateTime, startTime.ToUniversalTime().ToString(PathServiceDateTimeFormat, CultureInfo.InvariantCulture));

			// An explicit customerId always wins and is written as a number. Otherwise the first
			// access key that is not "0" is written as a string. If there is no such key,
			// CustomerId is omitted.
			if (customerId != null)
				options.put(RoutingOptionsPropertyCustomerId, customerId.Value);
			else if (strategy.CustomRoutingAccessKeys.Count > 0)
			{
				foreach (var key in strategy.CustomRoutingAccessKeys)
				{
					if (key != "0")
					{
						options.put(RoutingOptionsPropertyCustomerId, key);
						// Only one key is ever sent. The break stops at the first match, so later
						// keys are ignored.
						break;
					}
				}
			}

			// Duration and distance are always requested. Departure and arrival times, route
			// totals and fallback are always turned off. Only the path points and violations
			// follow the caller's flags.
			options.put(RoutingOptionsPropertyReturnPath, wantPoints);
			options.put(RoutingOptionsPropertyReturnDuration, true);
			options.put(RoutingOptionsPropertyReturnDistance, true);
			options.put(RoutingOptionsPropertyReturnViolations, wantViolations);
			options.put(RoutingOptionsPropertyReturnDepartureAndArrivalTimes, false);
			options.put(RoutingOptionsPropertyReturnRouteTotals, false);
			options.put(RoutingOptionsPropertyAllowFallback, false);

			// Each link in the chain is checked, so a missing traffic holder, a missing inner
			// traffic object or an empty traffics array all lead to NoTraffic.
			bool hasAnyTraffic = strategy.Traffic != null && strategy.Traffic.Traffic != null && strategy.Traffic.Traffic.traffics.Length > 0;
			options.put(RoutingOptionsPropertyTrafficBehavior, hasAnyTraffic ? "RouteWithTraffic" : "NoTraffic");

			return options;
		}

		/// <summary>
		/// AllowUTurns takes priority over the crossing behavior. For example, AllowUTurns together
		/// with Forbidden still gives Normal. SameSideRouting is returned only when U-turns are off
		/// and crossing is Forbidden.
		/// </summary>
		private static string GetRoutingMode(RoutingStrategy strategy)
		{
			if (strategy.AllowUTurns)
				return "Normal";

			if (strategy.RoadCrossingBehavior == RoadCrossingBehavior.Forbidden)
				return "SameSideRouting";

			return "NoUTurns"; // RoadCrossingBehavior is either RelaxedRestriction or CrossRoadAnytime.
		}

		#endregion Request

		#region Response

		/// <summary>
		/// Writes Lat and Lon from the Serialize properties. ZLevel is added only when the point
		/// has a Z value. LatLonFromJson reads the same three keys back.
		/// </summary>
		private static JSONObject GetLatLonJson(LatLon latLon)
		{
			JSONObject latLonObject = new JSONObject();
			latLonObject.put("Lat", latLon.SerializeLat);
			latLonObject.put("Lon", latLon.SerializeLon);

			if (latLon.HasZ)
			{
				latLonObject.put("ZLevel", latLon.ZLevel);
			}

			return latLonObject;
		}

		/// <summary>
		/// A top-level Error ends parsing at once. The returned object then has Error set and
		/// leaves Warnings and Routes unset, so callers should check Error first.
		/// </summary>
		public static PathResponse GetPathResponseFromJson(JSONObject pathResponse)
		{
			var pathServiceResponse = new PathResponse();

			if (pathResponse.has(PathResponsePropertyError))
			{
				pathServiceResponse.Error = GetIssueFromJson(pathResponse.get<JSONObject>(PathResponsePropertyError));
				return pathServiceResponse;
			}

			// Warnings are optional and are stored in service order. Routes has no presence check,
			// so the reply is expected to include it whenever Error is absent.
			if (pathResponse.has(PathResponsePropertyWarnings))
			{
				var warningsArray = pathResponse.get<JSONArray>(PathResponsePropertyWarnings);
				pathServiceResponse.Warnings = new List<PathResponse.Issue>(warningsArray.Count);
				for (int i = 0; i < warningsArray.Count; i++)
				{
					pathServiceResponse.Warnings.Add(GetIssueFromJson(warningsArray.getJSONObject(i)));
				}
			}

			var routesArray = pathResponse.get<JSONArray>(PathResponsePropertyRoutes);
			pathServiceResponse.Routes = new List<PathResponse.RouteResponse>(routesArray.Count);
			for (int i = 0; i < routesArray.Count; i++)
			{
				pathServiceResponse.Routes.Add(GetRouteResponseFromJson(routesArray.getJSONObject(i)));
			}

			return pathServiceResponse;
		}

		/// <summary>
		/// The Id is read before the error check so that a failed route can still be matched to its
		/// request. Like the top level, a per-route Error skips warnings, totals and legs.
		/// </summary>
		private static PathResponse.RouteResponse GetRouteResponseFromJson(JSONObject routeJson)
		{
			var route = new PathResponse.RouteResponse();

			if (routeJson.has(RouteResponsePropertyId))
			{
				route.Id = routeJson.get<string>(RouteResponsePropertyId);
			}

			if (routeJson.has(RouteResponsePropertyError))
			{
				route.Error = GetIssueFromJson(routeJson.get<JSONObject>(RouteResponsePropertyError));
				return route;
			}

			if (routeJson.has(RouteResponsePropertyWarnings))
			{
				var warningsArray = routeJson.get<JSONArray>(RouteResponsePropertyWarnings);
				route.Warnings = new List<PathResponse.Issue>(warningsArray.Count);
				for (int warningIndex = 0; warningIndex < warningsArray.Count; warningIndex++)
				{
					route.Warnings.Add(GetIssueFromJson(warningsArray.getJSONObject(warningIndex)));
				}
			}

			if (routeJson.has(RouteResponsePropertyTrafficDecoderId))
				route.TrafficDecoderId = routeJson.get<string>(RouteResponsePropertyTrafficDecoderId);

			// Durations arrive as whole seconds. For example, a value of 90 becomes a TimeSpan of
			// 1 minute 30 seconds. Each total is optional and keeps its default when absent.
			if (routeJson.has(RouteResponsePropertyTotalDuration))
				route.TotalDuration = TimeSpan.FromSeconds(routeJson.get<int>(RouteResponsePropertyTotalDuration));

			if (routeJson.has(RouteResponsePropertyTotalDrivingDuration))
				route.TotalDrivingDuration = TimeSpan.FromSeconds(routeJson.get<int>(RouteResponsePropertyTotalDrivingDuration));

			if (routeJson.has(RouteResponsePropertyTotalStopDuration))
				route.TotalStopDuration = TimeSpan.FromSeconds(routeJson.get<int>(RouteResponsePropertyTotalStopDuration));

			if (routeJson.has(RouteResponsePropertyTotalIdleDuration))
				route.TotalIdleDuration = TimeSpan.FromSeconds(routeJson.get<int>(RouteResponsePropertyTotalIdleDuration));

			// TotalDistance and TotalTrafficPenalty are copied as plain integers with no unit
			// conversion.
			if (routeJson.has(RouteResponsePropertyTotalDistance))
				route.TotalDistance = routeJson.get<int>(RouteResponsePropertyTotalDistance);

			if (routeJson.has(RouteResponsePropertyTotalTrafficPenalty))
				route.TotalTrafficPenalty = routeJson.get<int>(RouteResponsePropertyTotalTrafficPenalty);

			// Legs is read without a presence check, so every route that has no Error must carry
			// it. Legs are added in reply order, which follows the stop order sent.
			var legsArray = routeJson.get<JSONArray>(RouteResponsePropertyLegs);
			route.Legs = new List<PathResponse.RouteLeg>(legsArray.Count);
			for (int legIndex = 0; legIndex < legsArray.Count; legIndex++)
			{
				route.Legs.Add(GetRouteLegFromJson(legsArray.getJSONObject(legIndex)));
			}

			return route;
		}

		/// <summary>
		/// Every leg field is optional. Absent keys leave the RouteLeg defaults, and Path and
		/// Violations stay unset rather than empty when missing.
		/// </summary>
		private static PathResponse.RouteLeg GetRouteLegFromJson(JSONObject legJson)
		{
			var leg = new PathResponse.RouteLeg();

			if (legJson.has(RouteLegPropertyDuration))
				leg.Duration = TimeSpan.FromSeconds(legJson.get<int>(RouteLegPropertyDuration));

			// Times are parsed with the same format used for the request. ParseExact throws if a
			// string does not match it exactly.
			if (legJson.has(RouteLegPropertyDepartureTime))
				leg.DepartureTime = DateTime.ParseExact(legJson.get<string>(RouteLegPropertyDepartureTime), PathServiceDateTimeFormat, CultureInfo.InvariantCulture);

			if (legJson.has(RouteLegPropertyArrivalTime))
				leg.ArrivalTime = DateTime.ParseExact(legJson.get<string>(RouteLegPropertyArrivalTime), PathServiceDateTimeFormat, CultureInfo.InvariantCulture);

			// The service's Distance value is stored in DistanceMeters without conversion.
			if (legJson.has(RouteLegPropertyDistance))
				leg.DistanceMeters = legJson.get<int>(RouteLegPropertyDistance);

			if (legJson.has(RouteLegPropertyTrafficPenalty))
				leg.TrafficPenalty = legJson.get<int>(RouteLegPropertyTrafficPenalty);

			if (legJson.has(RouteLegPropertyPath))
			{
				var pathArray = legJson.get<JSONArray>(RouteLegPropertyPath);
				leg.Path = new List<LatLon>(pathArray.Count);
				for (int pointIndex = 0; pointIndex < pathArray.Count; pointIndex++)
				{
					leg.Path.Add(LatLonFromJson(pathArray.getJSONObject(pointIndex)));
				}
			}

			if (legJson.has(RouteLegPropertyViolations))
			{
				var violationsArray = legJson.get<JSONArray>(RouteLegPropertyViolations);
				leg.Violations = new List<PathResponse.Violation>(violationsArray.Count);
				for (int violationIndex = 0; violationIndex < violationsArray.Count; violationIndex++)
				{
					leg.Violations.Add(ViolationFromJson(violationsArray.getJSONObject(violationIndex)));
				}
			}

			return leg;
		}

		/// <summary>
		/// Type and Geometry are read without presence checks, so every violation in the reply must
		/// have both. Reasons may be missing, in which case the list stays unset.
		/// </summary>
		private static PathResponse.Violation ViolationFromJson(JSONObject violationJson)
		{
			var violation = new PathResponse.Violation();

			violation.Type = violationJson.get<string>(ViolationPropertyType);
			var pathArray = violationJson.get<JSONArray>(ViolationPropertyGeometry);
			violation.Geometry = new List<LatLon>(pathArray.Count);
			for (int i = 0; i < pathArray.Count; i++)
			{
				violation.Geometry.Add(LatLonFromJson(pathArray.getJSONObject(i)));
			}

			if (violationJson.has(ViolationPropertyReasons))
			{
				var reasons = violationJson.get<JSONArray>(ViolationPropertyReasons);
				violation.Reasons = new List<PathResponse.Reason>(reasons.Count);
				for (int reasonIndex = 0; reasonIndex < reasons.Count; reasonIndex++)
				{
					violation.Reasons.Add(ReasonFromJson(reasons.getJSONObject(reasonIndex)));
				}
			}

			return violation;
		}

		/// <summary>
		/// Only Type is required. Comparison and Value are kept as strings exactly as received,
		/// with no numeric parsing.
		/// </summary>
		private static PathResponse.Reason ReasonFromJson(JSONObject reasonJson)
		{
			var reason = new PathResponse.Reason();

			reason.Type = reasonJson.get<string>(ReasonPropertyType);

			if (reasonJson.has(ReasonPropertyComparison))
				reason.Comparison = reasonJson.get<string>(ReasonPropertyComparison);

			if (reasonJson.has(ReasonPropertyValue))
				reason.Value = reasonJson.get<string>(ReasonPropertyValue);

			return reason;
		}

		/// <summary>
		/// The presence of ZLevel decides which LatLon constructor is used, mirroring
		/// GetLatLonJson. ZLevel is read as an unsigned integer.
		/// </summary>
		private static LatLon LatLonFromJson(JSONObject latlonJson)
		{
			if (latlonJson.has("ZLevel"))
			{
				return new LatLon(latlonJson.get<double>("Lat"), latlonJson.get<double>("Lon"), latlonJson.get<uint>("ZLevel"));
			}
			return new LatLon(latlonJson.get<double>("Lat"), latlonJson.get<double>("Lon"));
		}

		/// <summary>
		/// Type and Message become fields of the issue. Every other key in the issue object is
		/// copied into OtherDetails as its ToString text, so nested objects or arrays are kept only
		/// in string form.
		/// </summary>
		private static PathResponse.Issue GetIssueFromJson(JSONObject issueJson)
		{
			PathResponse.Issue issue = new PathResponse.Issue();
			issue.Type = issueJson.get<string>(IssuePropertyType);
			issue.Message = issueJson.get<string>(IssuePropertyMessage);
			issue.OtherDetails = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> otherDetail in issueJson.getDictionary())
			{
				// The two keys already stored as fields are excluded, so OtherDetails never
				// repeats Type or Message. Keys come from a single JSON object, so Add does not
				// see duplicates.
				if (otherDetail.Key != IssuePropertyType && otherDetail.Key != IssuePropertyMessage)
				{
					issue.OtherDetails.Add(otherDetail.Key, otherDetail.Value.ToString());
				}
			}

			return issue;
		}

		#endregion Response

		/// <summary>
		/// Key names for the outermost request object. The constants below are grouped by the JSON
		/// object they belong to.
		/// </summary>
		private const string RequestPropertyPriority = "Priority";
		private const string RequestPropertyRoutes = "Routes";

		/// <summary>
		/// Keys inside each entry of the Routes array of the request.
		/// </summary>
		private const string RequestRoutesPropertyRoutingOptions = "RoutingOptions";
		private const string RequestRoutesPropertyStops = "Stops";

		/// <summary>
		/// Keys of the RoutingOptions object. Changing any string here changes what the service
		/// receives.
		/// </summary>
		private const string RoutingOptionsPropertyAllowTollRoads = "AllowTollRoads";
		private const string RoutingOptionsPropertyAllowFerries = "AllowFerries";
		private const string RoutingOptionsPropertyVehicleSpec = "VehicleSpec";
		private const string RoutingOptionsPropertyRoutingMode = "RoutingMode";
		private const string RoutingOptionsPropertyVehicleType = "VehicleType";
		private const string RoutingOptionsPropertyCustomerId = "CustomerId";
		private const string RoutingOptionsPropertyRoutingDateTime = "RoutingDateTime";

		/// <summary>
		/// Flags that tell the service which parts of the answer to return, plus the traffic mode.
		/// </summary>
		private const string RoutingOptionsPropertyReturnPath = "ReturnPath";
		private const string RoutingOptionsPropertyReturnDuration = "ReturnDuration";
		private const string RoutingOptionsPropertyReturnDistance = "ReturnDistance";
		private const string RoutingOptionsPropertyTrafficBehavior = "TrafficBehavior";
		private const string RoutingOptionsPropertyReturnViolations = "ReturnViolations";
		private const string RoutingOptionsPropertyReturnDepartureAndArrivalTimes = "ReturnDepartureAndArrivalTimes";
		private const string RoutingOptionsPropertyReturnRouteTotals = "ReturnRouteTotals";
		private const string RoutingOptionsPropertyAllowFallback = "AllowFallback";

		/// <summary>
		/// Keys of the VehicleSpec object. Lengths are sent in centimetres and weights in
		/// kilograms, as taken from the VehicleSpec fields.
		/// </summary>
		private const string VehicleSpecPropertyHeight = "Height";
		private const string VehicleSpecPropertyWidth = "Width";
		private const string VehicleSpecPropertyLength = "Length";
		private const string VehicleSpecPropertyMaxTrailerLength = "MaxTrailerLength";
		private const string VehicleSpecPropertyTractorLength = "TractorLength";
		private const string VehicleSpecPropertyKingpinToLastAxle = "KingpinToLastAxle";
		private const string VehicleSpecPropertyKingpinToMiddleOfLastTandem = "KingpinToMiddleOfLastTandem";
		private const string VehicleSpecPropertyKingpinToEnd = "KingpinToEnd";
		private const string VehicleSpecPropertyGrossWeight = "GrossWeight";
		private const string VehicleSpecPropertyMaxAxleWeight = "MaxAxleWeight";
		private const string VehicleSpecPropertyUnladenWeight = "UnladenWeight";
		/// <summary>
		/// The string value is part of the wire format as written, so it has to match the key the
		/// service expects character for character.
		/// </summary>
		private const string VehicleSpecPropertyMaxTandomAxleWeight = "MaxTandomAxleWeight";
		private const string VehicleSpecPropertyMaxTridemAxleWeight = "MaxTridemAxleWeight";
		private const string VehicleSpecPropertyWeightPerInchWidthOfTire = "WeightPerInchWidthOfTire";
		private const string VehicleSpecPropertyNumberOfAxles = "NumberOfAxles";
		private const string VehicleSpecPropertyNumberOfAxlesOnTrailers = "NumberOfAxlesOnTrailers";
		private const string VehicleSpecPropertyNumberOfWheels = "NumberOfWheels";
		private const string VehicleSpecPropertyNumberOfTrailers = "NumberOfTrailers";

		/// <summary>
		/// LoadInfo holds one key per load type, each mapped to a weight in kilograms.
		/// </summary>
		private const string VehicleSpecPropertyLoadInfo = "LoadInfo";
		private const string LoadInfoPropertyAllHazmat = "AllHazmat";
		private const string LoadInfoPropertyHazmat_1 = "Hazmat_1";
		private const string LoadInfoPropertyHazmat_2 = "Hazmat_2";
		private const string LoadInfoPropertyHazmat_3 = "Hazmat_3";
		private const string LoadInfoPropertyHazmat_4 = "Hazmat_4";
		private const string LoadInfoPropertyHazmat_5 = "Hazmat_5";
		private const string LoadInfoPropertyHazmat_6 = "Hazmat_6";
		private const string LoadInfoPropertyHazmat_7 = "Hazmat_7";
		private const string LoadInfoPropertyHazmat_8 = "Hazmat_8";
		private const string LoadInfoPropertyHazmat_9 = "Hazmat_9";
		private const string LoadInfoPropertyHazmat_I = "Hazmat_I";
		private const string LoadInfoPropertySanitaryWaste = "SanitaryWaste";
		private const string LoadInfoPropertyGoodsHarmfulToWater = "GoodsHarmfulToWater";
		private const string LoadInfoPropertyAgricultural = "Agricultural";
		private const string LoadInfoPropertyBuildingMaterials = "BuildingMaterials";
		private const string LoadInfoPropertyNaturalResource = "NaturalResource";
		private const string LoadInfoPropertyCoal = "Coal";
		private const string LoadInfoPropertyForestry = "Forestry";
		private const string LoadInfoPropertySand = "Sand";
		private const string LoadInfoPropertyGravel = "Gravel";

		/// <summary>
		/// Keys of each stop object. Type takes the values OffStreet, Vehicle or Any.
		/// </summary>
		private const string StopPropertyType = "Type";
		private const string StopPropertyLocation = "Location";
		private const string StopPropertyStopDuration = "StopDuration";
		private const string StopPropertyEarliestArrivalTime = "EarliestArrivalTime";
		private const string StopPropertyLatestArrivalTime = "LatestArrivalTime";
		private const string StopPropertyHeading = "Heading";
		private const string StopPropertySpeedKph = "SpeedKph";
		private const string StopPropertyAccessPathFormat = "AccessPathFormat";
		private const string StopPropertyAccessPaths = "AccessPaths";

		/// <summary>
		/// Top-level reply keys. Error and Warnings reuse the same names as the per-route keys
		/// below.
		/// </summary>
		private const string PathResponsePropertyError = "Error";
		private const string PathResponsePropertyWarnings = "Warnings";
		private const string PathResponsePropertyRoutes = "Routes";

		/// <summary>
		/// Keys of each route in the reply.
		/// </summary>
		private const string RouteResponsePropertyId = "Id";
		private const string RouteResponsePropertyError = "Error";
		private const string RouteResponsePropertyWarnings = "Warnings";
		private const string RouteResponsePropertyLegs = "Legs";
		private const string RouteResponsePropertyTrafficDecoderId = "TrafficDecoderId";
		private const string RouteResponsePropertyTotalDuration = "TotalDuration";
		private const string RouteResponsePropertyTotalDrivingDuration = "TotalDrivingDuration";
		private const string RouteResponsePropertyTotalStopDuration = "TotalStopDuration";
		private const string RouteResponsePropertyTotalIdleDuration = "TotalIdleDuration";
		private const string RouteResponsePropertyTotalDistance = "TotalDistance";
		private const string RouteResponsePropertyTotalTrafficPenalty = "TotalTrafficPenalty";

		/// <summary>
		/// Keys of each leg. Times use the shared date format, and durations are in seconds.
		/// </summary>
		private const string RouteLegPropertyDuration = "Duration";
		private const string RouteLegPropertyDepartureTime = "DepartureTime";
		private const string RouteLegPropertyArrivalTime = "ArrivalTime";
		private const string RouteLegPropertyDistance = "Distance";
		private const string RouteLegPropertyTrafficPenalty = "TrafficPenalty";
		private const string RouteLegPropertyPath = "Path";
		private const string RouteLegPropertyViolations = "Violations";

		/// <summary>
		/// Violation keys. Type and Geometry must be present, and Reasons is optional.
		/// </summary>
		private const string ViolationPropertyType = "Type";
		private const string ViolationPropertyGeometry = "Geometry";
		private const string ViolationPropertyReasons = "Reasons";

		/// <summary>
		/// Reason keys. Comparison and Value are optional strings.
		/// </summary>
		private const string ReasonPropertyType = "Type";
		private const string ReasonPropertyComparison = "Comparison";
		private const string ReasonPropertyValue = "Value";

		/// <summary>
		/// The two issue keys stored as fields. All other keys go to OtherDetails.
		/// </summary>
		private const string IssuePropertyType = "Type";
		private const string IssuePropertyMessage = "Message";
	}
}
