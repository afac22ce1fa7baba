/*
 * Custom marker kinds; None is 0 and so the default.
 */
namespace Zennetia.Navigation.CustomMarkerSearch
{
    public enum CustomMarkerTypes
    {
        None,
        HQ,
        FuelStation,
        Other
    }
}
