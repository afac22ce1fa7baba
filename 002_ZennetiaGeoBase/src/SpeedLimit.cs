using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A named and unnamed speed limit.
    /// </summary>
    [JSONSerializable]
    public class SpeedLimit
    {
        /// <summary>
        /// Speed of the limit.
        /// </summary>
        [Serialize]
        public SpeedValue Speed;

        /// <summary>
        /// Source of the limit.
        /// </summary>
        [Serialize]
        public SpeedLimitSource Source;

        /// <summary>
        /// Constructor
        /// </summary>
        public SpeedLimit(SpeedValue value, SpeedLimitSource source)
        {
            Speed = value;
            Source = source;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpeedLimit(int speed, SpeedUnit units, SpeedLimitSource source)
        {
            // The (speed, units) constructor passes through here with source None. Only the
            // parameterless constructor marks the limit Invalid.
            Speed = new SpeedValue(speed, units);
            Source = source;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpeedLimit(int speed, SpeedUnit units)
            : this(speed, units, SpeedLimitSource.None)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SpeedLimit()
        {
            Speed = new SpeedValue();
            // The default limit is marked Invalid to tell it apart from limits built with a real
            // speed.
            Source = SpeedLimitSource.Invalid;
        }
    }
}
