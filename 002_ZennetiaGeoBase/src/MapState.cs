/*
 * Holds the view settings of one map (center, zoom range and zoom, perspective, style, size and
 * tile parameters) and raises PropertyChanged when most of them change. Each notifying setter
 * stores the value and raises the event only when the new value differs from the old one. The
 * three zoom setters clamp against each other, so MinZoom and MaxZoom bound Zoom. The copy
 * constructor duplicates the center, size, style-parameter dictionary and zoom array, while Clone
 * shares them. Equals compares most fields by value, treating a null style as the default style.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System;

namespace Zennetia.GeoBase
{
	class MapState : INotifyPropertyChanged
	{
		#region Legacy Constancts

		/// <summary>
		/// These refer to the arrays held in MappingConstants; the default constructor assigns
		/// LegacyZoomLevels to _zooms by reference.
		/// </summary>
		internal static readonly int[] LegacyZoomLevels = MappingConstants.LegacyZoomLevels;
		
		internal static readonly int[] GeoStreamPreferredZoomLevels = MappingConstants.GeoStreamPreferredZoomLevels;

		#endregion

		/// <summary>
		/// Upper bound applied by the MaxZoom setter and the initial value of both MaxZoom and
		/// Zoom.
		/// </summary>
		internal const double DefaultMaxZoomLimit = 18000;
		/// <summary>
		/// Lower bound applied by the MinZoom setter.
		/// </summary>
		internal const double DefaultMinZoomLimit = 0.001;

		/// <summary>
		/// Default for _clipBorderPixels.
		/// </summary>
		internal const int AntiAliasPix = 50;
		internal const int DefaultTilesPerSupertile = 4;

		#region Logical Backings

		private HighPrecisionLatLon _highPrecisionCenter;

		private MapPerspective _perspective;

		private MapQuality _mapQuality;

		private MapStyle _style;

		private Size _size;

		private bool _projected;
		private bool _renderLabels;
		private bool _satellite;

		private double _heading;

		private double _maxZoom;

		private double _minZoom;

		private double _zoom;

		private string _satelliteLayerName;

		private int _displayScale;

		/// <summary>
		/// Null until assigned; the copy constructor copies its entries into a new dictionary.
		/// </summary>
		private Dictionary<string, float> _mapStyleParameters;

		private int _repositoryHash;

		private bool _isTileMapper;

		private int _clipBorderPixels;

		#region Tile Parameters

		int _zoomLevel;

		int _tilesPerSuperTile;

		int _tileSize;

		private int[] _zooms;

		#endregion

		private bool _isVector;
		
		#endregion

		/// <summary>
		/// This property and the next three store the value directly and raise no PropertyChanged.
		/// </summary>
		internal Dictionary<string, float> MapStyleParameters {
			get {
				return _mapStyleParameters;
			}
		
			set {
				_mapStyleParameters = value;
			}
		}

		internal int RepositoryHash {
			get {
				return _repositoryHash;
			}
		
			set {
				_repositoryHash = value;
			}
		}

		internal bool IsTileMapper {
			get {
				return _isTileMapper;
			}

			set {
				_isTileMapper = value;
			}
		}

		internal int ClipBorderPixels {
			get {
				return _clipBorderPixels;
			}

			set {
				_clipBorderPixels = value;
			}
		}

		internal LatLon Center
		{
			get
			{
				return HighPrecisionCenter.LatLon;
			}

			set
			{
				// Wraps the plain coordinate, so the change check and notification in
				// HighPrecisionCenter also apply here.
				HighPrecisionCenter = new HighPrecisionLatLon(value);
			}
		}

		internal HighPrecisionLatLon HighPrecisionCenter {
			get {
				return _highPrecisionCenter;
			}

			set {
				// EqualsNoZ decides whether this is a change; a value it reports as equal is not
				// stored at all. Listeners are notified as "Center", not "HighPrecisionCenter".
				if (!_highPrecisionCenter.EqualsNoZ(value)) {
					_highPrecisionCenter = value;

					NotifyPropertyChanged("Center");
				}
			}
		}

		internal MapPerspective Perspective {
			get {
				return _perspective;
			}

			set {
				if (_perspective != value) {
					_perspective = value;

					NotifyPropertyChanged("Perspective");
				}
			}
		}

		internal MapQuality MapQuality {
			get {
				return _mapQuality;
			}

			set {
				if (_mapQuality != value) {
					_mapQuality = value;

					NotifyPropertyChanged("MapQuality");
				}
			}
		}

		internal MapStyle Style {
			get {
				return _style;
			}

			set {
				if (_style != value) {
					_style = value;

					NotifyPropertyChanged("Style");
				}
			}
		}

		internal Size Size {
			get {
				return _size;
			}

			set {
				if (_size != value) {
					_size = value;

					NotifyPropertyChanged("Size");
				}
			}
		}

		internal bool Projected {
			get {
				return _projected;
			}

			set {
				if (_projected != value) {
					_projected = value;

					NotifyPropertyChanged("Projected");
				}
			}
		}

		internal bool RenderLabels {
			get {
				return _renderLabels;
			}

			set {
				if (_renderLabels != value) {
					_renderLabels = value;

					NotifyPropertyChanged("RenderLabels");
				}
			}
		}

		internal double Heading {
			get {
				return _heading;
			}

			set {
				if (_heading != value) {
					_heading = value;

					NotifyPropertyChanged("Heading");
				}
			}
		}

		internal double MaxZoom {
			get {
				return _maxZoom;
			}

			set {
				// Clamped to [MinZoom, DefaultMaxZoomLimit]; with MinZoom 5, assigning 2 stores 5.
				// Zoom is not re-clamped when the limit moves.
				double newVal = MathUtil.Clamp(value, _minZoom, DefaultMaxZoomLimit);

				if (_maxZoom != newVal) {
					_maxZoom = newVal;

					NotifyPropertyChanged("MaxZoom");
				}
			}
		}

		internal double MinZoom {
			get {
				return _minZoom;
			}

			set {
				// Clamped to [DefaultMinZoomLimit, MaxZoom]; with MaxZoom 20, assigning 0 stores
				// 0.001 and assigning 30 stores 20.
				double newVal = MathUtil.Clamp(value, DefaultMinZoomLimit, _maxZoom);

				if (_minZoom != newVal) {
					_minZoom = newVal;

					NotifyPropertyChanged("MinZoom");
				}
			}
		}

		internal double Zoom {
			get {
				return _zoom;
			}

			set {
				// With MinZoom 1 and MaxZoom 18, assigning 25 stores 18; if that equals the
				// current zoom, no event is raised.
				double newVal = MathUtil.Clamp(value, _minZoom, _maxZoom);

				if (_zoom != newVal) {
					_zoom = newVal;

					NotifyPropertyChanged("Zoom");
				}
			}
		}

		internal int DisplayScale {
			get {
				return _displayScale;
			}

			set {
				if (_displayScale != value) {
					_displayScale = value;

					NotifyPropertyChanged("DisplayScale");
				}
			}
		}

		internal int ZoomLevel
		{
			get {
				return _zoomLevel;
			}

			set {
				if (_zoomLevel != value) {
					_zoomLevel = value;

					NotifyPropertyChanged("ZoomLevel");
				}
			}
		}

		internal int TileSize {
			get {
				return _tileSize;
			}

			set {
				if (_tileSize != value) {
					_tileSize = value;

					NotifyPropertyChanged("TileSize");
				}
			}
		}

		internal int[] Zooms {
			get {
				return _zooms;
			}

			set {
				// Reference comparison; changing elements of the current array in place raises no
				// event.
				if (_zooms != value) {
					_zooms = value;

					NotifyPropertyChanged("Zooms");
				}
			}
		}

		internal int TilesPerSuperTile {
			get
			{
				return _tilesPerSuperTile;
			}
			set
			{
				if (_tilesPerSuperTile != value) {
					_tilesPerSuperTile = value;

					NotifyPropertyChanged("TilesPerSuperTile");
				}
			}
		}

		internal bool IsVector
		{
			get {
				return _isVector;
			}

			set {
				if (_isVector != value) {
					_isVector = value;

					NotifyPropertyChanged("IsVector");
				}
			}
		}

		#region Generated Init

		/// <summary>
		/// Fields are set directly so construction raises no events. Limits are set before _zoom,
		/// which starts at the maximum, 18000.
		/// </summary>
		internal MapState()
		{
			_maxZoom = DefaultMaxZoomLimit;
			_minZoom = DefaultMinZoomLimit;

			_zoom = MaxZoom;

			_mapQuality = MapQuality.Perfect;
			_perspective = MapPerspective.TwoD;
			_renderLabels = true;

			_highPrecisionCenter = new HighPrecisionLatLon(40, -99);

			_size = new Size(100, 100);

			_displayScale = 1;

			_mapStyleParameters = null;
			_repositoryHash = 0;

			_isTileMapper = false;
			_clipBorderPixels = AntiAliasPix;

			_zooms = LegacyZoomLevels;

			_tileSize = 0;
			_zoomLevel = 0;
			_tilesPerSuperTile = DefaultTilesPerSupertile;
		}
		
		/// <summary>
		/// The new instance starts with no PropertyChanged subscribers because the event is not
		/// copied.
		/// </summary>
		internal MapState(MapState other) {
			_highPrecisionCenter = new HighPrecisionLatLon(other._highPrecisionCenter);
			_perspective = other._perspective;
			_mapQuality = other._mapQuality;
			_style = other._style;
			// Width comes from the field and Height through the property; both read the same Size.
			_size = new Size(other._size.Width, other.Size.Height);
			_projected = other._projected;
			_renderLabels = other._renderLabels;
			_satellite = other._satellite;
			_heading = other._heading;
			_maxZoom = other._maxZoom;
			_minZoom = other._minZoom;
			_zoom = other._zoom;
			_satelliteLayerName = other._satelliteLayerName;
			_displayScale = other._displayScale;
			_mapStyleParameters = CopyParams(other._mapStyleParameters);
			_repositoryHash = other._repositoryHash;
			_isTileMapper = other._isTileMapper;
			_clipBorderPixels = other._clipBorderPixels;
			_tileSize = other._tileSize;
			_tilesPerSuperTile = other._tilesPerSuperTile;
			// Cloned so that later edits to either array do not affect the other state.
			_zooms = (int[])other._zooms.Clone();
			_zoomLevel = other._zoomLevel;
			_isVector = other._isVector;
		}

		/// <summary>
		/// Returns null for null input; otherwise a new dictionary holding the same keys and
		/// values.
		/// </summary>
		Dictionary<string, float> CopyParams (Dictionary<string, float> other) {
			if (other == null) {
				return other;
			}

			Dictionary<string, float> newThing = new Dictionary<string, float>();

			foreach (var param in other) {
				newThing.Add(param.Key, param.Value);
			}

			return newThing;
		}

		#endregion

		#region Notify Property Changed

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged (String info) {
			// Reads the delegate once, so a subscriber removed between the check and the call
			// cannot make it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion

		/// <summary>
		/// DisplayScale, MapStyleParameters and RepositoryHash are not compared, so states
		/// differing only in those are equal.
		/// </summary>
		public override bool Equals (object obj) {
			if (obj == null) {
				return false;
			} else if (!(obj is MapState)) {
				return false;
			}
			
			var o = obj as MapState;
			var equality = true;
			equality &= _highPrecisionCenter.Equals(o._highPrecisionCenter);
			equality &= _heading.Equals(o._heading);
			equality &= _mapQuality.Equals(o._mapQuality);
			equality &= _maxZoom.Equals(o._maxZoom);
			equality &= _minZoom.Equals(o._minZoom);
			equality &= _perspective.Equals(o._perspective);
			equality &= _projected.Equals(o._projected);
			equality &= _renderLabels.Equals(o._renderLabels);
			equality &= _satellite.Equals(o._satellite);
			equality &= _size.Equals(o._size);
			equality &= _zoom.Equals(o._zoom);
			equality &= _isTileMapper.Equals(o._isTileMapper);
			equality &= _clipBorderPixels.Equals(o._clipBorderPixels);
			equality &= _tileSize.Equals(o._tileSize);
			equality &= _tilesPerSuperTile.Equals(o._tilesPerSuperTile);
			equality &= ArrayUtils.AreEqual(_zooms, o._zooms);
			equality &= _zoomLevel.Equals(o._zoomLevel);
			equality &= _isVector.Equals(o._isVector);

			// Null and empty layer names count as the same; the names themselves are compared only
			// when both are non-empty.
			equality &= string.IsNullOrEmpty(_satelliteLayerName) == string.IsNullOrEmpty(o._satelliteLayerName);
			if (!string.IsNullOrEmpty (_satelliteLayerName) && !string.IsNullOrEmpty(o._satelliteLayerName)) {
				equality &= _satelliteLayerName.Equals(o._satelliteLayerName);
			}


			// A null style is compared as MapStyle.DefaultStyle, and styles match when their
			// SourceHash strings match.
			string uriStyle = (_style ?? MapStyle.DefaultStyle).SourceHash;
			string uriO = (o._style ?? MapStyle.DefaultStyle).SourceHash;

			equality &= uriStyle.Equals(uriO);
			
			return equality;
		}
		
		public override int GetHashCode () {
			return base.GetHashCode ();
		}
		
		public override string ToString () {
			return base.ToString ();
		}
		
		/// <summary>
		/// Shallow copy: the center, style, parameter dictionary and zoom array are shared with
		/// this instance, and the PropertyChanged delegate field is copied too, so the original's
		/// subscribers also receive the clone's events.
		/// </summary>
		internal MapState Clone () {
			return (MapState)MemberwiseClone();
		}
	}
}
