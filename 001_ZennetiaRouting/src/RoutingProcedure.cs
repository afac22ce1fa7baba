using System.Collections.Generic;

namespace Zennetia.Routing {
	/// <summary>
	/// Values 1 and 4 differ only in whether DeltaOdom is returned for the fitted and non-fitted
	/// parts.
	/// </summary>
	public enum RoutingProcedure {
		Directions = 0, // Turn by turn directions
		FittedHistory = 1, // Fitted GPS history points
		Path = 2, // List of points that form the path from source to destination
		TotalTimeAndDistance = 3, // Total distance & time only
		FittedHistoryWithOnOffStreetDistance = 4, // Fitted GPS history points with DeltaOdom for fitted and non-fitted parts
	}
}
