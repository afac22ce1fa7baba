/*
 * Converts between a basemap layer and one integer index: index 0 is the main layer and auxiliary
 * layer n has index n + 1, so FromIndex(3) gives auxiliary layer 2.
 */
using System;



using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Repositories;



namespace Zennetia.GeoBase
{
#pragma warning disable 612,618
	public struct BasemapLayer
	{
		public bool IsAuxiliaryLayer;
		public int AuxiliaryLayer; // only valid if IsAuxiliaryLayer is true

		public int Index { get { return IsAuxiliaryLayer? (AuxiliaryLayer + 1): 0; } }

		internal static BasemapLayer FromIndex(int layer)
		{
			if (layer == 0)
				return new BasemapLayer();

			return new BasemapLayer { IsAuxiliaryLayer = true, AuxiliaryLayer = layer - 1 };
		}
	}
#pragma warning restore
}
