using Zennetia.Navigation.Belbemex;
using Zennetia.Navigation.Hos;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation
{
    /// <summary>
    /// Hours of service: the HOS data the Belbemex HOS service (when the device has it) posts is
    /// taken by the HOS monitor and shown on the HOS view, or shown unavailable once it expires.
    /// </summary>
    public partial class App
    {
        BelbemexHosViewModel _hosViewModel;
        HosMonitor _hosMonitor;
        BelbemexHOSListener _hosListener;

        /// <summary>The HOS view, for the page that shows hours of service (ShouldShowHos).</summary>
        public static View HosView { get; private set; }

        void StartHos()
        {
            _hosViewModel = new BelbemexHosViewModel(_translator);
            HosView = new HosView(_hosViewModel);
            _hosMonitor = new HosMonitor(_eventBus, _preferences.Get<int>(Preferences.HosRetrieveInterval), _preferences.Get<int>(Preferences.HosExpireTime));
            _hosMonitor.OnHosChanged += data =>
            {
                if (data is BelbemexHOSData belbemexData) _mainThreadInvoker.Run(() => _hosViewModel.OnHosChanged(belbemexData));
            };
            _hosMonitor.OnHosUnavailable += () => _mainThreadInvoker.Run(() => _hosViewModel.OnHosChanged(new BelbemexHOSData(null)));
            _hosMonitor.Start();

            var context = Android.App.Application.Context;
            if (context != null && new BelbemexServiceInfo(_intent).IsInstalled())
            {
                _hosListener = new BelbemexHOSListener(context, _eventBus);
                _hosListener.Start();
            }
        }
    }
}
