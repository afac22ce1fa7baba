namespace Zennetia.Navigation.ViewModels
{
    /// <summary>The addresses found for a search (the view model factory's).</summary>
    public class AddressesViewModel : BaseViewModel
    {
    }

    /// <summary>A pin the driver dropped on the map (the view model factory's).</summary>
    public class DroppedPushpinViewModel : BaseViewModel
    {
    }
}
