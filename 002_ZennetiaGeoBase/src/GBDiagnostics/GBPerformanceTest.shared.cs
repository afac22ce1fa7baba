/*
 * Performance-test hooks with no effect: StartItem always returns null, and StopItem and TestEnd
 * have empty bodies.
 */
namespace Zennetia.GeoBase.GBDiagnostics
{
	public class GBPerformanceTest
	{
		/// <summary>
		/// Equals the number of members in Item.
		/// </summary>
		const int ItemCount = 5;
		public enum Item
		{
			InitNetwork,
			GetDirectionsEx,
			CalculateRoute,
			DirectionsOptimise,
			CalculateMatrix,
		}

		public static GBPerformanceTestCounter StartItem()
		{
			return null;
		}

		public static void StopItem(GBPerformanceTestCounter counter, Item item)
		{
		}

		public static void TestEnd()
		{
		}
	}

	public class GBPerformanceTestCounter
	{

	}
}
