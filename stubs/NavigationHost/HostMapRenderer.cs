// Part of the console stand-in for the phone (see Program.cs): the map renderer (the Mapbox map
// view can't be had). It draws nothing. It keeps the camera the map view asks for (centre, zoom,
// heading, tilt) and the annotations it adds, loads the style the view names and the tiles
// around the camera from the tile server (through the app's resource manager, as the renderer
// asks the app to rewrite its geostream:// addresses), hands each download to the app as a data
// task, and keeps them in the offline cache database the app reads (tiles and resources tables).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using LanguageExt;
using Newtonsoft.Json.Linq;
using SQLite;
using Xamarin.Forms;
using Zennetia.GeoBase;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Mapping.Annotations;
using Zennetia.Navigation.Views;
using static LanguageExt.Prelude;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Zennetia.NavigationHost
{
    public class HostMapRenderer : INavWorld, IAnnotationFactory
    {
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        const double MaxZoom = 20;
        const double MinZoom = 0;

        readonly MapboxMap _view;
        readonly IMapResourceManager _resources;
        readonly string _cachePath;
        readonly ConcurrentDictionary<Guid, IMapAnnotation> _annotations = new ConcurrentDictionary<Guid, IMapAnnotation>();
        readonly object _lock = new object();
        readonly List<string> _tileTemplates = new List<string>();
        bool _styleLoaded;

        HostMapRenderer(MapboxMap view, IMapResourceManager resources, string cachePath)
        {
            _view = view;
            _resources = resources;
            _cachePath = cachePath;
            CreateCache();
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(MapboxMap.StyleUrl)) SetStyleUrl(view.StyleUrl);
                else if (e.PropertyName == nameof(MapboxMap.Center)) LoadTiles();
            };
            if (!string.IsNullOrEmpty(view.StyleUrl)) SetStyleUrl(view.StyleUrl);
        }

        /// <summary>Gives each map view on the page a renderer (once) and starts it drawing.</summary>
        public static void Attach(Page page, string storageFolder)
        {
            if (page == null) return;
            foreach (var map in ScreenPrinter.Views(page).OfType<MapboxMap>().Where(m => m.World.IsNone))
            {
                var resources = TinyIoC.TinyIoCContainer.Current.Resolve<IMapResourceManager>();
                map.World = Some<INavWorld>(new HostMapRenderer(map, resources, Path.Combine(storageFolder, "mbgl-offline.db")));
                map.IsRendering = true;
            }
        }

        /// <summary>The camera: where it looks and how near.</summary>
        public LatLon Center { get; private set; } = LatLon.Empty;

        public double ZoomLevel { get; private set; } = 15;

        public IReadOnlyList<string> TileTemplates
        {
            get { lock (_lock) return _tileTemplates.ToList(); }
        }

        public IReadOnlyCollection<IMapAnnotation> Annotations => _annotations.Values.ToList();

        double Width => _view.Width > 0 ? _view.Width : 400;

        double Height => _view.Height > 0 ? _view.Height : 600;

        LatLon CameraCenter => _view.Center.IsValid ? _view.Center : Center;

        // Web Mercator: 256 pixels a tile.
        static double WorldPixels(double zoom) => 256 * Math.Pow(2, zoom);

        static Point Project(LatLon location, double zoom)
        {
            var size = WorldPixels(zoom);
            var sin = Math.Sin(location.Lat * Math.PI / 180);
            return new Point((location.Lon + 180) / 360 * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
        }

        static LatLon Unproject(Point pixel, double zoom)
        {
            var size = WorldPixels(zoom);
            var lon = pixel.X / size * 360 - 180;
            var n = Math.PI - 2 * Math.PI * pixel.Y / size;
            return new LatLon(180 / Math.PI * Math.Atan(Math.Sinh(n)), lon);
        }

        public Point LatLonToPoint(LatLon location)
        {
            var center = Project(CameraCenter, ZoomLevel);
            var point = Project(location, ZoomLevel);
            return new Point(point.X - center.X + Width / 2, point.Y - center.Y + Height / 2);
        }

        public LatLon PointToLatLon(Point point)
        {
            var center = Project(CameraCenter.IsValid ? CameraCenter : new LatLon(0, 0), ZoomLevel);
            return Unproject(new Point(center.X + point.X - Width / 2, center.Y + point.Y - Height / 2), ZoomLevel);
        }

        public Guid AddAnnotation(IAnnotationArgs annotationArgs)
        {
            var annotation = Create(annotationArgs);
            annotation.Add();
            _annotations[annotation.Id] = annotation;
            return annotation.Id;
        }

        public Guid AddAnnotationBelow(IAnnotationArgs annotationArgs, IMapAnnotation sibling)
        {
            var annotation = Create(annotationArgs);
            annotation.AddBelow(sibling);
            _annotations[annotation.Id] = annotation;
            return annotation.Id;
        }

        public Guid AddAnnotationAbove(IAnnotationArgs annotationArgs, IMapAnnotation sibling)
        {
            var annotation = Create(annotationArgs);
            annotation.AddAbove(sibling);
            _annotations[annotation.Id] = annotation;
            return annotation.Id;
        }

        IMapAnnotation Create(IAnnotationArgs args)
        {
            switch (args)
            {
                case ImgAnnotationArgs image: return new ImgMapAnnotation(image, this);
                case PolylineAnnotationArgs line: return new PolylineMapAnnotation(line, this);
                case PolygonAnnotationArgs polygon: return new PolygonMapAnnotation(polygon, this);
                default: throw new ArgumentException($"No annotation of {args.GetType().Name}.");
            }
        }

        public void RemoveAnnotation(Guid id)
        {
            if (_annotations.TryRemove(id, out var annotation)) annotation.Dispose();
        }

        public IMapAnnotation GetAnnotation(Guid id) => _annotations.TryGetValue(id, out var annotation) ? annotation : null;

        public IMapAnnotation GetFirstAnnotation(Type type) => _annotations.Values.FirstOrDefault(type.IsInstanceOfType);

        public IMapAnnotation GetLastAnnotation(Type type) => _annotations.Values.LastOrDefault(type.IsInstanceOfType);

        public void ZoomIn() => SetZoomLevel(ZoomLevel + 1);

        public void ZoomOut() => SetZoomLevel(ZoomLevel - 1);

        public double MaxZoomLevel() => MaxZoom;

        public double MinZoomLevel() => MinZoom;

        public void SetZoomLevel(double zoomLevel)
        {
            ZoomLevel = Math.Max(MinZoom, Math.Min(MaxZoom, zoomLevel));
            LoadTiles();
        }

        /// <summary>The camera looks at the box's centre, as near as still shows all of it.</summary>
        public LatLon ZoomTo(BoundingBox boundingBox, double tilt, double heading)
        {
            Center = boundingBox.Center;
            var zoom = MaxZoom;
            while (zoom > MinZoom)
            {
                var a = Project(boundingBox.TopLeft, zoom);
                var b = Project(boundingBox.BottomRight, zoom);
                if (Math.Abs(a.X - b.X) <= Width && Math.Abs(a.Y - b.Y) <= Height) break;
                zoom--;
            }
            SetZoomLevel(zoom);
            return Center;
        }

        public Option<ImgMapAnnotation> GetVehicleMarker() =>
            Optional(_annotations.Values.OfType<ImgMapAnnotation>().FirstOrDefault(a => a.Tag == AnnotationTag.Vehicle));

        public LatLon GetCenter() => CameraCenter;

        public double GetHeading() => _view.Heading;

        /// <summary>Loads the style: the tile sources it names; then the tiles around the camera.</summary>
        public void SetStyleUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            try
            {
                var address = _resources.TransformUrl(ResourceKind.Style, url);
                var style = Download(address);
                Store("INSERT INTO resources (url, kind, data, compressed) VALUES (?, ?, ?, 0)", url, (int)ResourceKind.Style, style);
                var templates = JObject.Parse(System.Text.Encoding.UTF8.GetString(style))["sources"]?.Children<JProperty>()
                    .SelectMany(source => source.Value["tiles"]?.Values<string>() ?? Enumerable.Empty<string>()).ToList() ?? new List<string>();
                lock (_lock)
                {
                    _tileTemplates.Clear();
                    _tileTemplates.AddRange(templates);
                    _styleLoaded = true;
                }
                LoadTiles();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[map: the style {url} was not had: {e.Message}]");
            }
        }

        /// <summary>The tiles the camera sees (the one at its centre and those about it), each once.</summary>
        void LoadTiles()
        {
            var center = CameraCenter;
            if (!center.IsValid || !IsStyleLoaded()) return;
            var zoom = (int)Math.Round(ZoomLevel);
            var pixel = Project(center, zoom);
            var (cx, cy) = ((int)(pixel.X / 256), (int)(pixel.Y / 256));
            foreach (var template in TileTemplates)
                for (var x = cx - 1; x <= cx + 1; x++)
                    for (var y = cy - 1; y <= cy + 1; y++)
                        LoadTile(template, zoom, x, y);
        }

        void LoadTile(string template, int zoom, int x, int y)
        {
            using (var cache = new SQLiteConnection(_cachePath))
            {
                if (cache.ExecuteScalar<int>("SELECT count(*) FROM tiles WHERE url_template = ? AND z = ? AND x = ? AND y = ?", template, zoom, x, y) > 0) return;
            }
            var url = template.Replace("{z}", zoom.ToString()).Replace("{x}", x.ToString()).Replace("{y}", y.ToString());
            try
            {
                var data = Download(_resources.TransformUrl(ResourceKind.Tile, url));
                Store("INSERT INTO tiles (url_template, pixel_ratio, z, x, y, data, compressed) VALUES (?, 1, ?, ?, ?, ?, 0)", template, zoom, x, y, data);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[map: the tile {zoom}/{x}/{y} was not had: {e.Message}]");
            }
        }

        /// <summary>Each download is handed to the app as a data task, whose monitor reports the request's status.</summary>
        byte[] Download(string url)
        {
            var task = new DataTask { Url = url };
            try
            {
                var response = Http.GetAsync(url).Result;
                task.ResponseCode = (int)response.StatusCode;
                var data = response.Content.ReadAsByteArrayAsync().Result;
                task.DataSize = data.Length;
                response.EnsureSuccessStatusCode();
                return data;
            }
            catch (Exception e) when (task.ResponseCode == 0)
            {
                task.Error = e.InnerException?.Message ?? e.Message;
                throw;
            }
            finally
            {
                task.IsCompleted = true;
                _view.EventBus.Post(task);
            }
        }

        /// <summary>A download as the renderer reports it: an HTTP answer of any status, or the error that stopped it.</summary>
        class DataTask : IDataTask
        {
            public Guid Id { get; } = Guid.NewGuid();

            public string Url { get; set; }

            public bool IsCompleted { get; set; }

            public DateTime StartTime { get; } = DateTime.UtcNow;

            public string Error { get; set; }

            public int ResponseCode { get; set; }

            public long DataSize { get; set; }
        }

        void CreateCache()
        {
            using (var cache = new SQLiteConnection(_cachePath))
            {
                cache.Execute("CREATE TABLE IF NOT EXISTS tiles (id INTEGER PRIMARY KEY AUTOINCREMENT, url_template TEXT NOT NULL, pixel_ratio INTEGER NOT NULL, z INTEGER NOT NULL, x INTEGER NOT NULL, y INTEGER NOT NULL, data BLOB, compressed INTEGER NOT NULL DEFAULT 0)");
                cache.Execute("CREATE TABLE IF NOT EXISTS resources (id INTEGER PRIMARY KEY AUTOINCREMENT, url TEXT NOT NULL, kind INTEGER NOT NULL, data BLOB, compressed INTEGER NOT NULL DEFAULT 0)");
                cache.Execute("CREATE TABLE IF NOT EXISTS regions (id INTEGER PRIMARY KEY AUTOINCREMENT, definition TEXT, description BLOB)");
                cache.Execute("CREATE TABLE IF NOT EXISTS region_tiles (region_id INTEGER, tile_id INTEGER)");
                cache.Execute("CREATE TABLE IF NOT EXISTS region_resources (region_id INTEGER, resource_id INTEGER)");
            }
        }

        void Store(string sql, params object[] args)
        {
            lock (_lock)
            {
                using (var cache = new SQLiteConnection(_cachePath)) cache.Execute(sql, args);
            }
        }

        /// <summary>Traffic would be read off the drawn traffic layer; nothing is drawn here.</summary>
        public ImmutableList<Traffic> QueryTrafficInfo(LatLon[] points, string roadName = "") => ImmutableList<Traffic>.Empty;

        public ImmutableList<Traffic> QueryTrafficInfo(LatLon point, string roadName = "") => ImmutableList<Traffic>.Empty;

        public ImmutableList<Traffic> QueryTrafficInfo(Rectangle box, string roadName = "") => ImmutableList<Traffic>.Empty;

        public bool IsStyleLoaded()
        {
            lock (_lock) return _styleLoaded;
        }

        public IImgLayer CreateImgLayer(ImgAnnotationArgs annotationArgs) => new Layer();

        public IPolygonLayer CreatePolygonLayer(PolygonAnnotationArgs annotationArgs) => new Layer();

        public IPolylineLayer CreatePolylineLayer(PolylineAnnotationArgs annotationArgs) => new Layer();

        public void Dispose()
        {
            foreach (var id in _annotations.Keys.ToList()) RemoveAnnotation(id);
        }

        /// <summary>A drawn layer: only whether it is on the map.</summary>
        class Layer : IImgLayer, IPolygonLayer, IPolylineLayer
        {
            public string Id { get; } = Guid.NewGuid().ToString("N");

            public bool IsAdded { get; private set; }

            public void RaiseToTop() { }

            public void Add() => IsAdded = true;

            public void AddBelow(IMapLayer sibling) => IsAdded = true;

            public void AddAbove(IMapLayer sibling) => IsAdded = true;

            public void AddBelowLabels() => IsAdded = true;

            public void AddBelowTrafficLayer() => IsAdded = true;

            public void AddAboveTrafficLayer() => IsAdded = true;

            public void Create() { }

            public void Remove() => IsAdded = false;

            public void Update(LatLon location, double bearing) { }

            public void Dispose() => IsAdded = false;
        }
    }
}
