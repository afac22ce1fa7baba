namespace Zennetia.Routing {
	/// <summary>
	/// Values are plain indices rather than flags; Unknown is 10, not 0.
	/// </summary>
	public enum VehicleType {
		Automobile = 0, // Normal car/taxi
		Bus = 1, // Bus
		Emergency = 2, // Emergency vehicle i.e ambulance, fire truck, police car, etc
		Taxi = 3, // Share taxi
		StraightTruck = 4, // Straight truck, 2 axles rear
		StandardSingleTruck = 5, // Standard 1.1 Tractor/Semi-trailer
		StandardDoubleTruck = 6, // Standard 2.2 Double truck combination
		IntermediateDoubleTruck = 7, // Intermediate double truck combination
		LongDoubleTruck = 8, // Long Double truck combination
		StandardTripleTruck = 9, // Standard 3.3 Triple truck combination
		Unknown = 10, // For unknown types of vehicles
	}
}
