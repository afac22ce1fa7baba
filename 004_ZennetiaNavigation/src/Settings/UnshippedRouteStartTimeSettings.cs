/*
 * Settings panel for a route start time held in the preference service as a UTC DateTime. It shows
 * a switch bound to EnableRouteStartTime, then a date picker and a time picker that each edit one
 * half of that value. Each picker starts from the stored value and, on change, writes a new UTC
 * value back while keeping the half it does not own.
 */
using System;
using Zennetia.Navigation.Controls;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedRouteStartTimeSettings : SettingsPanel
    {
        IPreferenceService _preferenceService;

        public UnshippedRouteStartTimeSettings(SettingsViewModel settings, IPreferenceService preferenceService)
            : base(settings)
        {
            _preferenceService = preferenceService;

            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private StackLayout Init()
        {
            var routeStartTimeDatePicker = new DatePicker
            {
                Date = _preferenceService.RouteStartTimeUtc.ToUniversalTime(),
            };

            // Each handler is attached after the picker's initial value is set in its initializer,
            // so that first assignment does not write back to the preferences.
            routeStartTimeDatePicker.DateSelected += (sender, ev) =>
            {
                 // The stored time of day is kept. If it is 08:30, choosing a new day stores that
                 // day at 08:30, marked as UTC.
                 _preferenceService.RouteStartTimeUtc =
                        DateTime.SpecifyKind(ev.NewDate + _preferenceService.RouteStartTimeUtc.TimeOfDay, DateTimeKind.Utc);
            };
            routeStartTimeDatePicker.TextColor = Color.SlateGray;
            routeStartTimeDatePicker.BackgroundColor = Color.Transparent;

            var routeStartTimeTimePicker = new TimePicker()
            {
                Time = _preferenceService.RouteStartTimeUtc.ToUniversalTime().TimeOfDay,
            };
            routeStartTimeTimePicker.PropertyChanged += (sender, ev) =>
            {
                if (ev.PropertyName == nameof(TimePicker.Time))
                {
                    // Subtracting TimeOfDay drops the stored value to midnight of its day, and
                    // then the picked time is added. For example, stored 08:30 and picked 14:15
                    // give the same day at 14:15.
                    _preferenceService.RouteStartTimeUtc =
                        DateTime.SpecifyKind(_preferenceService.RouteStartTimeUtc - _preferenceService.RouteStartTimeUtc.TimeOfDay + routeStartTimeTimePicker.Time, DateTimeKind.Utc);
                }
            };
            routeStartTimeTimePicker.TextColor = Color.SlateGray;
            routeStartTimeTimePicker.BackgroundColor = Color.Transparent;

            var contentStack = new StackLayout()
            {
                Children =
                {
                    new SwitchPanel(_settings, "Enable Route Start Time", _settings.BindingPropertyName(nameof(_settings.EnableRouteStartTime)), "", true, false),
                    routeStartTimeDatePicker,
                    routeStartTimeTimePicker
                }
            };

            return contentStack;
        }
    }
}
