/*
 * Exposes a Xamarin Geolocator as an IGps. Each position change becomes a Position with speed in
 * kilometers per hour, a fix mode derived from reported accuracy and a running position number,
 * after which Update is raised. A one-second timer, restarted on every fix, also raises Update
 * when fixes stop, so listeners keep reading Position. Locking on the instance guards the current
 * position between the geolocator callback and readers.
 */
using System;
using System.Threading;
using Zennetia.GeoBase.Internationalization;
using Xamarin.Geolocation;
using Android.Content;

namespace Zennetia.GeoBase.Navigation
{
    public class XamarinGps : IGps
    {
        #region Member Variables

        private const int UpdateIntervalMilSecs = 1000;
        private  Geolocator _geoLocator;
        private int _posnum;
         private Timer _timer;
        private Position _currentPosition;

        #endregion

        #region Properties

        public double ThreeDFixDistance { get; set; }   // Distance for how to know if we have 3d fix based on accuracy in meters
        public double TwoDFixDistance { get; set; }     // Distance for how to know if we have 2d fix based on accuracy in meters

        #endregion

        public XamarinGps(Context context)
        {
            Initialize(new Geolocator(context));
        }

        #region Setup

        private  void Initialize(Geolocator locator)
        {
            ThreeDFixDistance = 100;
            TwoDFixDistance = 250;
            _geoLocator = locator;
            // MinTime and MinDistance must be set before PowerUp, which passes them to
            // StartListening.
            locator.DesiredAccuracy = 0;

            _geoLocator.PositionChanged += OnPositionChanged;
            MinTime = UpdateIntervalMilSecs;
            MinDistance = 0;
            // Timer callbacks run on a thread-pool thread and raise Update with the stored
            // position unchanged.
            _timer = new Timer(state =>
            {
                var handler = Update;
                if (handler != null) handler(this, null);
            });
            _timer.Change(UpdateIntervalMilSecs, UpdateIntervalMilSecs);
        }

        #endregion

        #region Power Up / Down
        public void PowerUp()
        {
            // Repeated PowerUp calls do nothing while powered, whereas PowerDown always stops the
            // geolocator.
            if (!PoweredUp)
            {
                _geoLocator.StartListening(MinTime, MinDistance, true);
                PoweredUp = true;
            }
        }

        public void PowerDown()
        {
            _geoLocator.StopListening();
            PoweredUp = false;
        }

        public bool PoweredUp { get; private set; }

        #endregion

        public Position Position
        {
            get
            {
                lock (this)
                {
                    return _currentPosition;
                }
            }
        }

        public event EventHandler Update;
        public event Action<Exception> GPSException { add { } remove { } } // Ignored

        public int MinTime { get; set; }
        public double MinDistance { get; set; }

        private void OnPositionChanged(object sender, PositionEventArgs e)
        {
            // Pushes the next timer tick a full interval past this fix, so timer updates appear
            // only after a second without fixes.
            _timer.Change(UpdateIntervalMilSecs, UpdateIntervalMilSecs);
            EventHandler handler;
            lock (this)
            {
                // A heading of exactly 0 is stored as double.MaxValue. With the default
                // thresholds, accuracy of 80 meters gives a 3D fix, 200 a 2D fix, and 300 no fix.
                _currentPosition = new Position
                {
                    location = new LatLon(e.Position.Latitude, e.Position.Longitude),
                    heading = e.Position.Heading == 0 ? double.MaxValue : e.Position.Heading ,
                    HorizontalAccuracy = e.Position.Accuracy,
                    TickCount = Environment.TickCount,
                    time = e.Position.Timestamp.DateTime,
                    units = SpeedUnit.KilometersPerHour,
                    speed = MathUtil.ConvertUnits(e.Position.Speed, SpeedUnit.MetersPerSecond, SpeedUnit.KilometersPerHour),
                    quality = new GpsQuality { NumSats = 1, Mode =  
                        (e.Position.Accuracy <= ThreeDFixDistance ? GpsFixType.FixType3d :  
                        (e.Position.Accuracy <= TwoDFixDistance ? GpsFixType.FixType2d : GpsFixType.FixNone)) 
                    },
                    PositionNumber = _posnum++
                };
            }
            // Raised after the lock is released, so handlers that read Position do not run while
            // it is held.
            handler = Update;
            if (handler != null) handler(this, null);
        }
    }
}
