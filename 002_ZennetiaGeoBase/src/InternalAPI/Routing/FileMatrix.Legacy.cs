using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
	// Versions 3 and 4 are written whole (WriteMatrix); only version 5 takes rows one at a time.
	internal abstract partial class FileMatrix
	{
		private partial class FileMatrixVersion3
		{
			/// <summary>
			/// Throwing keeps a streaming writer from producing a version 3 file row by row; code
			/// that appends rows needs a version 5 matrix.
			/// </summary>
			internal override void AppendRow(LatLon location, ushort slot, double[] distances, double[] times)
			{
				throw new NotSupportedException("Version 3 matrix files are written whole");
			}

			internal override void ReserveMatrixHeader(VehicleSpec vehicleSpec)
			{
				throw new NotSupportedException("Version 3 matrix files are written whole");
			}
		}

		private partial class FileMatrixVersion4
		{
			/// <summary>
			/// Same rule as version 3: both members throw, so nothing is reserved or appended.
			/// </summary>
			internal override void AppendRow(LatLon location, ushort slot, double[] distances, double[] times)
			{
				throw new NotSupportedException("Version 4 matrix files are written whole");
			}

			internal override void ReserveMatrixHeader(VehicleSpec vehicleSpec)
			{
				throw new NotSupportedException("Version 4 matrix files are written whole");
			}
		}
	}
}
