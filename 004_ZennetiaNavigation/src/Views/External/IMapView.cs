/*
 * Exposes a settable flag saying whether a map view is rendering.
 */
namespace Zennetia.Navigation.Views.External
{
    public interface IMapView
    {
        bool IsRendering { get; set; }
    }
}
