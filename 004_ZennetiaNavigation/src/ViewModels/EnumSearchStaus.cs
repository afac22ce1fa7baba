/*
 * Tracks the state of a search: none, searching, or completed.
 */
namespace Zennetia.Navigation.ViewModels
{
    public enum EnumSearchStaus
    {
        None,
        Searching,
        Completed
    }
}
