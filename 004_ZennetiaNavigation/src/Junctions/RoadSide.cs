/*
 * Road side positions; Left is zero and therefore the default.
 */
namespace Zennetia.Navigation.Junctions
{
    public enum RoadSide
    {
        Left = 0,
        Middle,
        Right
    }
}
