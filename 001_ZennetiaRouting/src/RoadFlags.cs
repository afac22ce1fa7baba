namespace Zennetia.Routing {
	/// <summary>
	/// Values are plain indices rather than bit flags, so several flags are held as a sequence.
	/// </summary>
	public enum RoadFlags {
		ControlledAccess = 0, // Road is controlled access (de-accentuated)
		HighwayEntranceRamp = 1, // Road is a highway entrance ramp
		HighwayExitRamp = 2, // Road is a highway exit ramp
		Tunnel = 3, // Road is a tunnel
		Bridge = 4, // Road is a bridge
		VehicleFerry = 5, // Road is a ferry or train (de-accentuated)
		PedestrianFerry = 6, // Road is a boat
		Unpaved = 7, // Road is unpaved
		Private = 8, // Road is private
		Roundabout = 9, // Road is a roundabout
		IntersectionInternal = 10, // Road is inside a complex intersection, just to goto an outbound link
	}
}
