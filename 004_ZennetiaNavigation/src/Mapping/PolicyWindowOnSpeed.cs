namespace Zennetia.Navigation.Mapping
{
    /// <summary>A route segment rule of the traffic manager: from this speed on, traffic shows from this distance ahead.</summary>
    public class PolicyWindowOnSpeed
    {
        public PolicyWindowOnSpeed(double speedKmph, double distanceMeters)
        {
            SpeedKmph = speedKmph;
            DistanceMeters = distanceMeters;
        }

        public double SpeedKmph { get; }

        public double DistanceMeters { get; }
    }
}
