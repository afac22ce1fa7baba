using System;

namespace Zennetia.GeoBase.Routing
{
	[Flags]
	public enum ConstrainedVehicle
	{
		/// <summary>
		/// Bit 5 and bit 7 are unused. Adding a class must not reuse a bit that is already taken.
		/// </summary>
		None	= 0,
		/// <summary> Generic vehicle class. </summary>
		Auto    = 1 << 0,
		/// <summary> Generic bus class. </summary>
		Bus     = 1 << 1,
		/// <summary> Generic taxi class. </summary>
		Taxi    = 1 << 2,
		/// <summary> Generic car pool class. </summary>
		CarPool = 1 << 3,
		/// <summary> Generic pedestrian class. </summary>
		Pedestrian=1 << 4,
		/// <summary> Vehicles whose owners indicated they permit through traffic. </summary>
		ThruTraff = 1 << 6,

		/// <summary>
		/// Emergency vehicles use bit 8.
		/// </summary>
		Emergency = 1 << 8,

		/// <summary> Vehicle class describing non combination vehicles at 80000 lb (36287 kg). </summary>
		StraightTruck	 = 1 << 9,
		/// <summary> Vehicle class describing tractor trailer combination vehicles. </summary>
		TractorSemiTrailer = 1 << 10,
		/// <summary> Vehicle class describing standard double trailers each at 80000 lb (36287 kg) </summary>
		StandardDouble   = 1 << 11,
		/// <summary> Vehicle class describing intermediate double trailers where the total weight is not limited to (80000) lb. </summary>
		IntermediateDouble=1 << 12,
		/// <summary> Vehicle class describing long double trailers each at 80000 lb (36287 kg) total weight 128000 lb (58060 kg). </summary>
		LongDouble		 = 1 << 13,
		/// <summary> Vehicle class describing triple trailers each at 80000 lb (36287 kg) total weight 208000 lb (94348 kg). </summary>
		Triple			 = 1 << 14,
		/// <summary> Vehicle class describing a permitted combination not allowed by any of the standard categories. </summary>
		OtherLCV        = 1 << 15,
		/// <summary> Vehicle class describing Generic Trailer. </summary>
		Trailer			 = 1 << 16,

		/// <summary> Generic truck class. </summary>
		Truck = 	StraightTruck | TractorSemiTrailer | StandardDouble
				  | IntermediateDouble | LongDouble | Triple | OtherLCV,
	}
}
