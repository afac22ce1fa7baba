using TinyIoC;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>The speed alert on screen: the last one the motion manager posted.</summary>
    public class SpeedAlertViewModel : BaseViewModel
    {
        /// <summary>
        /// A constant, so code watching for this property's change can match the name without a
        /// literal.
        /// </summary>
        public const string CurrentSpeedAlertPropertyName = nameof(CurrentSpeedAlert);

        SpeedAlert _currentSpeedAlert;

        public SpeedAlertViewModel()
        {
            // With no event bus registered, the model is never subscribed and the alert stays as
            // it was set.
            if (TinyIoCContainer.Current.TryResolve(out IEventBus eventBus)) eventBus.Register(this);
        }

        public SpeedAlert CurrentSpeedAlert
        {
            get => _currentSpeedAlert;
            set => SetProperty(ref _currentSpeedAlert, value, CurrentSpeedAlertPropertyName);
        }

        [Handle]
        public void WhenSpeedChecked(SpeedAlert alert)
        {
            // When an invoker is registered, the alert is set through it. Otherwise it is set on
            // the thread that posted the alert.
            if (TinyIoCContainer.Current.TryResolve(out IInvoker invoker)) invoker.Run(() => CurrentSpeedAlert = alert);
            else CurrentSpeedAlert = alert;
        }
    }
}
