/*
 * Draws the vehicle marker with three icons created from the map: a large arrow for the filtered
 * position, a dot for that position when the heading is unusable, and a small arrow for the
 * unfiltered position. Setting Location also moves the world's accuracy circle. Heading chooses
 * between the arrow and the dot unless the marker was hidden through IsVisible.
 */
namespace Zennetia.GeoBase.Mapping
{
	using Navigation;

	public class Vehicle
	{
		private readonly Icon _withHeading;
		private readonly Icon _withoutHeading;
		private readonly Icon _unfiltered;
		private LatLon _location;
		private LatLon _unfilteredLocation;
		private readonly Map _map;
		/// <summary>
		/// Set when IsVisible is assigned false, so later heading changes do not bring the marker
		/// back.
		/// </summary>
		private bool _hidden;

		public int Size
		{
			// Only the heading arrow's size is read and written; the dot and the unfiltered arrow
			// keep their constructor sizes.
			get { return _withHeading.Size; }
			set { _withHeading.Size = value; }
		}
		public LatLon Location
		{
			get { return _location; }
			set { _location = _map.World.Circle.Location = _withHeading.Location = _withoutHeading.Location = value; }
		}

		public LatLon UnfilteredLocation
		{
			get { return _unfilteredLocation; }
			set { _unfilteredLocation = _unfiltered.Location = value; }
		}

		public double UnfilteredHeading
		{
			get { return _unfiltered.Heading; }
			set { _unfiltered.Heading = value; }
		}

		public double Heading
		{
			get { return _withHeading.Heading; }
			set
			{
				_withHeading.Heading = value;
				if (!_hidden)
					UpdateVisibilty();
			}
		}

		public double Accuracy
		{
			get { return _map.World.Circle.Radius; }
			// Radii not above MinAccuracy become 0: with the default of 10, an accuracy of 8 gives
			// radius 0 and 15 gives 15.
			set { _map.World.Circle.Radius = value > MinAccuracy ? value : 0; }
		}

		public bool IsVisible
		{
			get
			{
				return _withHeading.IsVisible || _withoutHeading.IsVisible;
			}
			set
			{
				_hidden = !value;
				if (value)
				{
					UpdateVisibilty();
				}
				else
				{
					_withHeading.IsVisible = _withoutHeading.IsVisible = false;
				}
			}
		}

		public bool UnfilteredPointIsVisible
		{
			get { return _unfiltered.IsVisible; }
			set { _unfiltered.IsVisible = value; }
		}

		public double MinAccuracy = 10;

		public Vehicle(Map map)
		{
			_map = map;
			_unfiltered = map.CreateIcon("textures/vehicle_arrow");
			_withHeading = map.CreateIcon("textures/vehicle_arrow");
			_withoutHeading = map.CreateIcon("textures/vehicle_dot");
			_withoutHeading.Size = 40;
			_withHeading.Size = 60;
			_unfiltered.Size = 20;
		}

		private void UpdateVisibilty()
		{
			// A heading above Position.MaxValidHeading counts as unknown, so the dot is shown in
			// place of the arrow.
			if (Heading > Position.MaxValidHeading)
			{
				_withHeading.IsVisible = false;
				_withoutHeading.IsVisible = true;
			}
			else
			{
				_withHeading.IsVisible = true;
				_withoutHeading.IsVisible = false;
			}
		}
	}
}
