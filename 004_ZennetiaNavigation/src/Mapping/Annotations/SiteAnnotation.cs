using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Colors;

namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>
    /// A site on the map: its yard, the paths into and out of it, its gates and its icon, as
    /// annotations of the world. Disposing it removes them.
    /// </summary>
    public abstract class SiteAnnotation : IDisposable
    {
        readonly string _textureIconName;
        readonly IColorSchemeService _colorSchemeService;
        readonly INavWorld _world;
        readonly bool _isCurrentDestination;
        readonly LatLon _location;
        readonly IList<LatLon> _gates;
        readonly IEnumerable<IList<LatLon>> _entryPaths;
        readonly IEnumerable<IList<LatLon>> _departurePaths;
        /// <summary>
        /// Ids from AddAnnotation, kept so Dispose can remove exactly what Create added.
        /// </summary>
        readonly List<Guid> _annotations = new List<Guid>();

        protected SiteAnnotation(string textureIconName, IColorSchemeService colorSchemeService, INavWorld world,
            bool isCurrentDestination, LatLon location, IList<LatLon> gates, IEnumerable<IList<LatLon>> entryPaths,
            IEnumerable<IList<LatLon>> departurePaths)
        {
            _textureIconName = textureIconName;
            _colorSchemeService = colorSchemeService;
            _world = world;
            _isCurrentDestination = isCurrentDestination;
            _location = location;
            // Null gates or paths count as none.
            _gates = gates ?? new List<LatLon>();
            _entryPaths = entryPaths ?? Enumerable.Empty<IList<LatLon>>();
            _departurePaths = departurePaths ?? Enumerable.Empty<IList<LatLon>>();
        }

        /// <summary>The outline of the yard.</summary>
        protected abstract LatLon[] YardOutline();

        /// <summary>
        /// Each call adds a full set and records its ids. Dispose removes every set recorded.
        /// </summary>
        public void Create()
        {
            // The scheme is read once, so later scheme changes do not reach these annotations
            // until they are made again.
            var scheme = _colorSchemeService.CurrentScheme;
            // The current destination and a departure differ only in colours and the icon's tag.
            // The 0.4 fill lets the map show through the yard.
            _annotations.Add(_world.AddAnnotation(new PolygonAnnotationArgs
            {
                Tag = AnnotationTag.Yard,
                Points = YardOutline(),
                FillColor = _isCurrentDestination ? scheme.DestinationYard : scheme.DepartureYard,
                OutlineColor = _isCurrentDestination ? scheme.DestinationYardOutline : scheme.DepartureYardOutline,
                FillOpacity = 0.4,
            }));
            // Entry and departure paths are drawn alike. A path of fewer than two points cannot
            // make a line and is skipped.
            foreach (var path in _entryPaths.Concat(_departurePaths).Where(p => p.Count > 1))
            {
                _annotations.Add(_world.AddAnnotation(new PolylineAnnotationArgs
                {
                    Tag = AnnotationTag.AccessPath,
                    Points = path,
                    Color = scheme.AccessPath,
                    LineWidth = 4,
                }));
            }
            foreach (var gate in _gates)
            {
                // Gates get a fixed 16-size icon, smaller than the site's 30.
                _annotations.Add(_world.AddAnnotation(new ImgAnnotationArgs { Tag = AnnotationTag.Gate, IconName = "textures/gate.png", Position = gate, Size = 16 }));
            }
            _annotations.Add(_world.AddAnnotation(new ImgAnnotationArgs
            {
                Tag = _isCurrentDestination ? AnnotationTag.Destination : AnnotationTag.PushPin,
                IconName = _textureIconName,
                Position = _location,
                Size = 30,
            }));
        }

        public void Dispose()
        {
            // Cleared so a second Dispose removes nothing.
            foreach (var id in _annotations) _world.RemoveAnnotation(id);
            _annotations.Clear();
        }
    }

    /// <summary>A site whose yard is a circle about its position.</summary>
    public class CircleSiteAnnotation : SiteAnnotation
    {
        /// <summary>
        /// 36 points: one every 10 degrees.
        /// </summary>
        const int OutlinePoints = 36;

        /// <summary>
        /// Kept here as well, since the base class's copy is private.
        /// </summary>
        readonly LatLon _location;
        readonly double _radiusMeters;

        public CircleSiteAnnotation(string textureIconName, IColorSchemeService colorSchemeService, INavWorld world,
            bool isCurrentDestination, LatLon location, double radiusMeters, IList<LatLon> gates,
            IEnumerable<IList<LatLon>> entryPaths, IEnumerable<IList<LatLon>> departurePaths)
            : base(textureIconName, colorSchemeService, world, isCurrentDestination, location, gates, entryPaths, departurePaths)
        {
            _location = location;
            _radiusMeters = radiusMeters;
        }

        protected override LatLon[] YardOutline()
        {
            // 37 points: i = 36 gives bearing 0 again, closing the ring. The bearings run 0, 10,
            // ..., 350, 0.
            return Enumerable.Range(0, OutlinePoints + 1)
                .Select(i => MathUtil.MoveAhead(_location, 360.0 * (i % OutlinePoints) / OutlinePoints, _radiusMeters, DistanceUnit.METERS))
                .ToArray();
        }
    }

    /// <summary>A site whose yard is a polygon.</summary>
    public class PolygonSiteAnnotation : SiteAnnotation
    {
        readonly IList<LatLon> _yard;

        public PolygonSiteAnnotation(string textureIconName, IColorSchemeService colorSchemeService, INavWorld world,
            bool isCurrentDestination, LatLon location, IList<LatLon> yard, IList<LatLon> gates,
            IEnumerable<IList<LatLon>> entryPaths, IEnumerable<IList<LatLon>> departurePaths)
            : base(textureIconName, colorSchemeService, world, isCurrentDestination, location, gates, entryPaths, departurePaths)
        {
            _yard = yard;
        }

        /// <summary>
        /// The list is held, not copied, so changes to it before Create show in the outline. It is
        /// drawn as given, with no closing point added.
        /// </summary>
        protected override LatLon[] YardOutline() => _yard.ToArray();
    }
}
