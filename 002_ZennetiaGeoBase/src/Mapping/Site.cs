/*
 * Draws one site on the map: a yard given as a polygon or a circle, entry and departure paths,
 * gate icons and a billboard icon at the site's location. The constructor copies its inputs into
 * arrays and builds the native objects at once. Every native call is passed as a callback, taking
 * the world, to the map's Invoke. DestroyOpenGlResources releases those objects, and
 * InitializeOpenGlResources can build them again from the kept arrays.
 */
namespace Zennetia.GeoBase.Mapping
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OpenGL;

    public class Site : IOpenGLDrawable
    {
        private readonly Map _map;
        /// <summary>
        /// The native yard object and billboard icon, null after DestroyOpenGlResources until
        /// InitializeOpenGlResources runs again.
        /// </summary>
        private OpenGL.Site _native;
        private OpenGL.BillboardIcon _siteIcon;
        private IconImage _entryGate;
        private readonly bool _isCircle;
        private readonly double _radiusMeters;
        private readonly LatLon _location;
        private readonly LatLon[] _yard;
        private readonly LatLon[] _gates;
        private readonly LatLon[][] _entryPaths;
        private readonly LatLon[][] _departurePaths;
        private bool _arePathsVisible = true;
        private static readonly Color AccessPath = new Color(180645887);
        private static readonly Color DepartureYardFill = new Color(4287779447);
        private static readonly Color DepartureYardOutline = new Color(4287779583);
        private static readonly Color DestinationYardFill = new Color(4149365879);
        private static readonly Color DestinationYardOutline = new Color(4149366015);

        /// <summary>
        /// Picks the icon texture and the yard colours, but is read only in
        /// InitializeOpenGlResources, so a later change shows only after the resources are rebuilt.
        /// </summary>
        public bool IsCurrentDestination { get; set; } = true;

        internal Site(Map map, LatLon location, IList<LatLon> gates, IEnumerable<IList<LatLon>> entryPaths,
            IEnumerable<IList<LatLon>> departurePaths, bool isCircle, double radiusMeters = 0, IList<LatLon> yard = null)
        {
            _map = map;
            _location = location;
            // Inputs are copied into arrays, so later changes to the caller's lists do not reach
            // this site. A null yard becomes an empty array, which only non-circle sites use.
            _entryPaths = entryPaths.Select(path => path.ToArray()).ToArray();
            _departurePaths = departurePaths.Select(path => path.ToArray()).ToArray();
            _isCircle = isCircle;
            _radiusMeters = radiusMeters;
            _yard = yard != null ? yard.ToArray() : new LatLon[0];
            _gates = gates.ToArray();

            InitializeOpenGlResources();
        }

        public bool ArePathsVisible
        {
            get => _arePathsVisible;
            // The field is set inside the callback, so the getter keeps returning the old value
            // until the map runs that callback.
            set => _map.Invoke(world =>
            {
                _arePathsVisible = value;
                _native.EntryPathVisibility = value;
                _native.DeparturePathVisibility = value;
            });
        }

        /// <summary>
        /// The native objects are nulled after destruction, so a repeated call skips them and
        /// InitializeOpenGlResources can create fresh ones.
        /// </summary>
        public void DestroyOpenGlResources()
        {
            _map.Invoke(world =>
            {
                _entryGate.Delete();
                if (_native != null)
                {
                    world.DestroySite(_native); 
                    _native = null;
                }
                if (_siteIcon != null)
                {
                    world.DestroyBillboardIcon(_siteIcon); 
                    _siteIcon = null;
                }
            });
        }

        public void InitializeOpenGlResources()
        {
            _map.Invoke(world =>
            {
                _native = world.CreateSite();
                // A new gate image is made on every initialisation and shared by all gates, at 20
                // by 20.
                _entryGate = new IconImage(IconImage.Create("textures/entry_gate"));
                _entryGate.Width = _entryGate.Height = 20;
                if (_isCircle)
                {
                    _native.SetCircle(_location, _radiusMeters);
                }
                else
                {
                    // A polygon yard's vertices go in as given; GetHeadingForGate looks for the
                    // gates among these same points.
                    _native.Geometry = _yard;
                }
                foreach (var path in _entryPaths)
                {
                    _native.AddEntryPaths(path);
                }
                foreach (var path in _departurePaths)
                {
                    _native.AddDeparturePaths(path);
                }
                _native.BorderWidth = 3;
                _native.EntryPathVisibility = _arePathsVisible;
                _native.DeparturePathVisibility = _arePathsVisible;
                _native.StreetWidth = 3;
                _native.StreetOutlineWidth = 5;
                _siteIcon = world.CreateBillboardIcon(IsCurrentDestination ? "textures/destination_site" : "textures/departure_site");
                _siteIcon.Location = _location;
                _siteIcon.Width = _siteIcon.Height = 25;

                _native.FillColor = IsCurrentDestination ? DestinationYardFill : DepartureYardFill;
                _native.BorderColor = IsCurrentDestination ? DestinationYardOutline : DepartureYardOutline;
                _native.EntryPathColor = AccessPath;
                _native.EntryPathBackgroundColor = AccessPath;
                _native.DeparturePathColor = AccessPath;
                _native.DeparturePathBackgroundColor = AccessPath;

                // Each gate is rotated by its computed heading; a gate matching no yard vertex
                // makes GetHeadingForGate throw inside this callback.
                foreach (var gate in _gates)
                {
                    _native.AddGateWithHeading(_entryGate, gate, GetHeadingForGate(gate));
                }
            });
        }

        /// <summary>
        /// For a circle, the gate uses the heading from the centre to the gate. For a polygon, the
        /// gate must equal a yard vertex, and its neighbouring vertices (wrapping at either end)
        /// give the incoming and outgoing edge headings.
        /// </summary>
        private double GetHeadingForGate(LatLon location)
        {
            if (_isCircle)
            {
                return MathUtil.GetHeading(_location, location);
            }

            for (var i = 0; i < _yard.Length; i++)
            {
                if (_yard[i] == location)
                {
                    LatLon prev, current, next;
                    if (i == 0)
                    {
                        prev = _yard.Last();
                        next = _yard[1];
                    }
                    else if (i == _yard.Length - 1)
                    {
                        prev = _yard[_yard.Length - 2];
                        next = _yard[0];
                    }
                    else
                    {
                        prev = _yard[i - 1];
                        next = _yard[i + 1];
                    }
                    current = _yard[i];
                    var fromPrev = MathUtil.GetHeading(prev, current);
                    var toNext = MathUtil.GetHeading(current, next);
                    // This averages the two edge headings, e.g. with 0 and 90 it gives 45 + 90 =
                    // 135. The difference is taken the short way round, so headings that straddle
                    // the 0/360 seam average to the correct side.
                    var delta = ((toNext - fromPrev) % 360 + 540) % 360 - 180;
                    // C#'s % keeps the sign of the left operand, hence the +540 before the second
                    // %. With fromPrev 350 and toNext 10: -340 % 360 is -340, +540 gives 200, %
                    // 360 gives 200, and -180 gives 20. The result, 350 + 10 + 90 = 450, is not
                    // reduced into 0–360.
                    return fromPrev + delta / 2 + 90; // direction that the gate is facing (angle assumes that 0 is in the direction of the Y+ axis, but it is CW)
                }
            }

            // Reached when no yard vertex equals the gate, which includes every gate of a polygon
            // site with an empty yard.
            throw new Exception(string.Format("Gate {0} does not sit on any of the yard points", location));
        }
    }
}
