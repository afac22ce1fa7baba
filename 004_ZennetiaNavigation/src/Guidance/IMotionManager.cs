/*
 * Keeps a company speed limit that is set and read in any SpeedUnit. It checks speed samples
 * through CheckSpeed, handles PreferenceChanged, and reports the SpeedAlert level and limit
 * source.
 */
using Zennetia.GeoBase;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.Guidance
{
    public interface IMotionManager
    {
        void SetCompanySpeedLimit(double limit, SpeedUnit units);

        double GetCompanySpeedLimit(SpeedUnit units);

        SpeedAlert.SpeedLevel SpeedStatus { get; }

        SpeedAlert.LimitSource SpeedLimitSource { get; }

        void Handle(PreferenceChanged evt);

        void CheckSpeed(IVehicleSpeed status);
    }
}
