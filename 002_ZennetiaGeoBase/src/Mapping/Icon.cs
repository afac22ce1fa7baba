/*
 * Mirrors an icon's size, location, heading and visibility onto a native OpenGL icon, keeping
 * managed copies so values set while no native object exists are kept. Setters forward only when
 * the native reference is non-null. Creation and destruction both run through the map's Invoke,
 * and destroy clears the reference.
 */
namespace Zennetia.GeoBase.Mapping
{
	using OpenGL;

	public class Icon : IOpenGLDrawable
	{
		private const int DefaultSize = 20;
		private readonly Map _map;
		private OpenGL.Icon _native;
		private LatLon _location;
		private int _size = DefaultSize;
		private bool _isVisible;
		private double _heading;

		public string Texture { get; private set; }

		public int Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
				if (_native != null)
				{
					_native.Size = value;
				}
			}
		}

		public LatLon Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
				if (_native != null)
				{
					_native.Location = value;
				}
			}
		}

		public double Heading
		{
			get
			{
				return _heading;
			}
			set
			{
				_heading = value;
				if (_native != null)
				{
					_native.Heading = value;
				}
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
				if (_native != null)
				{
					_native.IsVisible = value;
				}
			}
		}

		internal Icon(Map map, string texture)
		{
			_map = map;
			Texture = texture;

			InitializeOpenGlResources();
		}

		public void DestroyOpenGlResources()
		{
			_map.Invoke(world =>
			{
				if (_native != null)
				{
					world.DestroyIcon(_native);
					_native = null;
				}
			});
		}

		public void InitializeOpenGlResources()
		{
			_map.Invoke(world =>
			{
				_native = world.CreateIcon(Texture);
				_native.Size = Size;
				// Here visibility is copied directly, without the location-validity check the
				// billboard variant applies.
				_native.IsVisible = IsVisible;
				_native.Location = Location;
			});
		}
	}
}
