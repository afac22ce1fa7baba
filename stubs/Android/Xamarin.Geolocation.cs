// Plain stand-in for Xamarin.Geolocation (Xamarin.Mobile): the geolocator the GPS adapter
// listens to. There is no location hardware off a device: the geolocator keeps its listening
// state and raises PositionChanged for the fixes it is handed (ReportPosition), while listening.
using System;

namespace Xamarin.Geolocation
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public class Geolocator
    {
        public Geolocator(Android.Content.Context context)
        {
        }

        public double DesiredAccuracy { get; set; }

        public bool IsListening { get; private set; }

        public int MinTime { get; private set; }

        public double MinDistance { get; private set; }

        public bool IncludeHeading { get; private set; }

        public event EventHandler<PositionEventArgs> PositionChanged;

        public void StartListening(int minTime, double minDistance, bool includeHeading)
        {
            if (IsListening) throw new InvalidOperationException("Already listening");
            MinTime = minTime;
            MinDistance = minDistance;
            IncludeHeading = includeHeading;
            IsListening = true;
        }

        public void StopListening() => IsListening = false;

        /// <summary>A fix from the location provider; it reaches the listeners while listening.</summary>
        public void ReportPosition(Position position)
        {
            if (IsListening) PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}
