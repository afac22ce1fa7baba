using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Provides an interface for obtaining position update from GPS or other pseudo-GPS sources.
    /// </summary>
    public interface IGps
    {
        /// <summary>
        /// Powers up the GPS.
        /// </summary>
        void PowerUp();

        /// <summary>
        /// Powers down the gps.
        /// </summary>
        void PowerDown();

        /// <summary>
        /// True when the Gps is running, false otherwise. 
        /// </summary>
        /// <example>
        /// <code>
        /// if(gps.PoweredUp == false)
        /// {
        /// 	gps.PowerUp();
        ///	}
        /// </code>
        /// </example>
        bool PoweredUp { get; }

        /// <summary>
        /// The current postion of the GPS device as of its most recent update. 
        /// </summary>
        Position Position { get; }

        /// <summary>
        /// Triggered when the position of the device changes.
        /// </summary>
        event EventHandler Update;

        /// <summary>
        /// Raised with the exception when the GPS source hits an error.
        /// </summary>
        event Action<Exception> GPSException;
    }

    /// <summary>
    /// A GPS that decorates another GPS source.
    /// </summary>
    public interface IGpsWrapper : IGps
    {
        /// <summary>
        /// The source this wrapper forwards to.
        /// </summary>
        IGps InnerGps { get; }
    }
}
