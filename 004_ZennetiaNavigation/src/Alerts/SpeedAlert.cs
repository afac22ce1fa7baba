namespace Zennetia.Navigation.Alerts
{
    /// <summary>
    /// How the vehicle's speed stands against the limit in force: the speed and the limit (in the
    /// driver's units) and how far over it is. It shows while active.
    /// </summary>
    public class SpeedAlert
    {
        public enum SpeedLevel
        {
            Normal,
            Warn,
            Alert,
        }

        /// <summary>Where the limit in force comes from.</summary>
        public enum LimitSource
        {
            None,
            Road,
            Company,
        }

        public SpeedAlert(int speed, int limit, SpeedLevel severity, bool isActive)
        {
            Speed = speed;
            Limit = limit;
            Severity = severity;
            IsActive = isActive;
        }

        public int Speed { get; }

        public int Limit { get; }

        public SpeedLevel Severity { get; }

        public bool IsActive { get; }
    }
}
