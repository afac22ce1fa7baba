/*
 * Creates the addresses and dropped-pushpin view models through one factory interface.
 */
namespace Zennetia.Navigation.ViewModels
{
    public interface IViewModelFactory
    {
        AddressesViewModel CreateAddressesViewModel();

        DroppedPushpinViewModel CreateDroppedPushpinViewModel();
    }
}
