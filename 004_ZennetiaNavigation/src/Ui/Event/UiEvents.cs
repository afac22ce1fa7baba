using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Ui.Event
{
    /// <summary>Asks the page on screen to show a short message (a translation key).</summary>
    public class ShowToast
    {
        public ShowToast(string message, int duration = 3, ToastType toastType = default(ToastType))
        {
            Message = message;
            Duration = duration;
            ToastType = toastType;
        }

        public string Message { get; }

        public int Duration { get; }

        public ToastType ToastType { get; }
    }

    /// <summary>Asks for the page on top (shown for the sender) to be closed.</summary>
    public class PopPage
    {
        public PopPage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
