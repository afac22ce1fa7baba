using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Types
{
    /// <summary>The vehicle routes are made for, as the vehicle settings describe it (metres, kilograms).</summary>
    public class VehicleSpecSource : IVehicleSpecSource
    {
        readonly IPreferenceService _preferences;

        public VehicleSpecSource(IPreferenceService preferences)
        {
            _preferences = preferences;
            _preferences.OnPreferencesChangedEvent += (sender, e) =>
            {
                // Any key containing "settings.vehicle", in any letter case, raises the update.
                // The null check must come first, because IndexOf on a null key would throw.
                if (e.Key != null && e.Key.IndexOf("settings.vehicle", StringComparison.OrdinalIgnoreCase) >= 0) VehicleSpecUpdated?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler VehicleSpecUpdated;

        public VehicleSpec GetVehicleSpec()
        {
            // Metres become whole centimetres, so 3.62 m gives 362 cm. Weight stays in kilograms,
            // rounded to a whole number. Math.Round sends exact halves to the even neighbour.
            return new VehicleSpec
            {
                VehicleType = _preferences.VehicleType,
                Height_cm = (int)Math.Round(_preferences.VehicleHeight * 100),
                Width_cm = (int)Math.Round(_preferences.VehicleWidth * 100),
                Length_cm = (int)Math.Round(_preferences.VehicleLength * 100),
                GrossWeight_kg = (int)Math.Round(_preferences.VehicleWeight),
            };
        }
    }
}
