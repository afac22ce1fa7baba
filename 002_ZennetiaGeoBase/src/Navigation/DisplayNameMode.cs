/*
 * Show the full name (0) or the primary name (1).
 */
namespace Zennetia.GeoBase.Navigation
{
    public enum DisplayNameMode
    {
        FullName = 0,
        PrimaryName = 1
    }
}
