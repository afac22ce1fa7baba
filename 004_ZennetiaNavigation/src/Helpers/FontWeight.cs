/*
 * Font weights numbered 0 to 3, with Light explicitly zero.
 */
namespace Zennetia.Navigation.Helpers
{
    public enum FontWeight
    {
        Light = 0,
        Regular,
        SemiBold,
        Bold
    }
}
