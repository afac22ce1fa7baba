/*
 * Keeps a billboard icon's size, location and visibility in fields and copies each change onto a
 * native OpenGL billboard whenever one exists. The native object is created and destroyed through
 * the map's Invoke. Destroying it nulls the reference, so setters then only update the fields
 * until initialization copies them back.
 */
namespace Zennetia.GeoBase.Mapping
{
	using OpenGL;

	public class BillboardIcon : IOpenGLDrawable
	{
		private const int DefaultSize = 20;
		private readonly Map _map;
		private OpenGL.BillboardIcon _native;
		private LatLon _location;
		private float _size = DefaultSize;
		private bool _isVisible;

		public string Texture { get; private set; }

		public float Size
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
					_native.Width = _native.Height = value;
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

		internal BillboardIcon(Map map, string texture)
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
					world.DestroyBillboardIcon(_native);
					_native = null;
				}
			});
		}

		public void InitializeOpenGlResources()
		{
			_map.Invoke(() =>
			{
				_native = _map.World.CreateBillboardIcon(Texture);
				_native.Width = _native.Height = Size;
				// The native billboard is shown only when the stored location is valid and the
				// icon is marked visible.
				_native.IsVisible = Location.IsValid && IsVisible;
				_native.Location = Location;
			});
		}
	}
}
