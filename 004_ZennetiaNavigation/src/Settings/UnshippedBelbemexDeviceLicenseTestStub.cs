using Zennetia.Navigation.Event;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Developer panel showing the Belbemex device licence as the app last learnt it: the
    /// customer and driver, whether the device is active and navigation enabled, and since when
    /// not. It only shows the state; the licence check alone changes it.
    /// </summary>
    internal class UnshippedBelbemexDeviceLicenseTestStub : SettingsPanel
    {
        public UnshippedBelbemexDeviceLicenseTestStub(IEventBus eventBus, IPreferenceService preferenceService, SettingsViewModel settings)
            : base(settings)
        {
            Content = new StackLayout
            {
                Children =
                {
                    BuildLabel($"Customer: {preferenceService.BelbemexCustomerId}"),
                    BuildLabel($"Driver: {preferenceService.BelbemexDriverId}"),
                    BuildLabel($"Device active: {preferenceService.BelbemexDeviceIsActive}"),
                    BuildLabel($"Navigation enabled: {preferenceService.BelbemexNavIsEnabled}"),
                    BuildLabel($"Device deactivated: {preferenceService.BelbemexTimeDeviceDeactivated:u}"),
                    BuildLabel($"Navigation disabled: {preferenceService.BelbemexTimeNavDisabled:u}"),
                    BuildLabel($"Check every {preferenceService.BelbemexLicenseCheckInterval} h, grace period {preferenceService.BelbemexGracePeriodToUseNavHours} h"),
                }
            };
        }
    }
}
