/*
 * Carries one reported matrix row to RowCalculated subscribers: its slot index, origin location
 * and one cost per stop, as readonly fields.
 */
using System;

using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
	public class RowCalculatedEventArgs : EventArgs
	{
		public readonly int SlotNo;
		public readonly LatLon Location;
		public readonly Cost[] Costs;

		internal RowCalculatedEventArgs(int slotNo, LatLon location, Cost[] costs)
		{
			this.SlotNo = slotNo;
			this.Location = location;
			this.Costs = costs;
		}
	}
}
