using System;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// A GPS that reports a place it is given (the device's location source, or the location set
    /// for route planning), standing still, once a second while powered up. No place: no fix.
    /// </summary>
    public class FixedLocationGps : IGps, IDisposable
    {
        readonly Func<LatLon> _location;
        Timer _timer;

        public FixedLocationGps(Func<LatLon> location)
        {
            _location = location;
        }

        public Position Position
        {
            get
            {
                var location = _location();
                return new Position
                {
                    location = location,
                    speed = 0,
                    units = SpeedUnit.MilesPerHour,
                    heading = 0,
                    time = DateTime.UtcNow,
                    TickCount = Environment.TickCount,
                    quality = new GpsQuality
                    {
                        indicators = GpsQualityIndicators.Mode,
                        Mode = location.IsValid ? GpsFixType.FixType3d : GpsFixType.FixNone,
                    },
                };
            }
        }

        public bool PoweredUp => _timer != null;

        public event EventHandler Update;

        public event Action<Exception> GPSException
        {
            add { }
            remove { }
        }

        public void PowerUp()
        {
            if (_timer == null) _timer = new Timer(_ => Update?.Invoke(this, EventArgs.Empty), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        public void PowerDown()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose() => PowerDown();
    }
}
