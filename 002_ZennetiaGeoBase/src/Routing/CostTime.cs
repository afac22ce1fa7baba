namespace Zennetia.GeoBase.Routing
{
	/// <summary> Enum to specify whether we want a cost function to return costs or times. </summary>
	internal enum CostTime
	{
		/// <summary>
		/// Cost is 0, Time is 1.
		/// </summary>
		Cost,
		Time,
	}
}
