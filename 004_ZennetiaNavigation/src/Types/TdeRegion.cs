/*
 * Regions of the TDE server: US or EU.
 */
namespace Zennetia.Navigation.Types
{
    public enum TdeRegion 
    {
        US,
        EU,
    }
}
